using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive.Disposables;
using System;
using SelbeVio.Models;
using SelbeVio.Dashboard.Visualization.Services;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    /// <summary>
    /// Contains methods for parsing Touch Logs and saving touch to logData. 
    /// </summary>
    public class touchLogParser : SelbeVioLogParser, IDisposable
    {
        private int numberOfTouch;
        // Remove touches in next iteration, they still count as active touches
        private bool[] removeTouches; 
        private Boolean disposed = false;

        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Constructor
        /// </summary>
        public touchLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;

            FileExists = CheckFileExists();

            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                // The Touch Log File should contain a header, check the number of columns
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
                TouchTick = 0;
                PreviousTouchFrame = new Dictionary<int, SelbeVioTouch>();
                // Timestamp and three debug / sync columns, three columns per touch
                numberOfTouch = Math.Max(0, (ExpectedLineLength - 4) / 3);
                // One removal flag per touch slot, all false at the start. A 34-column header
                // gives (34 - 4) / 3 = 10 slots, and leftover columns are dropped by integer
                // division.
                removeTouches = new bool[numberOfTouch];
                for (int i = 0; i < numberOfTouch; i++)
                {
                    removeTouches[i] = false;
                }
            }
        }


        public long TouchTick { get; set; }
        public Dictionary<int, SelbeVioTouch> PreviousTouchFrame { get; set; }

        public override void parseLogAndSaveDataToLogData()
        {
            if (FileExists)
            {
                // Loops until all lines in file are read
                while (!LogReader.EndOfStream)
                {
                    List<string> line;

                    if (!GetNextTouchLogLine(out line)) break;

                    // Create and set the dictionary containing touch points 
                    Dictionary<int, SelbeVioTouch> touches = parseTouchLogLine(line);

                    // Save to log data : if there are no touches, there is no need to save the log data,
                    // the default value of the log date is touch (Dictionary<int, SelbeVioTouch>)
                    if (touches.Count>0)
                    {
                        // A line with no live or lifted touches leaves its tick untouched in
                        // LogData.
                        LogData[GetOrAddKey(TouchTick)].Touches = touches;
                    }
                    // This is replaced even when empty, so a later touch in a slot that was absent
                    // here counts as Down.
                    PreviousTouchFrame = touches;
                }
            }
        }

        public Boolean GetNextTouchLogLine(out List<string> line)
        {
            bool result = true;
            // Keeps reading until CheckIfLineValid accepts the line. At the end of the stream the
            // loop breaks with false and a single empty field in line.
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
        /// Creates the touch points given a log line
        /// </summary>
        /// <param name="line"></param>
        public Dictionary<int, SelbeVioTouch> parseTouchLogLine(List<string> line)
        {
            // Raw touch data
            int x, y, width;
            bool newStateAvailable;

            Dictionary<int, SelbeVioTouch> todoTouches = new Dictionary<int, SelbeVioTouch>();

            // Debuging / sync markers placed at end of log lines
            int syncId, debug1, debug2;


            // The previous frame is also the frame stored in LogData, so it is copied before lifted
            // slots are dropped from it; otherwise the stored Up touches would vanish.
            PreviousTouchFrame = new Dictionary<int, SelbeVioTouch>(PreviousTouchFrame);
            // Remove touches that stopped during last iteration but still counted as active touches
            for (int i=0; i< numberOfTouch; i++)
            {
                // Slots reported Up on the previous line are dropped from the previous frame.
                // Without this the slot would be reported Up again on every following empty line,
                // and a touch reappearing there would become Move instead of Down.
                if (removeTouches[i])
                {
                    PreviousTouchFrame.Remove(i);
                    removeTouches[i] = false;
                }
            }
            TouchTick = System.Convert.ToInt64(line[0]);
            // The last three columns are read from the end of the line: debug1, debug2, and syncId
            // last.
            syncId = System.Convert.ToInt32(line[line.Count() - 1]);
            debug2 = System.Convert.ToInt32(line[line.Count() - 2]);
            debug1 = System.Convert.ToInt32(line[line.Count() - 3]);
            // Transform raw touch data
            for (int i = 0; i < numberOfTouch; i++)
            {
                SelbeVioTouch newTodoTouch = new SelbeVioTouch();
                newStateAvailable = false;

                newTodoTouch.Id = i;
                // Slot i uses columns 1+3i to 3+3i, so slot 2 reads x, y and width from columns 7,
                // 8 and 9.
                x = System.Convert.ToInt32(line[1 + 3 * i]);
                y = System.Convert.ToInt32(line[2 + 3 * i]);
                width = System.Convert.ToInt32(line[3 + 3 * i]);
                // If raw touch is 0xFFF (4095), it is an invalid touch
                if (!(x == 4095) || !(y == 4095) || !(width == 4095))
                {             
                    // The slot counts as live unless all three values are 4095. A live slot
                    // already in the previous frame becomes Move, otherwise Down.
                    if (PreviousTouchFrame.ContainsKey(i))
                    {
                        newTodoTouch.RawX = x;
                        newTodoTouch.RawY = y;
                        newTodoTouch.RawWidth = width;
                        newTodoTouch.State = TouchState.Move;
                        newStateAvailable = true;
                    }
                    else
                    {
                        newTodoTouch.RawX = x;
                        newTodoTouch.RawY = y;
                        newTodoTouch.RawWidth = width;
                        newTodoTouch.State = TouchState.Down;
                        newStateAvailable = true;
                    }

                } else if (PreviousTouchFrame.ContainsKey(i))
                {
                    // An empty slot that was live on the previous line becomes Up with zeroed raw
                    // values, and is flagged for removal at the start of the next line. An empty
                    // slot not in the previous frame produces no entry.
                    removeTouches[i] = true;
                    newTodoTouch.RawX = 0;
                    newTodoTouch.RawY = 0;
                    newTodoTouch.RawWidth = 0;
                    newTodoTouch.State = TouchState.Up;
                    newStateAvailable = true;
                }
                
                // Raw coordinates are divided by 4095, so RawX 2048 gives about 0.5001. Width
                // keeps the low 13 bits, while bits 13 to 15 are flags. For example, RawWidth
                // 0x4010 gives Width 16, Finger (either of the top two bits set), Fine mode and no
                // hover.
                if(newStateAvailable)
                {
                    // Normalize raw touch values
                    newTodoTouch.X = (double)newTodoTouch.RawX / 4095;
                    newTodoTouch.Y = (double)newTodoTouch.RawY / 4095;
                    // Avoids having touch set to largest size
                    newTodoTouch.Width = newTodoTouch.RawWidth & 0x1FFF;
                    newTodoTouch.Height = newTodoTouch.Width;

                    if ((newTodoTouch.RawWidth & 0xC000) > 0)
                        newTodoTouch.Type = TouchType.Finger;
                    else
                        newTodoTouch.Type = TouchType.Puck;

                    if ((newTodoTouch.RawWidth & 0x4000) > 0)
                        newTodoTouch.Mode = StylusMode.Fine;
                    else
                        newTodoTouch.Mode = StylusMode.Broad;

                    newTodoTouch.Hover = (newTodoTouch.RawWidth & 0x2000) > 0 ? true : false;

                    newTodoTouch.SyncId = syncId;
                    newTodoTouch.Debug1 = debug1;
                    newTodoTouch.Debug2 = debug2;

                    newTodoTouch.Tick = TouchTick;

                    todoTouches.Add(i, newTodoTouch);
                }
            }
            return todoTouches;  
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

            // The reader and disposables are released only when called from Dispose, not from the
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
        ~touchLogParser()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }


    }

}
