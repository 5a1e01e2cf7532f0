/*
 * Reads a comma-separated sensor linearity log and turns each line into a BITSensorLinearityData
 * holding six booleans. The constructor opens the file and consumes the first line to set
 * ExpectedLineLength. GetNextLogLine yields later lines that CheckIfLineValid accepts, split on
 * commas, for parseLine to convert. Dispose closes the shared LogReader.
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
    class BITSensorLinearityLogParser : SelbeVioLogParser, IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public BITSensorLinearityLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // An empty file gives null here and so a count of 0.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
        }

        /// <summary>
        /// Only a failed read with EndOfStream true ends the loop with false. At end of file
        /// ReadLine returns null and the Split call throws, which is how that case is reached.
        /// Calling this when the file was missing throws from inside the catch.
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
        /// Fields 0 and 1 are Tick and SyncId and fields 2 to 7 are the six sensors, so at least
        /// eight fields are needed. Convert.ToBoolean accepts only True or False text, in any case;
        /// a value such as 1 throws FormatException.
        /// </summary>
        public BITSensorLinearityData parseLine(List<string> line)
        {
            BITSensorLinearityData bitSensorLinearityData = new BITSensorLinearityData();
            bitSensorLinearityData.Tick = Convert.ToInt64(line[0]);
            bitSensorLinearityData.SyncId = Convert.ToInt32(line[1]);
            bitSensorLinearityData.SensorLinearityList = new List<bool>(6);

            //6 enums for sensors
            for (int i = 0; i < 6; i++)
            {
                bitSensorLinearityData.SensorLinearityList.Add(Convert.ToBoolean(line[i + 2]));
            }

            return bitSensorLinearityData;
        }

        #region IDisposable Support
        /// <summary>
        /// Only a true argument closes the reader, and the flag makes later calls do nothing.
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

        ~BITSensorLinearityLogParser()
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
