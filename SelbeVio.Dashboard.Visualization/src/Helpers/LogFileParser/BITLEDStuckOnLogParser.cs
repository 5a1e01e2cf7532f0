/*
 * Turns lines of a comma-separated LED stuck-on log into BITLEDStuckOnData records. The
 * constructor opens the file and reads its first line only to count fields into
 * ExpectedLineLength. GetNextLogLine then hands back the next line that CheckIfLineValid accepts,
 * already split on commas, and parseLine converts it. All reads go through the one LogReader,
 * which Dispose closes.
 */
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    class BITLEDStuckOnLogParser : SelbeVioLogParser, IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public BITLEDStuckOnLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // Consumes the first line, so later calls to GetNextLogLine start at the second
                // line. An empty file leaves ExpectedLineLength at 0.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
        }

        /// <summary>
        /// Returns false only when a read fails at end of stream. A failure before the end retries,
        /// with a one-element empty list as the candidate line. A parser built for a missing file
        /// must not call this, because the catch also dereferences LogReader.
        /// </summary>
        public bool GetNextLogLine(out List<string> line)
        {
            bool resultOk = true;

            do
            {
                try
                {
                    line = LogReader.ReadLine().Split(',').ToList();
                }
                catch
                {
                    line = new List<string>() { String.Empty };

                    if (LogReader.EndOfStream)
                    {
                        resultOk = false;
                        break;
                    }
                }
            }
            while (!CheckIfLineValid(line));

            return resultOk;
        }

        /// <summary>
        /// Expects at least nine fields: Tick, SyncId, six sensor readings at fields 2 to 7, and
        /// the total at field 8. Fewer fields throw ArgumentOutOfRangeException and non-numeric
        /// text throws FormatException; no record is returned in either case.
        /// </summary>
        public BITLEDStuckOnData parseLine(List<string> line)
        {
            BITLEDStuckOnData bitLEDStuckOnData = new BITLEDStuckOnData();
            bitLEDStuckOnData.Tick = Convert.ToInt64(line[0]);
            bitLEDStuckOnData.SyncId = Convert.ToInt32(line[1]);

            bitLEDStuckOnData.SensorLEDStuckOnReadingsList = new List<int>(6);

            //6 enums for sensors
            for (int i = 0; i < 6; i++)
            {
                bitLEDStuckOnData.SensorLEDStuckOnReadingsList.Add(Convert.ToInt32(line[i + 2]));
            }
            bitLEDStuckOnData.SensorLEDStuckOnTotal = Convert.ToInt32(line[2 + 6]);

            return bitLEDStuckOnData;
        }

        #region IDisposable Support
        /// <summary>
        /// The disposed flag makes repeat calls do nothing, and managed resources are released only
        /// when called with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (LogReader != null) LogReader.Close();
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~BITLEDStuckOnLogParser()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
