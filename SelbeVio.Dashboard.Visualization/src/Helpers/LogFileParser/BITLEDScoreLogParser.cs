/*
 * Turns lines of a comma-separated LED score log into BITLEDScoreData records. The constructor
 * opens the file and consumes its first line to set ExpectedLineLength. GetNextLogLine then reads
 * later lines until the base class's CheckIfLineValid accepts one, and parseLine maps those fields
 * into one record per line. LogReader is the state these steps share, so reads must come after
 * construction and before Dispose closes it.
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
    class BITLEDScoreLogParser : SelbeVioLogParser, IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public BITLEDScoreLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // An empty file makes ReadLine return null, so the field count falls back to 0.
                // Later reads never return the line read here.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
        }

        /// <summary>
        /// Needs FileExists to be true, because with a null LogReader the catch block itself
        /// throws. At end of file ReadLine returns null and the Split call throws. Since
        /// EndOfStream is then true, the method returns false with line holding one empty string.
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

        public BITLEDScoreData parseLine(List<string> line, int numLEDs)
        {
            BITLEDScoreData bitLEDScoreData = null;

            // Each LED takes three fields after Tick and SyncId, and integer division drops any
            // extra fields, so 11 or 12 fields both give 3 LEDs. A mismatch returns null rather
            // than a partial record.
            if (numLEDs != (line.Count - 2) / 3) { return bitLEDScoreData; }

            bitLEDScoreData = new BITLEDScoreData();
            bitLEDScoreData.Tick = Convert.ToInt64(line[0]);
            bitLEDScoreData.SyncId = Convert.ToInt32(line[1]);
            bitLEDScoreData.LEDScoreList = new List<LEDScoreType>();


            int ledScore;
            for (int i = 0; i< numLEDs; i++)
            {
                // For LED i the score, expected flag and received flag sit at fields 3i+2, 3i+3
                // and 3i+4, so LED 1 uses fields 5, 6 and 7.
                ledScore = Convert.ToInt32(line[i * 3 + 2]);
                // The low seven bits are the score and bit 0x80 is the dead flag: a raw 133 (0x85)
                // gives LEDScore 5 and IsLEDDead true.
                bitLEDScoreData.LEDScoreList.Add(new LEDScoreType {
                    RawLEDScore = ledScore,
                    LEDScore = ledScore & 0x7f,
                    IsLEDDead = (ledScore & 0x80) == 0x80 ? true : false,
                    DataExpected = Convert.ToBoolean(line[i * 3 + 2 + 1]),
                    DataReceived = Convert.ToBoolean(line[i * 3 + 2 + 2])
                });
            }

            return bitLEDScoreData;
        }

        #region IDisposable Support
        /// <summary>
        /// Runs once. Only a call from Dispose() closes LogReader and the composite; the finalizer
        /// path only sets the flag.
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

        ~BITLEDScoreLogParser()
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
