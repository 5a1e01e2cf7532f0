using SelbeVio.Dashboard.Visualization.Models;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive.Disposables;
using SelbeVio.Models;
using System;
using SelbeVio.Dashboard.Visualization.Services;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    /// <summary>
    /// Contains methods for parsing LED Logs and saving LED data to logData. 
    /// </summary>
    public class ledLogParser : SelbeVioLogParser, IDisposable
    {
        private VisualizationDeviceModel deviceModel;
        private Boolean disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Constructor
        /// </summary>
        public ledLogParser(string filePath, VisualizationDeviceModel deviceModel, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            this.deviceModel = deviceModel;

            FileExists = CheckFileExists();

            if (FileExists)
            {
                // The header is consumed below. Its column count is capped at TotalNumLeds + 5.
                // With 64 LEDs, a 100-column header gives 69 and a 60-column header stays 60.
                LogReader = new StreamReader(FilePath);
                // The LED Log File should contain a header, check the number of columns
                ExpectedLineLength =
                    Math.Min(deviceModel
                    .TotalNumLeds + 5,
                    LogReader.ReadLine()?.Split(',').Count() ?? 0); // Total Num Leds + 5 for timestamp and configs
                CurrentTick = 0;
                // -1 marks that no frame has started yet, so the first line does not store an
                // empty frame.
                PreviousTick = -1;
                LedDataFrame = new Dictionary<int, SelbeVioLedDelta>();
            }
        }

        public long CurrentTick { get; set; }
        public long PreviousTick { get; set; }
        public Dictionary<int,SelbeVioLedDelta> LedDataFrame { get; set; }



        public override void parseLogAndSaveDataToLogData()
        {
            if(FileExists)
            {
                while (!LogReader.EndOfStream)
                {
                    List<string> line;

                    // Reading stops at the first line that cannot be read.
                    if (!GetNextLedLogLine(out line)) break;

                    // Parsing sets CurrentTick, so it must run before the tick comparison below.
                    SelbeVioLedDelta newLed = parseLEDLogLine(line);
                    // Lines sharing a tick build one frame. When the tick changes, the finished
                    // frame is stored under the previous tick.
                    if (PreviousTick != CurrentTick && PreviousTick != -1)
                    {
                        LogData[GetOrAddKey(PreviousTick)].LedDelta = LedDataFrame;
                        // A new dictionary is used rather than Clear, because LogData keeps a
                        // reference to the frame just stored.
                        LedDataFrame = new Dictionary<int, SelbeVioLedDelta>();
                        
                    }
                    // Sensors are sometime repeated, multiple entries in the buffer?
                    // Save LED Set Event as seen by IOT Board
                    if (LedDataFrame.ContainsKey(newLed.SensorId))
                        LedDataFrame[newLed.SensorId] = newLed;     // Replace with latest entry in log
                    else
                        LedDataFrame.Add(newLed.SensorId,newLed);
                    PreviousTick = CurrentTick;
                }
                // Save last LED state
                LogData[GetOrAddKey(PreviousTick)].LedDelta = LedDataFrame;
            }
        }

        public Boolean GetNextLedLogLine(out List<string> line)
        {
            bool result = true;
            do
            {
                try
                {
                    line = LogReader.ReadLine().Split(',').ToList();
                }
                catch
                {
                    line = new List<string>() { string.Empty };
                    if (LogReader.EndOfStream)
                    {
                        result = false;
                        break;
                    }
                }
            }
            while (!CheckIfLineValid(line));

            return result;
        }

        /// <summary>
        /// Creates the LED data given a log line
        /// </summary>
        /// <param name="line"></param>
        public SelbeVioLedDelta parseLEDLogLine(List<string> line)
        {
            // Columns are 0 tick, 1 sync id, 2 sensor id, 3 LED count and 4 vertical LED count,
            // followed by one delta per remaining column. A 9-column line gives four deltas.
            // Convert.ToInt16 throws outside -32768 to 32767.
            CurrentTick = System.Convert.ToInt64(line[0]);
            SelbeVioLedDelta newLed = new SelbeVioLedDelta()
            {
                Tick = CurrentTick,
                SyncId = System.Convert.ToInt32(line[1]),
                SensorId = (int)System.Convert.ToInt16(line[2]),
                NumLeds = (int)System.Convert.ToInt16(line[3]),
                NumLedVert = (int)System.Convert.ToInt16(line[4]),
                FullDataTransfer = deviceModel.FullLEDData,  // Initial guess
                LedDelta = new List<int>()
            };
            for (int i = 5; i < line.Count; i++)
                newLed.LedDelta.Add(System.Convert.ToInt32(line[i]));
            return newLed;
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
            if (disposed)
                return;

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
        ~ledLogParser()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }


    }

}
