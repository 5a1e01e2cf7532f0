/*
 * Parses a comma-separated sensor noise log into a grid of SensorNoiseType values, one row per
 * sensor and one entry per LED. The constructor opens the file and takes ExpectedLineLength from
 * the first line, which later reads skip. GetNextLogLine returns later lines accepted by
 * CheckIfLineValid, split on commas, and parseLine decodes one of them into a BITSensorNoiseData.
 * Dispose closes the shared LogReader.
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
    class BITSensorNoiseLogParser : SelbeVioLogParser, IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public BITSensorNoiseLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // This is 0 when the file has no first line.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
        }

        /// <summary>
        /// At end of file ReadLine returns null and Split throws; EndOfStream then turns the
        /// failure into a false result. Any other failed read moves on to try the next line.
        /// LogReader must exist, because the catch block uses it.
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

        public BITSensorNoiseData parseLine(List<string> line, int numSensors, int numLEDs)
        {
            BITSensorNoiseData bitSensorNoiseData = new BITSensorNoiseData();
            bitSensorNoiseData.Tick = Convert.ToInt64(line[0]);
            bitSensorNoiseData.SyncId = Convert.ToInt32(line[1]);
            bitSensorNoiseData.SensorNoiseList = new List<List<SensorNoiseType>>();

            // This is a running cursor over the fields, starting at field 2. Each LED consumes
            // three fields: noise value, expected flag and received flag. Sensor i, LED j
            // therefore starts at field 2+3*(i*numLEDs+j), so 2 sensors by 2 LEDs read fields 2 to
            // 13. A line with fewer fields throws ArgumentOutOfRangeException partway through.
            int ledDataIndx = 2;
            for (int i=0; i<numSensors; i++)
            {
                bitSensorNoiseData.SensorNoiseList.Add(new List<SensorNoiseType>());
                for (int j=0; j<numLEDs; j++)
                {
                    var rawNoiseValue = Convert.ToInt32(line[ledDataIndx++]);
                    var dataExpected = Convert.ToBoolean(line[ledDataIndx++]);
                    var gotData = Convert.ToBoolean(line[ledDataIndx++]);
                    // The low 15 bits are the noise value and bit 0x8000 is the absolute flag, so
                    // a raw 32784 (0x8010) gives NoiseValue 16 with the flag set. Bits above
                    // 0xFFFF survive only in RawNoiseValue.
                    bitSensorNoiseData.SensorNoiseList[i].Add(new SensorNoiseType {
                        RawNoiseValue = rawNoiseValue,
                        DataExpected = dataExpected,
                        GotData = gotData,
                        NoiseValue = rawNoiseValue & 0x7fff,
                        AbsoluteNoiseValueFlag = (rawNoiseValue & 0x8000)==0x8000? true : false});
                }
            }
            return bitSensorNoiseData;
        }

        #region IDisposable Support
        /// <summary>
        /// Repeat calls return at once, and the reader closes only when disposing is true.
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

        ~BITSensorNoiseLogParser()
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
