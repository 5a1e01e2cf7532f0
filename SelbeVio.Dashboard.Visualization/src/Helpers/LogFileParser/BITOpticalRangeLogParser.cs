/*
 * Decodes lines of a comma-separated optical range log into a sensor-by-LED grid of
 * BITOpticalRangeType values. Construction opens the file and uses its first line to set
 * ExpectedLineLength. GetNextLogLine returns later lines that pass CheckIfLineValid as comma-split
 * lists, and parseLine builds one BITOpticalRangeData from each. The StreamReader in LogReader is
 * the shared state, and Dispose closes it.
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
    class BITOpticalRangeLogParser : SelbeVioLogParser, IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public BITOpticalRangeLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // The field count of the first line is stored here, and later reads skip that
                // line. A file with no first line yields 0.
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
        }

        /// <summary>
        /// The do-while keeps reading until CheckIfLineValid accepts the split line. ReadLine
        /// returns null at end of file and Split then throws; with EndOfStream true the loop stops
        /// and false is returned. LogReader must be non-null, since the catch reads EndOfStream.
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

        public BITOpticalRangeData parseLine(List<string> line, int numSensors, int numLEDs)
        {
            BITOpticalRangeData bITOpticalRangeData = new BITOpticalRangeData();
            // Tick and SyncId are set before the field count check. A rejected line therefore
            // still yields those two values with an empty grid, not null.
            bITOpticalRangeData.Tick = Convert.ToInt64(line[0]);
            bITOpticalRangeData.SyncId = Convert.ToInt32(line[1]);
            bITOpticalRangeData.BITOpticalRangeList = new List<List<BITOpticalRangeType>>();

            // The line must hold exactly one field per sensor and LED after the first two, so 2
            // sensors by 3 LEDs needs 8 fields.
            if(line.Count-2 != numSensors * numLEDs)
            {
                return bITOpticalRangeData;
            }

            for (int i=0; i<numSensors; i++)
            {
                bITOpticalRangeData.BITOpticalRangeList.Add(new List<BITOpticalRangeType>());
                for (int j=0; j<numLEDs; j++)
                {
                    // Row i, column j reads field i*numLEDs+2+j, so with 3 LEDs, sensor 1, LED 0
                    // is field 5.
                    var opticalRangeString = line[i * numLEDs + 2 + j];
                    BITOpticalRangeType currentType;
                    // Lines are split only on commas, so each value keeps its leading space and
                    // the match needs it. Any other text, including a name without the space,
                    // counts as LED_OK.
                    if (opticalRangeString.Equals(" LED_UOR")) currentType = BITOpticalRangeType.LED_OUT_OF_RANGE_UNDER;
                    else if (opticalRangeString.Equals(" LED_OOR")) currentType = BITOpticalRangeType.LED_OUT_OF_RANGE;
                    else if (opticalRangeString.Equals(" LED_SKIP")) currentType = BITOpticalRangeType.LED_SKIPPED;
                    else if (opticalRangeString.Equals(" MISSING")) currentType = BITOpticalRangeType.LED_MISSING;
                    else currentType = BITOpticalRangeType.LED_OK;

                    bITOpticalRangeData.BITOpticalRangeList[i].Add(currentType);
                }
            }
            return bITOpticalRangeData;
        }

        #region IDisposable Support
        /// <summary>
        /// The disposed flag makes repeated calls do nothing, and the reader is closed only on the
        /// disposing path.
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

        ~BITOpticalRangeLogParser()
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
