/*
 * Turns device reports into published events and sends output settings to the device. Incoming
 * angle packets are gathered into one SelbeVioAngle per frame number, and each finished frame goes
 * to the angle observable and to three log files. Camera setup reports update the LED list of a
 * known camera. LED packets are joined across several reports into one SelbeVioLedDelta per
 * sensor. The parsers share fields such as previousFrameNumber, angleData, ledDelta and
 * currentLedId, so packets must be fed in the order they arrive. The output write methods are thin
 * overloads that supply a default timeout or token, or wrap the async call for synchronous use.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using System.Resources;
using System.Threading.Tasks;
using System.Threading;

using SelbeVio.Models;
using SelbeVio.Parsers;
using SelbeVio.Events;
using Newtonsoft.Json;


namespace SelbeVio
{
    internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        #region Config
        /// <summary>
        /// Forwards to the cancellable overload with CancellationToken.None, keeping the caller's
        /// timeout.
        /// </summary>
        public Task<AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(UInt16 data, int milliSecondsTimeout)
        {
            return SetWaterShadowMinimumAreaAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Changes one field of the device's water report with a read-modify-write. Every other
        /// field of the written report is whatever the read returned. The same timeout is used for
        /// the read and for the write, so the whole call can take up to about twice
        /// milliSecondsTimeout.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(UInt16 data, int milliSecondsTimeout, CancellationToken token)
        {
            // A failed read stops the method here and nothing is written, because readAck.Data
            // would not hold a valid report to send back.
            AcknowledgeEvent<WaterReportData> readAck = await ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (readAck.Failed)
            {
                // The read's Id, State and Retries are copied into a plain AcknowledgeEvent, so
                // the caller sees why the read failed without the report payload.
                return new AcknowledgeEvent(readAck.Id, readAck.State, readAck.Retries);
            }

            // Only WaterShadowMinimumArea changes; the rest of the report is sent back as it was
            // read.
            readAck.Data.WaterShadowMinimumArea = data;
            // The write's acknowledge is also reduced to its Id, State and Retries before it is
            // returned.
            AcknowledgeEvent writeAck = await WriteWaterReportDataAsync(readAck.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeAck.Id, writeAck.State, writeAck.Retries);
        }

        #endregion
        #region Device Sending Commands        
        /// <summary>
        /// Blocking form: hands an async delegate to SetSynchronousValue and returns the
        /// AcknowledgeState it produces, using DefaultTimeout and no cancellation.
        /// </summary>
        public AcknowledgeState WriteOutputAngleData(OutputAngleData data)
        {
            return SetSynchronousValue(async () =>
            {
                return await WriteOutputAngleDataAsync(data);
            });
        }

        /// <summary>
        /// Fills in DefaultTimeout and CancellationToken.None and forwards to the overload that
        /// takes both.
        /// </summary>
        public Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data)
        {
            return WriteOutputAngleDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Keeps the caller's token and uses DefaultTimeout for the timeout.
        /// </summary>
        public Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, CancellationToken token)
        {
            return WriteOutputAngleDataAsync(data, DefaultTimeout, token);
        }

        /// <summary>
        /// Keeps the caller's timeout and forwards with CancellationToken.None.
        /// </summary>
        public Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, int milliSecondsTimeout)
        {
            return WriteOutputAngleDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Blocking form of the extended angle write; like the other blocking writers, it returns
        /// only the state taken from the acknowledge.
        /// </summary>
        public AcknowledgeState WriteOutputAngleDataEx(OutputAngleDataEx data)
        {
            return SetSynchronousValue(async () =>
            {
                return await WriteOutputAngleDataExAsync(data);
            });
        }

        public Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data)
        {
            return WriteOutputAngleDataExAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, CancellationToken token)
        {
            return WriteOutputAngleDataExAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, int milliSecondsTimeout)
        {
            return WriteOutputAngleDataExAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Blocking clear-data write; the overloads below follow the same default timeout and token
        /// pattern as the angle writers.
        /// </summary>
        public AcknowledgeState WriteOutputClearData(OutputClearData data)
        {
            return SetSynchronousValue(async () =>
            {
                return await WriteOutputClearDataAsync(data);
            });
        }

        public Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data)
        {
            return WriteOutputClearDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, CancellationToken token)
        {
            return WriteOutputClearDataAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, int milliSecondsTimeout)
        {
            return WriteOutputClearDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Blocking LED output write, built the same way as the other synchronous wrappers.
        /// </summary>
        public AcknowledgeState WriteOutputLedData(OutputLedData data)
        {
            return SetSynchronousValue(async () =>
            {
                return await WriteOutputLedDataAsync(data);
            });
        }

        public Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data)
        {
            return WriteOutputLedDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, CancellationToken token)
        {
            return WriteOutputLedDataAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, int milliSecondsTimeout)
        {
            return WriteOutputLedDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Blocking playback write; its async overloads forward to the overload that takes a
        /// timeout and a token.
        /// </summary>
        public AcknowledgeState WriteOutputPlaybackData(OutputPlaybackData data)
        {
            return SetSynchronousValue(async () =>
            {
                return await WriteOutputPlaybackDataAsync(data);
            });
        }

        public Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data)
        {
            return WriteOutputPlaybackDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, CancellationToken token)
        {
            return WriteOutputPlaybackDataAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, int milliSecondsTimeout)
        {
            return WriteOutputPlaybackDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        #endregion
        #region Device Specific Functions

        /// <summary>
        /// Parses one combined angle packet, where each blob slot carries entry, exit, width and
        /// transparency together. Packets are grouped by the frame number at offset 59. The
        /// accumulated frame is published only when a packet with a different frame number arrives,
        /// so the newest frame stays buffered until the next one begins. Returns false only when
        /// angle data is disabled.
        /// </summary>
        protected virtual bool ParseAngleCombinedData(DataBufferReader reader)
        {

            // When angle data is disabled the packet is not consumed at all, and the frame state
            // stays as it was.
            if (!EnableAngleData) { return false; }

            // The frame number is read at an absolute offset, so the reader's sequential position
            // is not moved for the blob loop below.
            var frameNumber = reader.GetUInt16(59);

            //Start of a new Packet Can include many batches 
            if (previousFrameNumber == -1)
            {
                // First packet ever seen: the frame number is recorded but processFrameNumber is
                // false, so packets of this first frame are skipped. Parsing only starts once the
                // frame number changes, so the first recorded frame never starts in the middle.
                previousFrameNumber = frameNumber;
                processFrameNumber = false;
                frameCount = frameNumber;
                tick = Stopwatch.GetTimestamp();
            }
            //Different Frame Count
            if (frameNumber != previousFrameNumber)
            {
                // The accumulated frame is published only if processing was already on. The first
                // change of frame number only switches processing on.
                if (processFrameNumber)
                {
                    //Process Frame, Dump to NOTIFY and Invoke New frame Arrived
                    angleData.SyncId = frameCount;
                    angleData.Tick = tick;
                    LogAngleData();
                    LogAngleDebugAngles();
                    LogAngleDebugData();
                    // SyncId comes from frameCount, which is set only at the very first packet and
                    // at each publish. Tick is the timestamp taken when the previous frame was
                    // started.
                    selbeVioAngleObservable.OnNext(angleData);

                    // A new SelbeVioAngle replaces the published one, so subscribers keep their
                    // instance and later packets do not change it.
                    angleData = new SelbeVioAngle(48);
                    frameCount = frameNumber;

                    tick = Stopwatch.GetTimestamp();
                }
                // The frame number is updated on every change, whether or not a frame was
                // published, so the next packet of the same frame does not trigger another
                // publish.
                previousFrameNumber = frameNumber;
                processFrameNumber = true;
            }


            // Still inside the first frame number seen: the packet is accepted but ignored.
            if (processFrameNumber == false)
            {
                return true;
            }


            // The byte at offset 58 selects which sensor of the frame this packet fills;
            // GetOrCreateSensor adds the sensor the first time its location is seen in a frame.
            byte dataLocation = reader.GetByte(58);
            SelbeVioAngleSensor sensor = angleData.GetOrCreateSensor(dataLocation);

            //Some data gets overwritten by additional data, make sure contiguous data is read all together

            sensor.ScreenXPos = reader.GetInt16(41); //X pos of blob on screen
            sensor.ScreenYPos = reader.GetInt16(43);
            angleData.ScreenWidth = reader.GetUInt16(45); //Screen Dimensions, only first 2 bytes contain valid values, others contain garbage
            angleData.ScreenHeight = reader.GetUInt16(47);
            // offset shifts the blob indices this packet writes. Offset 0 fills blobs 0 to 4 and
            // offset 1 fills blobs 5 to 9.
            byte offset = reader.GetByte(50); //depends if 1st packet, 2nd packet, 3rd packet, etc...
            sensor.CalcTime = reader.GetUInt16(51); //Processing time for current frame only on 1st packet
            sensor.ActualXPos = reader.GetInt16(53); //X pos of blob on sensors
            sensor.ActualYPos = reader.GetInt16(55);
            sensor.PacketNumber = reader.GetUInt16(59); //continuous counter for each packet                                        
            angleData.PacketsLeft = reader.GetUInt16(61);

            // Five blob records of four Int16 values each are read one after another from the
            // reader's current position. Every record is consumed even when it is empty, so the
            // position of the next record stays aligned.
            for (int i = 0; i < 5; i++)
            {
                var entry = reader.ReadInt16();
                var exit = reader.ReadInt16();
                var width = reader.ReadInt16();
                var transparency = reader.ReadInt16();
                // A record whose entry and exit are both zero counts as an empty slot and creates
                // no blob.
                if (entry != 0 || exit != 0)
                {
                    // Worked index: with offset 2 and i 3 the blob id is 3 + 5 * 2 = 13.
                    var blob = sensor.GetOrCreateBlob(i + (5 * offset));
                    blob.RawEntryAngle = entry;
                    blob.RawExitAngle = exit;
                    blob.Transparency = transparency;
                    blob.BlobWidth = width;

                    //check for negative angle mixed up with coordinate data
                    if (Math.Abs(entry) > 6434)
                    {
                        // Values whose magnitude is over 6434 have the bit worth 16384 flipped by
                        // XOR and are marked invalid. For example, 20000 becomes 20000 ^ 16384 =
                        // 3616 with EntryValid false. Raw values stay in RawEntryAngle for the
                        // logs.
                        entry = (short)(entry ^ 16384); //We need to remove 6th bit from packet
                        blob.EntryValid = false;
                    }
                    else
                    {
                        blob.EntryValid = true;
                    }

                    // The exit angle gets the same threshold and XOR independently, so a blob can
                    // have a valid entry and an invalid exit.
                    if (Math.Abs(exit) > 6434)
                    {
                        exit = (short)(exit ^ 16384); //We need to remove 6th bit from packet
                        blob.ExitValid = false;
                    }
                    else
                    {
                        blob.ExitValid = true;
                    }

                    blob.EntryAngle = (short)entry;
                    blob.ExitAngle = (short)exit;

                    // sensorBlobCounts is indexed by sensor id and then blob id and is never
                    // cleared here, so the count grows across frames and each blob carries the
                    // running total seen so far.
                    sensorBlobCounts[sensor.SensorId][blob.BlobId]++;
                    blob.RollingBlobCounts = sensorBlobCounts[sensor.SensorId][blob.BlobId];
                }
            }            

            return true;
        }

        /// <summary>
        /// Parses one angle packet in the two-packet layout: an angle packet with ten entry/exit
        /// pairs, or a provisioning packet, marked by both screen dimensions being ushort.MaxValue,
        /// with ten width/transparency pairs. Frame grouping, publishing and the skipped first
        /// frame work the same way as in ParseAngleCombinedData and use the same shared fields. The
        /// two parsers should not be mixed within one frame.
        /// </summary>
        protected virtual bool ParseAngleData(DataBufferReader reader)
        {

            if (!EnableAngleData) { return false; }

            // The frame number comes from offset 59 in both packet kinds, so provisioning packets
            // join the same frame as their angle packets.
            var frameNumber = reader.GetUInt16(59);

            //Start of a new Packet Can include many batches 
            if (previousFrameNumber == -1)
            {
                previousFrameNumber = frameNumber;
                processFrameNumber = false;
                frameCount = frameNumber;
                tick = Stopwatch.GetTimestamp();
            }
            //Different Frame Count
            if (frameNumber != previousFrameNumber)
            {
                if (processFrameNumber)
                {
                    //Process Frame, Dump to NOTIFY and Invoke New frame Arrived
                    angleData.SyncId = frameCount;
                    angleData.Tick = tick;
                    LogAngleData();
                    LogAngleDebugAngles();
                    LogAngleDebugData();
                    selbeVioAngleObservable.OnNext(angleData);

                    angleData = new SelbeVioAngle(48);
                    frameCount = frameNumber;

                    tick = Stopwatch.GetTimestamp();
                }
                previousFrameNumber = frameNumber;
                processFrameNumber = true;
            }


            if (processFrameNumber == false)
            {
                return true;
            }


            byte dataLocation = reader.GetByte(58);
            // PacketsLeft is overwritten by each packet, so the published frame holds the value
            // from its last packet.
            var _packetsLeft = reader.GetUInt16(61);
            angleData.PacketsLeft = _packetsLeft;
            SelbeVioAngleSensor sensor = angleData.GetOrCreateSensor(dataLocation);


            // These dimensions decide the packet kind before they are stored. A provisioning
            // packet leaves the frame's screen size untouched.
            ushort screenWidth = reader.GetUInt16(45); //Screen Dimensions
            ushort screenHeight = reader.GetUInt16(47);

            // Both values must be 0xFFFF; a packet where only one of them is 0xFFFF is treated as
            // an angle packet.
            if (screenWidth == ushort.MaxValue && screenHeight == ushort.MaxValue)
            {
                //Provisioning Data, 
                sensor.ActualXPos = reader.GetInt16(53); //Actual X pos of blob on sensors
                sensor.ActualYPos = reader.GetInt16(55);                                

                //No Waterdrops on Touch2
                for (int i = 0; i < 10; i++)
                {
                    // Only blobs already created earlier in this frame are updated, so the angle
                    // packet must come before its provisioning packet. A zero width or
                    // transparency leaves the stored values as they are. Every slot is read, so
                    // each blob takes its own slot.
                    var width = reader.ReadInt16();
                    var transparency = reader.ReadInt16();
                    // GetBlob returns null for a slot with no blob, and the width and transparency
                    // in that slot are then dropped.
                    var blob = sensor.GetBlob(i);
                    if (blob != null)
                    {
                        if (width != 0 && transparency != 0)
                        {
                            blob.Transparency = transparency;
                            blob.BlobWidth = width;
                        }
                    }
                }


            }
            else
            {

                // Only angle packets set the screen size, so the value from the last angle packet
                // of a frame is the one published.
                angleData.ScreenWidth = screenWidth; //Screen Dimensions, only first 2 bytes contain valid values, others contain garbage
                angleData.ScreenHeight = screenHeight;

                // In this layout offsets 53 and 55 hold screen positions in angle packets and
                // actual positions in provisioning packets.
                sensor.ScreenXPos = reader.GetInt16(53); //X pos of blob on screen
                sensor.ScreenYPos = reader.GetInt16(55);

                sensor.CalcTime = reader.GetUInt16(51);//Processing time for current frame only on 1st packet                

                sensor.PacketNumber = reader.GetUInt16(59); //continuous counter for each packet. 

                // Ten entry/exit pairs of Int16 values are read in sequence. Slot i maps directly
                // to blob id i, unlike the combined layout, which shifts by 5 * offset.
                for (int i = 0; i < 10; i++)
                {
                    var entry = reader.ReadInt16();
                    var exit = reader.ReadInt16();
                    if (entry != 0 || exit != 0)
                    {
                        var blob = sensor.GetOrCreateBlob(i);
                        blob.RawEntryAngle = entry;
                        blob.RawExitAngle = exit;
                        // Width and transparency are reset to zero here, so a provisioning packet
                        // that comes later in the same frame is the only source of these values.
                        blob.Transparency = 0;
                        blob.BlobWidth = 0;
                        //check for negative angle mixed up with coordinate data
                        if (Math.Abs(entry) > 6434)
                        {
                            // Same threshold and XOR as the combined parser. For example, -20000
                            // has magnitude 20000, which is above 6434, so it is flipped and the
                            // entry is marked invalid.
                            entry = (short)(entry ^ 16384); //We need to remove 6th bit from packet
                            blob.EntryValid = false;
                        }
                        else
                        {
                            blob.EntryValid = true;
                        }

                        if (Math.Abs(exit) > 6434)
                        {
                            exit = (short)(exit ^ 16384); //We need to remove 6th bit from packet
                            blob.ExitValid = false;
                        }
                        else
                        {
                            blob.ExitValid = true;
                        }


                        blob.EntryAngle = (short)entry;
                        blob.ExitAngle = (short)exit;

                        // Shares the rolling counter table with the combined parser, keyed by
                        // sensor id and blob id.
                        sensorBlobCounts[sensor.SensorId][blob.BlobId]++;
                        blob.RollingBlobCounts = sensorBlobCounts[sensor.SensorId][blob.BlobId];    //Rolling Count

                    }
                }
            }

            return true;

        }


        /// <summary>
        /// Writes the frame in angleData as two CSV rows: raw entry/exit angles with screen data,
        /// then width/transparency with actual positions. The logs are opened lazily and closed
        /// when LogOn is off. Returns false when logging is off. It is called just before the frame
        /// is published, so it sees the completed frame.
        /// </summary>
        protected virtual bool LogAngleData()
        {
            // Turning LogOn off closes an open log but keeps the object, so a later call reopens
            // it through the IsOpen branch instead of writing a new header.
            if (!LogOn)
            {
                if (angleLog != null && angleLog.IsOpen)
                {
                    angleLog.Close();
                }
                return false;
            }

            // The header is written only when the log object is created. Its column groups are
            // sized from the number of sensors in the first frame logged.
            if (angleLog == null)
            {
                angleLog = new SelbeVioAngleLog(applicationPath);

                if (Stopwatch.IsHighResolution)
                {
                    angleLog.Write("High Resolution Tick, ");
                }
                else
                {
                    angleLog.Write("System Timer Tick, ");
                }

                // Each sensor gets 28 header columns: ten blob pairs, two constant zeros, screen
                // size, blob count and calc time, position pair, then sensor id, sync id and
                // packets left.
                for (int sc = 0; sc < angleData.Sensors.Count; sc++)
                {
                    angleLog.Write(string.Format("Sensor {0} Blob 1 Entry/Width, Sensor {1} Blob 1 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 2 Entry/Width, Sensor {1} Blob 2 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 3 Entry/Width, Sensor {1} Blob 3 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 4 Entry/Width, Sensor {1} Blob 4 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 5 Entry/Width, Sensor {1} Blob 5 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 6 Entry/Width, Sensor {1} Blob 6 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 7 Entry/Width, Sensor {1} Blob 7 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 8 Entry/Width, Sensor {1} Blob 8 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 9 Entry/Width, Sensor {1} Blob 9 Exit/Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 10 Entry/Width, Sensor {1} Blob 10 Exit/Transparency,", sc, sc) +
                        "0, 0, ScreenWidth/-1 , ScreenHeight/-1," +
                        string.Format("Sensor {0} Blob Count, Sensor {1} Calculation Time,", sc, sc) +
                        string.Format("Sensor {0} Screen X Position/Actual X Position, Sensor {1} Screen Y Position/Actual Y Position,", sc, sc) +
                        " Sensor Id, SyncId, Number packets left");

                    // Sensor header groups are joined with commas, but no comma follows the last
                    // group.
                    if (sc < angleData.Sensors.Count - 1)
                    {
                        angleLog.Write(",");
                    }

                }



                angleLog.WriteLine();
            }
            else if (!angleLog.IsOpen) //Reopen the Log
            {
                // A log object that exists but was closed is reopened and written to without a new
                // header.
                angleLog.Open();
            }

            // The tick is the raw Stopwatch timestamp; its unit depends on
            // Stopwatch.IsHighResolution, which the header records.
            angleLog.Write(String.Format("{0:D4}", angleData.Tick));

            // Every sensor writes exactly ten blob pairs, with zeros for empty slots, so columns
            // stay aligned even when blob ids have gaps.
            foreach (SelbeVioAngleSensor sensor in angleData.Sensors)
            {
                for (int j = 0; j < 10; j++)
                {
                    var blob = sensor.GetBlob(j);
                    if (blob != null)
                    {
                        angleLog.Write(string.Format(",{0:D4},{1:D4}", blob.RawEntryAngle, blob.RawExitAngle));
                    }
                    else
                    {
                        angleLog.Write(string.Format(",{0:D4},{1:D4}", 0, 0));
                    }

                }

                // Two constant zero columns follow the blob pairs in both rows and match the "0,
                // 0" columns of the header.
                angleLog.Write(string.Format(",{0:D4},{1:D4}", 0, 0));
                angleLog.Write(string.Format(",{0:D4},{1:D4}", angleData.ScreenWidth, angleData.ScreenHeight));
                // The blob count column holds Blobs.Count times two; for example, three blobs are
                // logged as 0006.
                angleLog.Write(string.Format(",{0:D4},{1:D4}", (sensor.Blobs.Count) * 2, sensor.CalcTime));
                angleLog.Write(string.Format(",{0:D4},{1:D4}", sensor.ScreenXPos, sensor.ScreenYPos));
                angleLog.Write(string.Format(",{0:D4}", sensor.SensorId));
                angleLog.Write(string.Format(",{0:D4}", sensor.PacketNumber));
                // This column counts down by sensor id; for example, with 3 sensors, sensor 0 logs
                // 2 and sensor 2 logs 0.
                angleLog.Write(string.Format(",{0:D4}", angleData.Sensors.Count - sensor.SensorId - 1));
            }



            angleLog.WriteLine();


            // The second row repeats the tick so the two rows of one frame can be paired.
            angleLog.Write(String.Format("{0:D4}", angleData.Tick));
            foreach (SelbeVioAngleSensor sensor in angleData.Sensors)
            {
                for (int j = 0; j < 10; j++)
                {
                    var blob = sensor.GetBlob(j);
                    if (blob != null)
                    {
                        angleLog.Write(string.Format(",{0:D4},{1:D4}", blob.BlobWidth, blob.Transparency));
                    }
                    else
                    {
                        angleLog.Write(string.Format(",{0:D4},{1:D4}", 0, 0));
                    }

                }



                angleLog.Write(string.Format(",{0:D4},{1:D4}", 0, 0));
                // -1 stands in the screen size columns of the second row, matching the "/-1" in
                // those header names.
                angleLog.Write(string.Format(",{0:D4},{1:D4}", -1, -1));
                angleLog.Write(string.Format(",{0:D4},{1:D4}", (sensor.Blobs.Count) * 2, sensor.CalcTime));
                // The second row logs actual positions where the first logged screen positions,
                // following the "Screen/Actual" header names.
                angleLog.Write(string.Format(",{0:D4},{1:D4}", sensor.ActualXPos, sensor.ActualYPos));
                angleLog.Write(string.Format(",{0:D4}", sensor.SensorId));
                angleLog.Write(string.Format(",{0:D4}", sensor.PacketNumber));
                angleLog.Write(string.Format(",{0:D4}", angleData.Sensors.Count - sensor.SensorId - 1));
            }
            angleLog.WriteLine();

            return true;
        }

        /// <summary>
        /// Writes each frame's raw entry/exit angles as one brace-enclosed, comma-separated row
        /// followed by a // comment holding SyncId and Tick. It follows the same open, close and
        /// reopen rules as LogAngleData and is called right after it.
        /// </summary>
        protected virtual bool LogAngleDebugAngles()
        {

            if (!LogOn)
            {
                if (angleDebugAnglesLog != null && angleDebugAnglesLog.IsOpen)
                {
                    angleDebugAnglesLog.Close();
                }
                return false;
            }

            // As in LogAngleData, the header is written once, when the log object is created, and
            // is sized by the current sensor count.
            if (angleDebugAnglesLog == null)
            {
                angleDebugAnglesLog = new SelbeVioDebugAngleEntryExitLog(applicationPath);

                for (int sc = 0; sc < angleData.Sensors.Count; sc++)
                {
                    angleDebugAnglesLog.Write(string.Format("Sensor {0} Blob 1 Entry, Sensor {1} Blob 1 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 2 Entry, Sensor {1} Blob 2 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 3 Entry, Sensor {1} Blob 3 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 4 Entry, Sensor {1} Blob 4 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 5 Entry, Sensor {1} Blob 5 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 6 Entry, Sensor {1} Blob 6 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 7 Entry, Sensor {1} Blob 7 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 8 Entry, Sensor {1} Blob 8 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 9 Entry, Sensor {1} Blob 9 Exit,", sc, sc) +
                        string.Format("Sensor {0} Blob 10 Entry, Sensor {1} Blob 10 Exit,", sc, sc)
                        );
                }

                angleDebugAnglesLog.Write("SyncId, ");

                if (Stopwatch.IsHighResolution)
                {
                    angleDebugAnglesLog.Write("High Resolution Tick");
                }
                else
                {
                    angleDebugAnglesLog.Write("System Timer Tick");
                }

                angleDebugAnglesLog.WriteLine();

            }
            else if (!angleDebugAnglesLog.IsOpen) //Reopen the Log
            {
                angleDebugAnglesLog.Open();
            }


            // Each row starts with an opening brace; the separator logic below adds no comma
            // before the first sensor's values.
            angleDebugAnglesLog.Write("{");

            foreach (SelbeVioAngleSensor sensor in angleData.Sensors)
            {
                // The comma between sensor groups depends on SensorId being nonzero, not on the
                // sensor's position in the list.
                if (sensor.SensorId != 0)
                {
                    angleDebugAnglesLog.Write(",");
                }
                for (int j = 0; j < 10; j++)
                {
                    var blob = sensor.GetBlob(j);
                    if (blob != null)
                    {
                        angleDebugAnglesLog.Write(string.Format("{0},{1}", blob.RawEntryAngle, blob.RawExitAngle));
                    }
                    else
                    {
                        angleDebugAnglesLog.Write(string.Format("{0},{1}", 0, 0));
                    }
                    if (j != 9)
                    {
                        angleDebugAnglesLog.Write(",");
                    }
                }
            }
            // "}}" in the format string is an escaped closing brace, so each line ends as "},"
            // followed by a tab and "//SyncId, Tick".
            angleDebugAnglesLog.Write(string.Format("}},\t//{0}, {1}", angleData.SyncId, angleData.Tick));
            angleDebugAnglesLog.WriteLine();

            return true;
        }

        /// <summary>
        /// Same row format as LogAngleDebugAngles, but with each blob's width and transparency
        /// instead of its raw angles. Empty slots write 0,0.
        /// </summary>
        protected virtual bool LogAngleDebugData()
        {

            if (!LogOn)
            {
                if (angleDebugDataLog != null && angleDebugDataLog.IsOpen)
                {
                    angleDebugDataLog.Close();
                }
                return false;
            }

            if (angleDebugDataLog == null)
            {
                angleDebugDataLog = new SelbeVioDebugAngleWidthDeflectionLog(applicationPath);

                for (int sc = 0; sc < angleData.Sensors.Count; sc++)
                {
                    angleDebugDataLog.Write(string.Format("Sensor {0} Blob 1 Width, Sensor {1} Blob 1 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 2 Width, Sensor {1} Blob 2 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 3 Width, Sensor {1} Blob 3 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 4 Width, Sensor {1} Blob 4 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 5 Width, Sensor {1} Blob 5 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 6 Width, Sensor {1} Blob 6 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 7 Width, Sensor {1} Blob 7 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 8 Width, Sensor {1} Blob 8 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 9 Width, Sensor {1} Blob 9 Transparency,", sc, sc) +
                        string.Format("Sensor {0} Blob 10 Width, Sensor {1} Blob 10 Transparency,", sc, sc)
                        );
                }

                angleDebugDataLog.Write("SyncId, ");

                if (Stopwatch.IsHighResolution)
                {
                    angleDebugDataLog.Write("High Resolution Tick");
                }
                else
                {
                    angleDebugDataLog.Write("System Timer Tick");
                }

                angleDebugDataLog.WriteLine();

            }
            else if (!angleDebugDataLog.IsOpen) //Reopen the Log
            {
                angleDebugDataLog.Open();
            }


            // Opening brace of the row; each blob slot adds its pair, with commas between slots
            // and between sensor groups.
            angleDebugDataLog.Write("{");

            foreach (SelbeVioAngleSensor sensor in angleData.Sensors)
            {
                if (sensor.SensorId != 0)
                {
                    angleDebugDataLog.Write(",");
                }
                for (int j = 0; j < 10; j++)
                {
                    var blob = sensor.GetBlob(j);
                    if (blob != null)
                    {
                        angleDebugDataLog.Write(string.Format("{0},{1}", blob.BlobWidth, blob.Transparency));
                    }
                    else
                    {
                        angleDebugDataLog.Write(string.Format("{0},{1}", 0, 0));
                    }
                    if (j != 9)
                    {
                        angleDebugDataLog.Write(",");
                    }
                }
            }
            angleDebugDataLog.Write(string.Format("}},\t//{0}, {1}", angleData.SyncId, angleData.Tick));
            angleDebugDataLog.WriteLine();

            return true;
        }


        /// <summary>
        /// Reads the header type at the reader's current position and handles only Setup headers.
        /// Any other type, or a header that cannot be read as a HeaderType, returns false.
        /// </summary>
        protected virtual bool ParseCameraData(DataBufferReader reader)
        { 

            // TryReadEnum consumes the header, so ParseCameraSetup continues reading right after
            // it.
            if (!reader.TryReadEnum(out HeaderType type))
            {
                return false;
            }
            if (type == HeaderType.Setup)
            {                
                return ParseCameraSetup(reader);
            }

            return false;
        }

        /// <summary>
        /// Applies one setup report to a known camera. The report holds a camera id, a starting LED
        /// number and up to 29 packed 16-bit LED entries. The camera is published once its
        /// LedsReady is true. Returns false when no cameras are active or the id is unknown.
        /// </summary>
        protected virtual bool ParseCameraSetup(DataBufferReader reader)
        {
            
            //Wait for Camera frames before parsing, ignore other reports
            if (activeCameras == null)
            {
                return false;
            }

            // The camera id is a single byte, so only cameras with ids 0 to 255 can match.
            var cameraId = (int)reader.ReadByte();

            if (!activeCameras.TryGetValue(cameraId, out Camera camera))
            {
                return false;
            }
            
            // LED numbers in this report run on from ledStart; for example, ledStart 58 covers
            // LEDs 58 to 86 when the camera has enough LEDs.
            int ledStart = reader.ReadUInt16();
            int ledNumber = ledStart;
                        
            //Led Id starts after byte 2
            //166 bytes, 58 left, 2 bytes for LED and 2 bytes for value, int32. 29 LEDs              
            for (int i = 0; i < 29; i++) 
            {
                ledNumber = ledStart + i;
                // Reading stops at the camera's LED count, so the rest of the report is left
                // unread.
                if (ledNumber >= camera.TotalLeds) //We have more Leds than expected - meaning we have the wrong camera
                {
                    break;
                }

                ushort temp = reader.ReadUInt16();                 
                // The low 15 bits hold the value and the top bit holds visibility. For example,
                // 0x8123 gives value 0x0123 (291) with visible true, and 0x0123 gives the same
                // value with visible false.
                short value = (short)(temp & 0x7FFF);         //MSB is used to signal the visibility of the led, we are only taking the first 15 bits
                bool visible = (temp & 0x8000) == 0x8000;   //MSB is value 1 if Visible, 0 if Invisible

                // A linear search by Id; an existing LED is updated in place, so repeated reports
                // do not add duplicates.
                var led = camera.Leds.Where(x => x.Id == ledNumber).FirstOrDefault();
                if (led != null) //Led already exists, overwrite its current value
                {
                    led.Value = value;
                    led.Visibility = visible;
                }
                else //Does not exist, add new led
                {
                    camera.Leds.Add(new Led(ledNumber, value, visible));
                }
            }

            // The camera is published after every report once LedsReady holds, not only the first
            // time.
            if (camera.LedsReady)
            { 
                cameraSetupObservable.OnNext(camera);
            }

            return true;
        }


        /// <summary>
        /// Joins LED packets into one SelbeVioLedDelta per sensor. A change of sensor id, or an LED
        /// index past the known count, closes the current delta and publishes it. The reader is
        /// kept in ledDataReader so ReadData can go on reading from it. The shared fields carry
        /// state between calls, so packets must arrive in order.
        /// </summary>
        protected virtual bool ParseLedData(DataBufferReader reader)
        {

            // The reader is stored before the enabled check, so ReadData always uses the newest
            // packet even if later calls return early.
            ledDataReader = reader;

            if (!EnableLedData)
            {
                return false;
            }

            // Header values are read at absolute offsets, which leaves the sequential position
            // where ReadData expects the payload to start.
            currentSensorId = ledDataReader.GetByte(59);
            LEDPacketCounter = ledDataReader.GetUInt16(60);
            LEDPacketCounterIsSyncId = ledDataReader.GetByte(61) != 0;
            fullLedDataTransfer = (ledDataReader.GetByte(62) & 0x80) == 0x80;

            // A nonzero last byte means the packet carries an index. Zero means no index is given,
            // and the state from the previous packet is kept.
            tempPacketIndex = ledDataReader.GetByte(PACKET_LAST_BYTE);
            packetIndexAvailable = tempPacketIndex > 0;

            if (packetIndexAvailable)
            {
                // The high nibble is the packet index and the low nibble the total. For example,
                // 0x23 gives packet 2 of 3.
                packetIndex = tempPacketIndex >> 4;
                totalPackets = tempPacketIndex & 0x0f;
                if (packetIndex == 0)
                {
                    ledPacketState = LedDataPacketState.Start;
                }
                else
                {
                    ledPacketState = LedDataPacketState.Continue;
                    if (fullLedDataTransfer)
                    {
                        // Later packets place their data after the LEDs of the packets before
                        // them. The first packet's share is fixed at 27 for 16-bit data and 54 for
                        // 8-bit data.
                        currentLedId = ((packetIndex - 1) * Data16bitLedCount) + 27;
                    }
                    else
                    {
                        currentLedId = ((packetIndex - 1) * Data8bitLedCount) + 54;
                    }
                }
            }
            else if (previousSensorId == -1)
            {
                ledPacketState = LedDataPacketState.Waiting;
            }

            // The delta is closed when the sensor id changes, or when a known LED count (numLed >
            // 0) has been passed. && binds tighter than ||, so the count test applies only
            // together with numLed > 0.
            if (currentSensorId != previousSensorId || currentLedId > numLed - 1 && numLed > 0)
            {
                // The closed delta is published when one was in progress, that is when a previous
                // sensor id is known. With ResetLedDataFlag set, the delta is discarded and the
                // flag is cleared instead.
                if (previousSensorId != -1 || ResetLedDataFlag)
                {
                    if (!ResetLedDataFlag)
                    {
                        selbeVioLedDeltaObservable.OnNext(ledDelta);
                        LogLedData();
                    }
                    ResetLedDataFlag = false;
                }
                previousSensorId = currentSensorId;
                currentLedId = 0;
                ledPacketState = LedDataPacketState.Start;
            }

            // Start creates a new delta stamped with the sensor id, the packet counter and the
            // current timestamp, then reads the first packet's layout. Continue appends to the
            // delta in progress. Waiting reads nothing.
            switch (ledPacketState)
            {
                case LedDataPacketState.Start:
                    ledDelta = new SelbeVioLedDelta
                    {
                        SensorId = currentSensorId,
                        SyncId = LEDPacketCounter,
                        Tick = Stopwatch.GetTimestamp()
                    };
                    // The first packet also carries the LED counts, and ReadData sizes the delta
                    // list from them before it stores any values.
                    ReadData(true);
                    ledPacketState = LedDataPacketState.Continue;
                    continueCount = 0;
                    break;
                case LedDataPacketState.Continue:
                    ReadData();
                    // continueCount counts follow-on packets for one delta and is checked against
                    // maxContinueCount below.
                    continueCount++;
                    break;
                case LedDataPacketState.Waiting:
                    break;
            }


            // If nothing was stored (currentLedId still 0) or too many follow-on packets arrived,
            // the delta in progress is marked for discard instead of being published.
            if (currentLedId == 0 || maxContinueCount < continueCount)
            {
                ResetLedDataFlag = true;
            }

            if (ResetLedDataFlag)
            {
                previousSensorId = -1;
            }

            return true;
        }

        /// <summary>
        /// Copies LED values from the packet into ledDelta.LedDelta, starting at currentLedId and
        /// advancing it. Entries not yet filled keep -1. With firstPacket set, it first reads the
        /// two count fields and sizes the list.
        /// </summary>
        private void ReadData(bool firstPacket = false)
        {
            if (firstPacket)
            {
                // These two UInt16 fields take the first four payload bytes of a start packet.
                ledDelta.NumLeds = ledDataReader.ReadUInt16();
                ledDelta.NumLedVert = ledDataReader.ReadUInt16();
                ledDelta.FullDataTransfer = fullLedDataTransfer;
                numLed = ledDelta.NumLeds;
                // The list is filled with NumLeds entries of -1. With NumLeds 0 it stays empty,
                // and every later write stops at the bounds check.
                ledDelta.LedDelta.AddRange(Enumerable.Repeat(-1, ledDelta.NumLeds).ToList());
            }

            if (fullLedDataTransfer)
            {
                // On a start packet the 16-bit loop begins at index 2 when a packet index is
                // present, or at 4 otherwise. The 8-bit loop below always begins at 4. Follow-on
                // packets begin at 0.
                for (int i = firstPacket ? packetIndexAvailable ? 2 : 4 : 0; i < Data16bitLedCount; i++)
                {
                    // The bounds check stops the copy once every LED slot is filled, so padding at
                    // the end of the last packet is ignored.
                    if (currentLedId >= ledDelta.LedDelta.Count)
                    {
                        break; //can we go out of sync with responses from driver?
                    }
                    else
                    {
                        ledDelta.LedDelta[currentLedId] = ledDataReader.ReadUInt16(true);
                        currentLedId++;
                    }
                }
            }
            else
            {
                for (int i = firstPacket ? 4 : 0; i < Data8bitLedCount; i++)
                {
                    if (currentLedId >= ledDelta.LedDelta.Count)
                    {
                        break; //can we go out of sync with responses from driver?
                    }
                    else
                    {
                        // 8-bit values are shifted left by two onto the 16-bit scale; for example,
                        // a byte of 200 is stored as 800.
                        ledDelta.LedDelta[currentLedId] = (ushort)(ledDataReader.ReadByte() << 2);
                        currentLedId++;
                    }
                }
            }
        }
        #endregion
    }
}
