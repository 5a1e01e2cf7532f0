/*
 * Reads a comma-separated angle log in which each sample spans two lines sharing a sync ID, and
 * stores one SelbeVioAngle per sample in LogData. The constructor opens the file and derives the
 * sensor count from the field count of the first line, which it consumes.
 * parseLogAndSaveDataToLogData loops while the reader has data. GetNextAngleLogLine finds the next
 * matching pair, parseAngleLogLine merges the two lines into sensors and blobs, and the result is
 * wrapped in a SelbeVioAngleJsonObject. Dispose closes the shared LogReader.
 */
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    public class angleLogParser : SelbeVioLogParser, IDisposable
    {        
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();


        public angleLogParser(string filePath, ref SortedList<ulong, VisualizationData> logData)
        {
            FilePath = filePath;
            LogData = logData;
            FileExists = CheckFileExists();
            if (FileExists)
            {
                LogReader = new StreamReader(FilePath);
                ExpectedLineLength = LogReader.ReadLine()?.Split(',').Count() ?? 0;
                // Each sensor takes a block of 31 fields after the tick field, so 63 fields mean 2
                // sensors. An empty file gives (0-1)/31, which truncates to 0.
                numberOfSensors = (ExpectedLineLength - 1) / 31;
            }
        }

        public override void parseLogAndSaveDataToLogData()
        {
            if(FileExists)
            {
                while (!LogReader.EndOfStream)
                {
                    List<string> firstAngleLine;
                    List<string> secondAngleLine;

                    // A false result means the end of the file was reached during the search, so
                    // no partial pair is parsed.
                    if (!GetNextAngleLogLine(out firstAngleLine, out secondAngleLine)) break;

                    SelbeVioAngle angle = parseAngleLogLine(firstAngleLine, secondAngleLine);
                    // The sample is stored in LogData under the key GetOrAddKey gives for its
                    // tick, replacing any Angles already there.
                    LogData[GetOrAddKey(angle.Tick)].Angles = new SelbeVioAngleJsonObject(angle);
                }
            }
        }

        /// <summary>
        /// Slides a two-line window: each pass moves the last line read into line1 and reads a new
        /// line2. It stops once both lines carry the same value in field 30 and both pass
        /// CheckIfLineValid. The window restarts empty on every call, so a line used in one pair
        /// never starts the next.
        /// </summary>
        public bool GetNextAngleLogLine(out List<string> line1, out List<string> line2)
        {
            bool resultOk = true;
            int lastSyncId = -1;
            int nextSyncId = -2;
            line2 = new List<string>();

            do
            {
                line1 = line2;

                try
                {
                    line2 = LogReader.ReadLine().Split(',').ToList();
                    // Lists with 30 fields or fewer get the sentinels -1 and -2, which can never
                    // be equal, so such lines never pair. The first pass cannot match either,
                    // because line1 is still empty.
                    if(line1.Count > 30) lastSyncId = Convert.ToInt32(line1[30]);
                    else lastSyncId = -1;
                    if (line2.Count > 30) nextSyncId = Convert.ToInt32(line2[30]);
                    else nextSyncId = -2;
                }
                catch
                {
                    // When ReadLine itself throws, line2 still refers to the same list as line1,
                    // so this clears both. The sync IDs keep their previous values.
                    line2.Clear();

                    // At end of file ReadLine returns null and Split throws; only then does the
                    // search stop with false.
                    if (LogReader.EndOfStream)
                    {
                        resultOk = false;
                        break;
                    }
                }
                //Make sure the sync ID of the 2 lines match before parsing
            }
            while (lastSyncId != nextSyncId || !CheckIfLineValid(line1) || !CheckIfLineValid(line2));

            return resultOk;
        }

        public SelbeVioAngle parseAngleLogLine(List<string> line1, List<string> line2)
        {
            // line1 supplies angles, screen positions, timing and IDs. line2 supplies blob width,
            // transparency and actual positions, read from the same field positions.
            SelbeVioAngle angle = new SelbeVioAngle(numberOfSensors);
            angle.Tick = Convert.ToInt64(line1[0]);
            // The sample's sync ID, screen width and screen height come only from the first sensor
            // block.
            angle.SyncId = Convert.ToInt32(line1[30]);
            angle.ScreenWidth = Convert.ToUInt16(line1[23]);
            angle.ScreenHeight = Convert.ToUInt16(line1[24]);
            angle.PacketsLeft = 0;

            for (int i=0; i<numberOfSensors; i++)
            {
                angle.Sensors.Add(new SelbeVioAngleSensor());
                angle.Sensors[i].SensorId = Convert.ToInt32(line1[29 + i * 31]);
                angle.Sensors[i].ScreenXPos = Convert.ToInt32(line1[27 + i * 31]);
                angle.Sensors[i].ScreenYPos = Convert.ToInt32(line1[28 + i * 31]);
                angle.Sensors[i].ActualXPos = Convert.ToInt32(line2[27 + i * 31]);
                angle.Sensors[i].ActualYPos = Convert.ToInt32(line2[28 + i * 31]);
                angle.Sensors[i].CalcTime = Convert.ToUInt16(line1[26 + i * 31]);
                angle.Sensors[i].PacketNumber = Convert.ToInt32(line1[30 + i * 31]);
                // Field 25 of a block counts angle values at two per blob, so 6 gives 3 blobs.
                // Blob j of sensor i reads fields 1+2j and 2+2j of that block, offset by 31i.
                var numberOfBlobs = Convert.ToInt32(line1[25 + i * 31])/2;
                for (int j=0; j< numberOfBlobs; j++)
                {
                    angle.Sensors[i].Blobs.Add(new SelbeVioAngleBlob()
                    {
                        BlobId = j,
                        EntryAngle = Convert.ToInt16(line1[1 + j * 2 + i * 31]),
                        ExitAngle = Convert.ToInt16(line1[2 + j * 2 + i * 31]),
                        BlobWidth = Convert.ToInt16(line2[1 + j * 2 + i * 31]),
                        Transparency = Convert.ToInt16(line2[2 + j * 2 + i * 31]),
                    });
                    // The raw angles are kept before the check below can change the working
                    // values.
                    angle.Sensors[i].Blobs[j].RawEntryAngle = angle.Sensors[i].Blobs[j].EntryAngle;
                    angle.Sensors[i].Blobs[j].RawExitAngle = angle.Sensors[i].Blobs[j].ExitAngle;

                    // A magnitude above 0x1922 marks the angle invalid and flips bit 0x4000, so a
                    // raw 20480 (0x5000) becomes 4096 (0x1000). Angles within the bound stay as
                    // read.
                    if (Math.Abs(angle.Sensors[i].Blobs[j].EntryAngle) > 0x1922)
                    {
                        angle.Sensors[i].Blobs[j].EntryAngle ^= 0x4000;
                        angle.Sensors[i].Blobs[j].EntryValid = false;
                    }
                    else angle.Sensors[i].Blobs[j].EntryValid = true;

                    // The exit angle follows the same bound and bit flip.
                    if (Math.Abs(angle.Sensors[i].Blobs[j].ExitAngle) > 0x1922)
                    {
                        angle.Sensors[i].Blobs[j].ExitAngle ^= 0x4000;
                        angle.Sensors[i].Blobs[j].ExitValid = false;
                    }
                    else angle.Sensors[i].Blobs[j].ExitValid = true;
                }

            }
            return angle;
        }

        private int numberOfSensors { get; set; }

        #region IDisposable Support
        /// <summary>
        /// Runs only once, and the reader is closed only when called from Dispose().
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

        ~angleLogParser()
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
