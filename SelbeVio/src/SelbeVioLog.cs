/*
 * Writes text log files into a Logs folder beneath a given application directory, one file per
 * instance. The constructor builds the path, removes any earlier file of that name and, when
 * asked, opens a stream that other processes may share; Open, Close and Dispose then manage the
 * single StreamWriter that every Write, WriteAsync and WriteLine overload goes through. A null
 * writer means closed, and in that state every write overload does nothing. Exceptions from
 * writing are caught and discarded, so callers never learn that an entry was lost. The derived
 * classes only fix a file name and ask to open at construction, giving one CSV-named log per kind
 * of data.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace SelbeVio
{
    /// <summary>
    /// Holds one StreamWriter at a time in sw; IsOpen, the write overloads and Close all depend on
    /// whether that field is null.
    /// </summary>
    class SelbeVioLog : IDisposable
    {
        #region Fields
        /// <summary>
        /// Full file path, set once by the constructor; Open and Delete both act on it, and nothing
        /// here changes it afterwards.
        /// </summary>
        string path;
        /// <summary>
        /// Null until Open succeeds, and null again after Close, even if closing threw.
        /// </summary>
        StreamWriter sw;
        #endregion

        #region Constructors
        /// <summary>
        /// Example: applicationPath C:\App and fileName log_angle.csv give
        /// C:\App\Logs\log_angle.csv. CreateDirectory does nothing when the folder already exists,
        /// so the constructor can run repeatedly against the same directory.
        /// </summary>
        public SelbeVioLog(string applicationPath, string fileName, bool autoOpen)
        {
            string dir = Path.Combine(applicationPath, "Logs");
            DirectoryInfo info = Directory.CreateDirectory(dir);
            path = Path.Combine(applicationPath, "Logs", fileName);
            // Removing the earlier file gives each instance an empty log. The result of Delete is
            // ignored. If removal fails, Open's OpenOrCreate reuses the existing file without
            // truncating it, so new text is written over the old content starting at the first
            // byte.
            Delete();
            if (autoOpen)
            {
                // Open's result is ignored here as well, so callers must check IsOpen to learn
                // whether the file could be opened.
                Open();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reports only that a writer object exists. It cannot reveal a stream that later failed,
        /// because write errors are swallowed.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return (this.sw != null);
            }
        }
        public string LogFilePath
        {
            get
            {
                return this.path;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns false on any exception, such as access being denied, and leaves sw as it was.
        /// </summary>
        public bool Open()
        {
            try
            {
                // FileShare.ReadWrite lets other processes open the file for reading or writing
                // while this log holds it, so the log can be viewed during a run.
                FileStream fs = new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                // StreamWriter buffers text and has AutoFlush off by default, so entries reach the
                // file when its buffer fills or on Close; no method here flushes sooner.
                this.sw = new StreamWriter(fs);
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Can be called repeatedly or on a log that never opened: the null-conditional skips the
        /// call, any exception from flushing or closing is discarded, and the finally block always
        /// clears sw so that IsOpen becomes false.
        /// </summary>
        public void Close()
        {
            try
            {
                this.sw?.Close();
            }
            catch
            {
            }
            finally
            {
                this.sw = null;
            }
        }
        /// <summary>
        /// Returns true when the file is absent or was deleted, and false when File.Delete threw,
        /// for example because another handle keeps the file open.
        /// </summary>
        public bool Delete()
        {
            try
            {
                if (File.Exists(this.path)) File.Delete(this.path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region Write Methods
        /// <summary>
        /// Each synchronous overload forwards to the matching TextWriter method. On a closed log
        /// the null-conditional skips the call, and any exception the writer raises is discarded.
        /// </summary>
        public void Write(string value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(decimal value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Numeric overloads format with the writer's FormatProvider, which by default follows the
        /// current culture. Under a culture with a comma decimal separator, 1.5 is written as 1,5
        /// into these CSV files.
        /// </summary>
        public void Write(double value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(float value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// TextWriter.Write(object) writes nothing for a null value.
        /// </summary>
        public void Write(object value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(long value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(uint value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(int value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(bool value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(ulong value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        public void Write(char value)
        {
            try
            {
                this.sw?.Write(value);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A format string that does not match args throws FormatException, which is discarded, so
        /// that call writes nothing.
        /// </summary>
        public void Write(string format, params object[] args)
        {
            try
            {
                this.sw?.Write(format, args);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region WriteAsync Methods
        /// <summary>
        /// When sw is null, sw?.WriteAsync yields a null Task, and awaiting it throws
        /// NullReferenceException, which the catch absorbs, so a closed log does nothing here too.
        /// StreamWriter throws if a second asynchronous write starts before the first completes,
        /// and that exception is swallowed as well, so calls should be awaited one at a time.
        /// </summary>
        public async Task WriteAsync(string value)
        {
            try
            {
                await this.sw?.WriteAsync(value);
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(decimal value)
        {
            try
            {
                // Value types are turned into text with ToString() under the current culture and
                // then sent through the string form of WriteAsync.
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(double value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(float value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(object value)
        {
            try
            {
                // Null is written as the literal text <null>, whereas the synchronous
                // Write(object) writes nothing for null.
                await this.sw?.WriteAsync((value == null ? "<null>" : value.ToString()));
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(long value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(uint value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(int value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(bool value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(ulong value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(char value)
        {
            try
            {
                await this.sw?.WriteAsync(value.ToString());
            }
            catch (Exception)
            {
            }
        }
        public async Task WriteAsync(string format, params object[] args)
        {
            try
            {
                // string.Format runs inside the try before anything is written, so a bad format is
                // swallowed and produces no text.
                await this.sw?.WriteAsync(string.Format(format, args));
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region WriteLine Methods
        /// <summary>
        /// Writes the writer's NewLine string, which is Environment.NewLine unless changed; every
        /// WriteLine overload appends it after its value.
        /// </summary>
        public void WriteLine()
        {
            try
            {
                this.sw?.WriteLine();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A null value produces an empty line.
        /// </summary>
        public void WriteLine(object value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(string value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(decimal value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(int value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(float value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(char value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(double value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(bool value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(uint value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(long value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(ulong value)
        {
            try
            {
                this.sw?.WriteLine(value);
            }
            catch (Exception)
            {
            }
        }
        public void WriteLine(string format, params object[] arg)
        {
            try
            {
                // Follows the same formatting rules as Write(string, params object[]), with a line
                // terminator added.
                this.sw?.WriteLine(format, arg);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// Routing Dispose to Close lets a using block flush buffered text and release the file
        /// handle. Because path is kept, Open can reopen the log afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
        #endregion
    }
    /// <summary>
    /// Each derived log only fixes its file name under Logs and passes autoOpen true, so
    /// constructing one deletes the previous file of that name and opens a fresh one at once.
    /// </summary>
    class SelbeVioPositionLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioPositionLog(string applicationPath) : base(applicationPath, "log_position.csv", true)
        {
        }
        #endregion
    }
    class SelbeVioAngleLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioAngleLog(string applicationPath) : base(applicationPath, "log_angle.csv", true)
        {
        }
        #endregion
    }
    class SelbeVioDebugAngleEntryExitLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioDebugAngleEntryExitLog(string applicationPath) : base(applicationPath, "log_anglesEntryExitDebug.csv", true)
        {
        }
        #endregion
    }
    class SelbeVioDebugAngleWidthDeflectionLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioDebugAngleWidthDeflectionLog(string applicationPath) : base(applicationPath, "log_anglesWidthDeflectionDebug.csv", true)
        {
        }
        #endregion
    }
    class SelbeVioLedDeltaInjectionDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioLedDeltaInjectionDataLog(string applicationPath) : base(applicationPath, "log_LEDDeltaInjectionData.csv", true)
        {
        }
        #endregion
    }
    class SelbeVioLedDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioLedDataLog(string applicationPath) : base(applicationPath, "log_LEDPercentDelta.csv", true)
        {
        }
        #endregion
    }
    class SelbeVioShapeDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioShapeDataLog(string applicationPath) : base(applicationPath, "log_shapes.csv", true)
        {
        }
        #endregion
    }

    /// <summary>
    /// Two instances built with the same applicationPath use the same file, so the second
    /// constructor tries to delete a file that the first may still hold open.
    /// </summary>
    class SelbeVioUARTReceiveDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioUARTReceiveDataLog(string applicationPath) : base(applicationPath, "UART_Receive_Data_Log.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioRS103InfoLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioRS103InfoLog(string applicationPath) : base(applicationPath, "RS103Info.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITOpticalRangeDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITOpticalRangeDataLog(string applicationPath) : base(applicationPath, "BITOpticalRange.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITLEDScoreDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITLEDScoreDataLog(string applicationPath) : base(applicationPath, "BITLEDScoreData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITSensorScoreDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITSensorScoreDataLog(string applicationPath) : base(applicationPath, "BITSensorScoreData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITSensorLinearityDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITSensorLinearityDataLog(string applicationPath) : base(applicationPath, "BITSensorLinearityData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITLEDStuckOnDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITLEDStuckOnDataLog(string applicationPath) : base(applicationPath, "BITLEDStuckOnData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITSensorNoiseDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITSensorNoiseDataLog(string applicationPath) : base(applicationPath, "BITSensorNoiseData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITExceptionDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITExceptionDataLog(string applicationPath) : base(applicationPath, "BITExceptionData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITCRCDataLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITCRCDataLog(string applicationPath) : base(applicationPath, "BITCRCData.csv", true)
        {
        }
        #endregion
    }

    class SelbeVioBITSummaryLog : SelbeVioLog
    {
        #region Constructors
        public SelbeVioBITSummaryLog(string applicationPath) : base(applicationPath, "BITSummaryData.csv", true)
        {
        }
        #endregion
    }
}
