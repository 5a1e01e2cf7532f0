/*
 * Converts each line of a comma-separated sensor score log into a BITSensorScoreData carrying
 * Tick, SyncId and six integer scores. The constructor opens the file and counts the fields of its
 * first line into ExpectedLineLength, consuming that line. GetNextLogLine then passes lines
 * accepted by CheckIfLineValid, already split, to parseLine. LogReader is shared by these calls
 * until Dispose closes it.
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
    class BITSensorScoreLogParser : SelbeVioLogParser, IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public BITSensorScoreLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // With an empty file the null-conditional gives null and the count becomes 0.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
        }

        /// <summary>
        /// Loops past any line that CheckIfLineValid rejects. Reading past the last line makes
        /// ReadLine return null and Split throw; with EndOfStream true the method then returns
        /// false. Requires an open LogReader, because the catch block touches it as well.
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
        /// Needs at least eight fields: scores come from fields 2 to 7, and anything after field 7
        /// is ignored. A shorter line throws ArgumentOutOfRangeException, and text that isn't an
        /// integer throws FormatException.
        /// </summary>
        public BITSensorScoreData parseLine(List<string> line)
        {
            BITSensorScoreData bitSensorScoreData = new BITSensorScoreData();
            bitSensorScoreData.Tick = Convert.ToInt64(line[0]);
            bitSensorScoreData.SyncId = Convert.ToInt32(line[1]);
            bitSensorScoreData.SensorScoreList = new List<int>(6);

            //6 enums for sensors
            for (int i = 0; i < 6; i++)
            {
                bitSensorScoreData.SensorScoreList.Add(Convert.ToInt32(line[i + 2]));
            }

            return bitSensorScoreData;
        }

        #region IDisposable Support
        /// <summary>
        /// The disposed flag makes this run once, and a false argument skips closing the reader.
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

        ~BITSensorScoreLogParser()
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
