/*
 * Reads a comma-separated BIT exception log through a StreamReader that the constructor opens,
 * consuming the header line to record its column count. Each call to GetNextLogLine returns one
 * split line. parseLine maps a line's tick and fault names into a BITExceptionData, and Dispose
 * closes the reader.
 */
using SelbeVio.Dashboard.Visualization.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive.Disposables;
using SelbeVio.Models;
using SelbeVio.Dashboard.Visualization.Services;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    /// <summary>
    /// Contains methods for reading and parsing BIT exception logs. 
    /// </summary>
    internal class BITExceptionLogParser : SelbeVioLogParser, IDisposable
    {
        private Boolean disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        public BITExceptionLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();

            if (FileExists)
            {
                // The reader is opened once and shared by later calls, so the header read next is
                // never returned by GetNextLogLine.
                LogReader = new StreamReader(FilePath);
                // ReadLine gives null on an empty file, making ExpectedLineLength 0.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
            if (FileExists)
            {

            }
        }

        public Boolean GetNextLogLine(out List<string> line)
        {
            bool result = true;

            // There is no validity loop here: each call reads exactly one line and returns it
            // unchecked.
            try
            {
                // A null line at end of stream makes Split throw, which routes to the catch.
                line = LogReader.ReadLine().Split(',').ToList();
            }
            catch
            {
                line = new List<string>() { string.Empty };
                // A failure before end of stream still returns true, together with a single empty
                // field.
                if (LogReader.EndOfStream)
                {
                    result = false;
                }
            }

            return result;
        }

        public BITExceptionData parseLine(List<string> line)
        {
            // Column 0 must be a numeric tick, or Convert throws.
            BITExceptionData exceptionData = new BITExceptionData()
            {
                Tick = System.Convert.ToInt64(line[0]),
                ExceptionList = new List<BITExceptionTypes>()
            };
            
            // Every later column is read as a fault name; e.g. "500, HardFault, BusFault" gives
            // tick 500 and [HardFault, BusFault].
            for (int i=1; i<line.Count; i++)
            {
                // Names are matched case-sensitively with the space after each comma kept.
                // Unmatched columns are skipped, and repeated names are added again.
                if (line[i]==" HardFault")
                {
                    exceptionData.ExceptionList.Add(BITExceptionTypes.HardFault);
                }
                else if (line[i]==" MemManageFault")
                {
                    exceptionData.ExceptionList.Add(BITExceptionTypes.MemManageFault);
                }
                else if (line[i] == " BusFault")
                {
                    exceptionData.ExceptionList.Add(BITExceptionTypes.BusFault);
                }
                else if (line[i] == " UsageFault")
                {
                    exceptionData.ExceptionList.Add(BITExceptionTypes.UsageFault);
                }
            }

            return exceptionData;
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here.
            if (disposed)
                return;

            // The reader and disposables are released only on the Dispose path, not from the
            // finalizer.
            if (disposing)
            {
                if (LogReader != null)
                {
                    LogReader.Close();
                }
                disposables.Dispose();
            }

            disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        ~BITExceptionLogParser()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
    }
}
