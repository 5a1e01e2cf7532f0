/*
 * Reads a comma-separated BIT CRC log through a StreamReader that the constructor opens, consuming
 * the header line to record the expected column count. GetNextLogLine hands out one split line per
 * call, skipping lines that CheckIfLineValid rejects. parseLine turns a line into a BITCRCData,
 * and Dispose closes the reader.
 */
using SelbeVio.Dashboard.Visualization.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using SelbeVio.Models;
using SelbeVio.Dashboard.Visualization.Services;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    /// <summary>
    /// Contains methods for reading and parsing BIT CRC logs. 
    /// </summary>
    internal class BITCRCLogParser : SelbeVioLogParser, IDisposable
    {
        private Boolean disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        public BITCRCLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();

            if (FileExists)
            {
                // The reader stays open across calls, so GetNextLogLine resumes right after the
                // header line that is read next.
                LogReader = new StreamReader(FilePath);
                // On an empty file ReadLine returns null, so ExpectedLineLength falls back to 0; a
                // header with three fields gives 3.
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

            do
            {
                try
                {
                    // At end of stream ReadLine returns null and Split throws, which lands in the
                    // catch.
                    line = LogReader.ReadLine().Split(',').ToList();
                }
                catch
                {
                    line = new List<string>() { string.Empty };
                    // Only a failure at end of stream stops the loop with false; any other failure
                    // tries the next line.
                    if (LogReader.EndOfStream)
                    {
                        result = false;
                        break;
                    }
                }
            }
            while (!CheckIfLineValid(line));

            // True comes with a line accepted by CheckIfLineValid; false comes with a single empty
            // field.
            return result;
        }

        public BITCRCData parseLine(List<string> line)
        {   
            // Columns 0 to 2 hold tick, stored CRC and computed CRC; non-numeric text makes
            // Convert throw, and fewer than three fields throws on indexing.
            return new BITCRCData()
            {
                Tick = System.Convert.ToInt64(line[0]),
                CRCSaved = System.Convert.ToUInt32(line[1]),
                CRCCalculated = System.Convert.ToUInt32(line[2])
            };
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
            // Makes repeated Dispose calls a no-op.
            if (disposed)
                return;

            // Managed objects are released only on the Dispose path, never from the finalizer.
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
        ~BITCRCLogParser()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
    }
}
