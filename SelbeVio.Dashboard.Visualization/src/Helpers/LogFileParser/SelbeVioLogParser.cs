using SelbeVio.Dashboard.Visualization.Services;
using System.Collections.Generic;
using System.IO;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    /// <summary>
    /// A base class for parsing SelbeVio log files.
    /// </summary>
    public abstract class SelbeVioLogParser : ISelbeVioLogParser
    {
        public SortedList<ulong, VisualizationData> LogData { get; set; }

        public string FilePath { get; set; }

        public int ExpectedLineLength { get; set; }

        public bool FileExists { get; set; }

        public StreamReader LogReader { get; set; }

        public abstract void parseLogAndSaveDataToLogData();

        /// <summary>
        /// Returns the given timestamp tick as an unsigned ulong key and adds it to LogData if it is not there yet.
        /// </summary>
        /// <param name="timestampTick"></param>
        public ulong GetOrAddKey(long timestampTick)
        {
            // The cast does not check the range, so a negative tick wraps to a very large key (-1
            // becomes 18446744073709551615) and sorts after every non-negative timestamp.
            ulong keyValue = (ulong)timestampTick;

            AddKey(keyValue);

            return keyValue;
        }

        /// <summary>
        /// Check if the line stored in the line list (the target) has the same length as the expected line.
        /// </summary>
        /// <param name="line">The result of splitting the string line by ';'</param>
        protected bool CheckIfLineValid(List<string> line)
        {
            // The line is rejected if it has any more or any fewer fields than expected.
            return line.Count == ExpectedLineLength;
        }

        protected bool CheckFileExists()
        {
            // The result is also kept in FileExists, so the property reflects the latest check.
            FileExists = File.Exists(FilePath);
            return FileExists;
        }

        /// <summary>
        /// A method to add a new synchronization ID if there is no data available.
        /// </summary>
        private bool AddKey(ulong syncID)
        {
            // LogData must be assigned before this runs. A repeated timestamp keeps its existing
            // entry, so duplicates never replace earlier data.
            if (!LogData.ContainsKey(syncID))
            {
                LogData.Add(syncID, new VisualizationData());
                return true;
            }
            return false;
        }


    }
}
