/*
 * Parses the device's BIT input reports from a DataBufferReader into model objects, publishes each
 * finished object with OnNext on its subject, and appends it as a comma-separated row to a log of
 * its own kind. Optical range, LED score and sensor noise results are split across several
 * reports. For each, class fields hold a sync id, a report countdown and two flags, so that
 * reports sharing a sync id fill one snapshot. The snapshot is published when the countdown runs
 * out, or when a report with a new sync id arrives while a partial snapshot is still unpublished.
 * The other parsers build, publish and log a fresh object from a single report. Each Log method
 * runs right after its publish, creates its log and header row on first use, reopens the log if a
 * disabled LogOn closed it, and shares one StringBuilder field with the others.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Newtonsoft.Json;
using HidLibrary;
using SelbeVio.Models;

namespace SelbeVio
{
    internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        /// <summary>
        /// Merges one optical-range report into the current snapshot and always returns true. The
        /// header is read at fixed offsets. Byte 59 gives the 1-based position of this report's LED
        /// block, byte 60 the number of reports in the cycle, and byte 61 a bitmask of LED blocks
        /// the cycle will carry. The UInt16 at offset 62 is the sync id. The payload is then read
        /// in sequence with ReadByte.
        /// </summary>
        protected virtual Boolean ParseBITOpticalRangeReport(DataBufferReader reader)
        {
            bitOpticalRangeSyncId = reader.GetUInt16(62, false);
            var knobValue = reader.GetByte(59);
            var expectedOpticalRangeReports = reader.GetByte(60);
            var chunks = reader.GetByte(61);
            // First LED index this report fills. For example, a knob value of 2 with 8 entries per
            // report gives (2 - 1) * 8 = 8, so the report covers LEDs 8 to 15.
            bitOpticalRangeReportStartLED = (knobValue - 1) * bitOpticalRangeDataPerReport;
            // -1 marks that no report has been seen yet. Copying the current id keeps the first
            // report from counting as a sync change and publishing an empty snapshot.
            if (previousBITOpticalRangeSyncId == -1)
            {
                previousBITOpticalRangeSyncId = bitOpticalRangeSyncId;
            }
            // A new sync id while a partly filled snapshot is unpublished means the previous cycle
            // ended before all its reports arrived. That partial snapshot is published and logged
            // as it stands, and a fresh one is started below. Otherwise the flag records that the
            // current snapshot now holds unpublished data.
            if (bitOpticalRangeSyncId != previousBITOpticalRangeSyncId && bitOpticalRangeDataToSend)
            {
                bitOpticalRangeDataObservable.OnNext(bitOpticalRangeData);
                LogBITOpticalRangeData();
                bitOpticalRangeWaitForNewData = true;
            }
            else
            {
                bitOpticalRangeDataToSend = true;
            }
            // When a new snapshot starts, entries in LED blocks whose bit is set in the chunk mask
            // are preset to 0xff for every sensor. An expected value that never arrives therefore
            // stays distinct from the 2-bit values decoded below, which range from 0 to 3. Entries
            // in blocks that were not announced keep the constructor default.
            if (bitOpticalRangeWaitForNewData)
            {
                bitOpticalRangeData = new BITOpticalRangeData(numSensors, numLEDs);
                // Ceiling of numLEDs divided by entries per report. For example, 20 LEDs at 8 per
                // report gives 2 full blocks plus 1 partial, so 3 blocks. The Math.Min bound ends
                // the last block at LED 19.
                int maxChunks = numLEDs % bitOpticalRangeDataPerReport > 0 ? (numLEDs / bitOpticalRangeDataPerReport) + 1 : numLEDs / bitOpticalRangeDataPerReport;
                for (int c = 0; c < maxChunks; c++)
                {
                    if (((chunks >> c) & 0x01) == 0x01)
                    {
                        for (int l = c * bitOpticalRangeDataPerReport; l < Math.Min((c + 1) * bitOpticalRangeDataPerReport, numLEDs); l++)
                        {
                            for (int s = 0; s < numSensors; s++)
                            {
                                bitOpticalRangeData.BITOpticalRangeList[s][l] = (BITOpticalRangeType)0xff;
                            }
                        }
                    }
                }
                // The countdown is set only when a snapshot is created, so later reports with the
                // same sync id do not reset it.
                bitOpticalRangeReportsRemaining = expectedOpticalRangeReports;
                bitOpticalRangeData.SyncId = bitOpticalRangeSyncId;
                bitOpticalRangeData.Tick = Stopwatch.GetTimestamp();
                bitOpticalRangeWaitForNewData = false;
            }
            // Each LED uses two payload bytes. Bits 7-6, 5-4 and 3-2 of the first byte are sensors
            // 0, 1 and 2; the same bits of the second byte are sensors 3, 4 and 5; bits 1-0 of
            // both are ignored. For example, 0xE4 gives 3, 2 and 1. Sensor lists 0 to 5 are
            // indexed directly, so the snapshot needs at least six. The length check keeps a final
            // partial block from reading bytes past the last LED.
            for (var x = 0; x < bitOpticalRangeDataPerReport; x++)
            {
                if (bitOpticalRangeReportStartLED + x >= bitOpticalRangeData.BITOpticalRangeList[0].Count)
                {
                    break;
                }
                byte detectOpticalData = reader.ReadByte();
                bitOpticalRangeData.BITOpticalRangeList[0][(Int16)bitOpticalRangeReportStartLED + x] = (BITOpticalRangeType)(byte)(detectOpticalData >> 6);
                bitOpticalRangeData.BITOpticalRangeList[1][(Int16)bitOpticalRangeReportStartLED + x] = (BITOpticalRangeType)(byte)((detectOpticalData >> 4) & 0x03);
                bitOpticalRangeData.BITOpticalRangeList[2][(Int16)bitOpticalRangeReportStartLED + x] = (BITOpticalRangeType)(byte)((detectOpticalData >> 2) & 0x03);
                detectOpticalData = reader.ReadByte();
                bitOpticalRangeData.BITOpticalRangeList[3][(Int16)bitOpticalRangeReportStartLED + x] = (BITOpticalRangeType)(byte)(detectOpticalData >> 6);
                bitOpticalRangeData.BITOpticalRangeList[4][(Int16)bitOpticalRangeReportStartLED + x] = (BITOpticalRangeType)(byte)((detectOpticalData >> 4) & 0x03);
                bitOpticalRangeData.BITOpticalRangeList[5][(Int16)bitOpticalRangeReportStartLED + x] = (BITOpticalRangeType)(byte)((detectOpticalData >> 2) & 0x03);
            }
            // Every report counts down once, including one that has just published an earlier
            // partial snapshot. At zero or below (an announced count of 0 goes straight to -1),
            // the snapshot is published and the next report starts a new one. Clearing the pending
            // flag stops that next report's sync change from publishing this snapshot a second
            // time.
            bitOpticalRangeReportsRemaining--;
            if (bitOpticalRangeReportsRemaining < 1)
            {
                bitOpticalRangeDataObservable.OnNext(bitOpticalRangeData);
                LogBITOpticalRangeData();
                bitOpticalRangeWaitForNewData = true;
                bitOpticalRangeDataToSend = false;
            }
            // Remembered for the sync-change test on the next report.
            previousBITOpticalRangeSyncId = bitOpticalRangeSyncId;
            return true;
        }

        /// <summary>
        /// Handles the cycle the same way as the optical-range parser, with the same header
        /// offsets, and always returns true. Each LED here carries one payload byte. Blocks
        /// announced in the chunk mask are marked through DataExpected instead of a preset value.
        /// </summary>
        protected virtual Boolean ParseBITLEDScoreReport(DataBufferReader reader)
        {
            bitLEDScoreSyncId = reader.GetUInt16(62, false);
            var knobValue = reader.GetByte(59);
            var expectedLEDScoreReports = reader.GetByte(60);
            var chunks = reader.GetByte(61);
            bitLEDScoreReportStartLED = (knobValue - 1) * bitLEDScoreDataPerReport;
            if (previousBITLEDScoreSyncId == -1)
            {
                previousBITLEDScoreSyncId = bitLEDScoreSyncId;
            }
            // As in the optical-range parser, a sync change while data is unpublished publishes
            // the incomplete snapshot and forces a new one.
            if (bitLEDScoreSyncId != previousBITLEDScoreSyncId && bitLEDScoreToSend)
            {
                bitLEDScoreDataObservable.OnNext(bitLEDScoreData);
                LogBITLEDScoreData();
                bitLEDScoreWaitForNewData = true;
            }
            else
            {
                bitLEDScoreToSend = true;
            }
            if (bitLEDScoreWaitForNewData)
            {
                // The chunk-mask bits mark which LEDs should get a score in this cycle.
                // DataReceived, set as bytes arrive, can then be compared with DataExpected to
                // find entries whose report never came.
                bitLEDScoreData = new BITLEDScoreData(numLEDs);
                int maxChunks = numLEDs % bitLEDScoreDataPerReport > 0 ? (numLEDs / bitLEDScoreDataPerReport) + 1 : numLEDs / bitLEDScoreDataPerReport;
                for (int c = 0; c < maxChunks; c++)
                {
                    if (((chunks >> c) & 0x01) == 0x01)
                    {
                        for (int l = c * bitLEDScoreDataPerReport; l < Math.Min((c + 1) * bitLEDScoreDataPerReport, numLEDs); l++)
                        {
                            bitLEDScoreData.LEDScoreList[l].DataExpected = true;
                        }
                    }
                }
                bitLEDScoreReportsRemaining = expectedLEDScoreReports;
                bitLEDScoreData.SyncId = bitLEDScoreSyncId;
                bitLEDScoreData.Tick = Stopwatch.GetTimestamp();
                bitLEDScoreWaitForNewData = false;
            }

            // The low 7 bits are the score and bit 7 is the dead flag; RawLEDScore keeps the whole
            // byte. For example, 0x85 gives score 5 with IsLEDDead true, while 0x05 gives score 5
            // with it false. The length check stops the final partial block at the last LED.
            for (var x = 0; x < bitLEDScoreDataPerReport; x++)
            {
                if (bitLEDScoreReportStartLED + x >= bitLEDScoreData.LEDScoreList.Count)
                {
                    break;
                }
                byte detectLEDData = reader.ReadByte();
                bitLEDScoreData.LEDScoreList[(Int16)bitLEDScoreReportStartLED + x].RawLEDScore = (UInt16)detectLEDData;
                bitLEDScoreData.LEDScoreList[(Int16)bitLEDScoreReportStartLED + x].LEDScore = (UInt16)(detectLEDData & 127);
                bitLEDScoreData.LEDScoreList[(Int16)bitLEDScoreReportStartLED + x].IsLEDDead = ((detectLEDData & 128) == 128) ? true: false;
                bitLEDScoreData.LEDScoreList[(Int16)bitLEDScoreReportStartLED + x].DataReceived = true;
            }
            // Counting down, publishing at zero and clearing the pending flag work as in the
            // optical-range parser.
            bitLEDScoreReportsRemaining--;
            if (bitLEDScoreReportsRemaining < 1)
            {
                bitLEDScoreDataObservable.OnNext(bitLEDScoreData);
                LogBITLEDScoreData();
                bitLEDScoreWaitForNewData = true;
                bitLEDScoreToSend = false;
            }
            previousBITLEDScoreSyncId = bitLEDScoreSyncId;
            return true;
        }

        /// <summary>
        /// Single-report result, built new on each call. The sync id is the UInt16 at offset 13,
        /// then one UInt16 per sensor is read in sequence and widened to Int32. The object is
        /// published and logged at once.
        /// </summary>
        protected virtual Boolean ParseBITSensorScoreReport(DataBufferReader reader)
        {
            bitSensorScoreData = new BITSensorScoreData(numSensors);
            bitSensorScoreData.Tick = Stopwatch.GetTimestamp();
            bitSensorScoreData.SyncId = reader.GetUInt16(13, false);
            for (int i = 0; i < bitSensorScoreData.SensorScoreList.Count; i++)
            {
                bitSensorScoreData.SensorScoreList[i] = (Int32)reader.ReadUInt16(false);
            }
            bitSensorScoreDataObservable.OnNext(bitSensorScoreData);
            LogBITSensorScoreData();
            return true;
        }

        /// <summary>
        /// Single-report result like the sensor score, with the sync id at offset 7 and one Boolean
        /// per sensor read in sequence.
        /// </summary>
        protected virtual Boolean ParseBITSensorLinearityReport(DataBufferReader reader)
        {
            bitSensorLinearityData = new BITSensorLinearityData(numSensors);
            bitSensorLinearityData.Tick = Stopwatch.GetTimestamp();
            bitSensorLinearityData.SyncId = reader.GetUInt16(7, false);
            for (int i = 0; i < bitSensorLinearityData.SensorLinearityList.Count; i++)
            {
                bitSensorLinearityData.SensorLinearityList[i] = reader.ReadBoolean();
            }
            bitSensorLinearityDataObservable.OnNext(bitSensorLinearityData);
            LogBITSensorLinearityData();
            return true;
        }

        /// <summary>
        /// Single-report result. Offset 13 holds the total and offset 15 the sync id, followed by
        /// one UInt16 reading per sensor read in sequence. The list is sized by numSensors.
        /// </summary>
        protected virtual Boolean ParseBITLEDStuckOnReport(DataBufferReader reader)
        {
            bitLEDStuckOnData = new BITLEDStuckOnData(numSensors);
            bitLEDStuckOnData.Tick = Stopwatch.GetTimestamp();
            bitLEDStuckOnData.SensorLEDStuckOnTotal = reader.GetUInt16(13, false);
            bitLEDStuckOnData.SyncId = reader.GetUInt16(15, false);
            for (int i = 0; i < bitLEDStuckOnData.SensorLEDStuckOnReadingsList.Count; i++)
            {
                bitLEDStuckOnData.SensorLEDStuckOnReadingsList[i] = (Int32)reader.ReadUInt16(false);
            }
            bitLEDStuckOnDataObservable.OnNext(bitLEDStuckOnData);
            LogBITLEDStuckOnData();
            return true;
        }

        /// <summary>
        /// Collects noise values for one sensor and one LED group per report into a snapshot
        /// covering every sensor and LED. Unlike the other two multi-report parsers, byte 60 is the
        /// LED-group bitmask and byte 61 is the report count.
        /// </summary>
        protected virtual Boolean ParseBITSensorNoiseReport(DataBufferReader reader)
        {
            bitSensorNoiseSyncId = reader.GetUInt16(62, false);
            // Byte 59 packs the sensor index in its high nibble and a 1-based LED group in its low
            // nibble. For example, 0x23 selects sensor 2 and group index 3 - 1 = 2.
            var sensorId = reader.GetByte(59);
            bitSensorId = (byte)(sensorId >> 4);
            bitSensorNoiseCurrentGroupIndex = ((sensorId & 0x0F) - 1);

            // Kept in a field; bit c says whether LED group c is expected for the selected sensor.
            bitExpectedSensorNoiseData = reader.GetByte(60);
            var expectedSensorNoiseReports = reader.GetByte(61);

            // Uses the same first-report sentinel and sync-change publishing as the optical-range
            // parser.
            if (previousBITSensorNoiseSyncId == -1)
            {
                previousBITSensorNoiseSyncId = bitSensorNoiseSyncId;
            }

            if (bitSensorNoiseSyncId != previousBITSensorNoiseSyncId && bitSensorNoiseDataToSend)
            {
                bitSensorNoiseDataObservable.OnNext(bitSensorNoiseData);
                LogBITSensorNoiseData();
                bitSensorNoiseWaitForNewData = true;
            }
            else
            {
                bitSensorNoiseDataToSend = true;
            }

            // Unlike the other multi-report parsers, nothing is preset when the snapshot is
            // created. Expectation flags are written for each report in the loop below.
            if (bitSensorNoiseWaitForNewData)
            {
                bitSensorNoiseData = new BITSensorNoiseData(numSensors, numLEDs);
                bitSensorNoiseReportsRemaining = expectedSensorNoiseReports;
                bitSensorNoiseData.SyncId = bitSensorNoiseSyncId;
                bitSensorNoiseData.Tick = Stopwatch.GetTimestamp();
                bitSensorNoiseWaitForNewData = false;
            }

            {
                // Walks every LED group; for example, 20 LEDs at 8 per report gives groups 0 to 2
                // starting at LEDs 0, 8 and 16. Only the group named in byte 59 reads payload, one
                // UInt16 per LED, so the reader advances for that group alone. On every report,
                // each group of the selected sensor has DataExpected rewritten from its mask bit.
                int maxChunks = numLEDs % bitSensorNoiseDataPerReport == 0 ? (numLEDs / bitSensorNoiseDataPerReport) : (numLEDs / bitSensorNoiseDataPerReport) + 1;
                for (int c = 0; c < maxChunks; c++)
                {
                    Int32 bitSensorNoiseReportStartLED = c*bitSensorNoiseDataPerReport;
                    for (int l = 0; l < bitSensorNoiseDataPerReport; l++)
                    {
                        if (c == bitSensorNoiseCurrentGroupIndex)
                        {
                            if (bitSensorNoiseReportStartLED + l >= bitSensorNoiseData.SensorNoiseList[bitSensorId].Count)
                            {
                                break;
                            }
                            // The low 15 bits are the noise value and bit 15 is the absolute flag.
                            // For example, 0x8010 gives NoiseValue 16 with AbsoluteNoiseValueFlag
                            // true, while RawNoiseValue keeps 0x8010.
                            UInt16 sensorNoiseData = reader.ReadUInt16(false);
                            bitSensorNoiseData.SensorNoiseList[bitSensorId][ bitSensorNoiseReportStartLED + l].RawNoiseValue = sensorNoiseData;
                            bitSensorNoiseData.SensorNoiseList[bitSensorId][ bitSensorNoiseReportStartLED + l].NoiseValue = (UInt16)(sensorNoiseData & 0x7FFF);
                            bitSensorNoiseData.SensorNoiseList[bitSensorId][ bitSensorNoiseReportStartLED + l].AbsoluteNoiseValueFlag = ((sensorNoiseData & 0x8000) == 0x8000) ? true : false;
                            bitSensorNoiseData.SensorNoiseList[bitSensorId][ bitSensorNoiseReportStartLED + l].GotData = true;
                        }
                        // Ends the group at the last LED, so a partial final group sets no flags
                        // past the end of the list.
                        if (bitSensorNoiseReportStartLED + l >= bitSensorNoiseData.SensorNoiseList[bitSensorId].Count)
                        {
                            break;
                        }
                        if (((bitExpectedSensorNoiseData >> c) & 0x01) == 0x01)
                        {
                            bitSensorNoiseData.SensorNoiseList[bitSensorId][ bitSensorNoiseReportStartLED + l].DataExpected = true;
                        }
                        else
                        {
                            bitSensorNoiseData.SensorNoiseList[bitSensorId][ bitSensorNoiseReportStartLED + l].DataExpected = false;
                        }
                    }
                }
            }
            // Each report counts down once, however many LEDs it filled. At zero the snapshot is
            // published and the pending flag cleared, as in the optical-range parser.
            bitSensorNoiseReportsRemaining--;
            if (bitSensorNoiseReportsRemaining < 1)
            {
                bitSensorNoiseDataObservable.OnNext(bitSensorNoiseData);
                LogBITSensorNoiseData();
                bitSensorNoiseWaitForNewData = true;
                bitSensorNoiseDataToSend = false;
            }
            previousBITSensorNoiseSyncId = bitSensorNoiseSyncId;
            return true;
        }

        /// <summary>
        /// Reads a 16-bit exception mask, turns it into the list of BITExceptionTypes members it
        /// contains, then publishes and logs the result. Always returns true.
        /// </summary>
        protected virtual Boolean ParseBITExceptionReport(DataBufferReader reader)
        {
            bitExceptionData = new BITExceptionData();
            bitExceptionData.Tick = Stopwatch.GetTimestamp();
            UInt16 exceptionData = reader.ReadUInt16(false);
            bitExceptionData.ExceptionList = new List<BITExceptionTypes>();
            // A member is added only if every bit of its value is set in the mask, so a member
            // with value 0x0005 needs both bit 0 and bit 2. Members are added in the order
            // Enum.GetValues returns them, which is sorted by underlying value.
            foreach (BITExceptionTypes et in Enum.GetValues(typeof(BITExceptionTypes)).Cast<BITExceptionTypes>().ToList())
            {
                if ((exceptionData & (UInt16)et) == (UInt16)et)
                {
                    bitExceptionData.ExceptionList.Add(et);
                }
            }
            bitExceptionDataObservable.OnNext(bitExceptionData);
            LogBITExceptionData();
            return true;
        }

        /// <summary>
        /// Reads the stored CRC and the computed CRC as two consecutive UInt32 values. No
        /// comparison is made here; both are published as read.
        /// </summary>
        protected virtual Boolean ParseBITCRCReport(DataBufferReader reader)
        {
            bitCRCData = new BITCRCData();
            bitCRCData.Tick = Stopwatch.GetTimestamp();
            bitCRCData.CRCSaved = reader.ReadUInt32(false);
            bitCRCData.CRCCalculated = reader.ReadUInt32(false);
            bitCRCDataObservable.OnNext(bitCRCData);
            LogBITCRCData();
            return true;
        }

        /// <summary>
        /// The layout is an indicator byte followed by the out-of-range, LED stuck-on and sensor
        /// noise words. These three words pass true to ReadUInt32, where the payload parsers above
        /// pass false; what that flag does is defined by DataBufferReader.
        /// </summary>
        protected virtual Boolean ParseCBITSummary(DataBufferReader reader)
        {
            bitCBITSummary = new CBITSummaryReport();
            bitCBITSummary.Tick = Stopwatch.GetTimestamp();
            bitCBITSummary.BitIndicators.Indicators = reader.ReadByte();
            bitCBITSummary.OutOfRangeData.Data = reader.ReadUInt32(true);
            bitCBITSummary.LEDStuckOnData.Data = reader.ReadUInt32(true);
            bitCBITSummary.SensorNoiseData.Data = reader.ReadUInt32(true);
            cBitSummaryObservable.OnNext(bitCBITSummary);
            LogBITSummary(bitCBITSummary, (InputReport)InputReportId.CBITSummaryReportId);
            return true;
        }

        /// <summary>
        /// Same layout as the CBIT summary, with a linearity byte after the indicators and an
        /// exception byte at the end.
        /// </summary>
        protected virtual Boolean ParsePBITSummary(DataBufferReader reader)
        {
            bitPBITSummary = new PBITSummaryReport();
            bitPBITSummary.Tick = Stopwatch.GetTimestamp();
            bitPBITSummary.BitIndicators.Indicators = reader.ReadByte();
            bitPBITSummary.SensorLinearityData.Data = reader.ReadByte();
            bitPBITSummary.OutOfRangeData.Data = reader.ReadUInt32(true);
            bitPBITSummary.LEDStuckOnData.Data = reader.ReadUInt32(true);
            bitPBITSummary.SensorNoiseData.Data = reader.ReadUInt32(true);
            // Exceptions come from a single byte here, so a member can match only if all its set
            // bits lie in the low 8 bits. When the byte is 0, BitExceptionsList stays as the
            // constructor left it.
            UInt32 exceptionData = reader.ReadByte();
            if (exceptionData != 0)
            {
                bitPBITSummary.BitExceptionsList = new List<BITExceptionTypes>();
                foreach (BITExceptionTypes et in Enum.GetValues(typeof(BITExceptionTypes)))
                {
                    if ((exceptionData & (UInt16)et) == (UInt16)et)
                    {
                        bitPBITSummary.BitExceptionsList.Add(et);
                    }
                }
            }
            pBitSummaryObservable.OnNext(bitPBITSummary);
            LogBITSummary(bitPBITSummary, (InputReport)InputReportId.PBITSummaryReportId);
            return true;
        }

        /// <summary>
        /// Same layout as the PBIT summary, without the trailing exception byte.
        /// </summary>
        protected virtual Boolean ParseIBITSummary(DataBufferReader reader)
        {
            bitIBITSummary = new IBITSummaryReport();
            bitIBITSummary.Tick = Stopwatch.GetTimestamp();
            bitIBITSummary.BitIndicators.Indicators = reader.ReadByte();
            bitIBITSummary.SensorLinearityData.Data = reader.ReadByte();
            bitIBITSummary.OutOfRangeData.Data = reader.ReadUInt32(true);
            bitIBITSummary.LEDStuckOnData.Data = reader.ReadUInt32(true);
            bitIBITSummary.SensorNoiseData.Data = reader.ReadUInt32(true);
            iBitSummaryObservable.OnNext(bitIBITSummary);
            LogBITSummary(bitIBITSummary, (InputReport)InputReportId.IBITSummaryReportId);
            return true;
        }

        /// <summary>
        /// Writes the current optical-range snapshot as one CSV row. When LogOn is off, it closes
        /// an open log and returns false without writing; a later call with logging back on reopens
        /// the log.
        /// </summary>
        protected virtual Boolean LogBITOpticalRangeData()
        {
            if (!LogOn)
            {
                if (bitOpticalRangeLog != null && bitOpticalRangeLog.IsOpen)
                {
                    bitOpticalRangeLog.Close();
                }
                return false;
            }

            // stringBuilder is a field shared by every Log method, so it is cleared before the
            // header and again before the data row.
            stringBuilder.Clear();
            // The log object and its header row are created once, on the first logged snapshot.
            // The header's sensor and LED columns therefore follow that snapshot's dimensions.
            if (bitOpticalRangeLog == null)
            {
                bitOpticalRangeLog = new SelbeVioBITOpticalRangeDataLog(applicationPath);
                // Tick values come from Stopwatch.GetTimestamp, whose units depend on whether a
                // high-resolution counter exists, so the first column's name records which timer
                // produced them.
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("SyncId, ");
                for (int i = 0; i < bitOpticalRangeData.BITOpticalRangeList.Count; i++)
                {
                    for (int j = 0; j < bitOpticalRangeData.BITOpticalRangeList[i].Count; j++)
                    {
                        stringBuilder.Append(String.Format("Sensor {0} LED {1}", i, j));
                        // A separator follows every column except the last; it is skipped only
                        // when both i and j are at their final index. With 6 sensors of 20 LEDs,
                        // that gives 120 columns and 119 separators after "SyncId, ".
                        if (i < bitOpticalRangeData.BITOpticalRangeList.Count - 1 || j < bitOpticalRangeData.BITOpticalRangeList[i].Count - 1)
                        {
                            stringBuilder.Append(", ");
                        }
                    }
                }
                bitOpticalRangeLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitOpticalRangeLog.IsOpen)
            {
                bitOpticalRangeLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitOpticalRangeData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitOpticalRangeData.SyncId);
            stringBuilder.Append(", ");
            // Values follow the header's order, sensor first and then LED. Each enum value is
            // appended through ToString, so it shows as a name, or as a number when the value has
            // no defined member.
            for (int i = 0; i < bitOpticalRangeData.BITOpticalRangeList.Count; i++)
            {
                for (int j = 0; j < bitOpticalRangeData.BITOpticalRangeList[i].Count; j++)
                {
                    stringBuilder.Append(bitOpticalRangeData.BITOpticalRangeList[i][j]);
                    if (i < bitOpticalRangeData.BITOpticalRangeList.Count - 1 || j < bitOpticalRangeData.BITOpticalRangeList[i].Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }
            }
            bitOpticalRangeLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// Same close, create and reopen pattern for LED scores, with three columns per LED: raw
        /// byte, expected flag and received flag. Score and dead flag appear only through the raw
        /// byte.
        /// </summary>
        protected virtual Boolean LogBITLEDScoreData()
        {
            if (!LogOn)
            {
                if (bitLEDScoreLog != null && bitLEDScoreLog.IsOpen)
                {
                    bitLEDScoreLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitLEDScoreLog == null)
            {
                bitLEDScoreLog = new SelbeVioBITLEDScoreDataLog(applicationPath);
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("SyncId, ");
                // The three header names per LED must stay in step with the three values appended
                // per LED in the data row below.
                for (int i = 0; i < bitLEDScoreData.LEDScoreList.Count; i++)
                {
                    stringBuilder.Append(String.Format("LED {0} Raw Score", i));
                    stringBuilder.Append(", ");
                    stringBuilder.Append(String.Format("LED {0} Data Expected", i));
                    stringBuilder.Append(", ");
                    stringBuilder.Append(String.Format("LED {0} Data Receieved", i));
                    if (i < bitLEDScoreData.LEDScoreList.Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }
                bitLEDScoreLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitLEDScoreLog.IsOpen)
            {
                bitLEDScoreLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitLEDScoreData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitLEDScoreData.SyncId);
            stringBuilder.Append(", ");
            for (int i = 0; i < bitLEDScoreData.LEDScoreList.Count; i++)
            {
                stringBuilder.Append(bitLEDScoreData.LEDScoreList[i].RawLEDScore);
                stringBuilder.Append(", ");
                stringBuilder.Append(bitLEDScoreData.LEDScoreList[i].DataExpected);
                stringBuilder.Append(", ");
                stringBuilder.Append(bitLEDScoreData.LEDScoreList[i].DataReceived);
                if (i < bitLEDScoreData.LEDScoreList.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
            bitLEDScoreLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// Same close, create and reopen pattern for per-sensor scores, with one column per sensor
        /// after Tick and SyncId.
        /// </summary>
        protected virtual Boolean LogBITSensorScoreData()
        {
            if (!LogOn)
            {
                if (bitSensorScoreLog != null && bitSensorScoreLog.IsOpen)
                {
                    bitSensorScoreLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitSensorScoreLog == null)
            {
                bitSensorScoreLog = new SelbeVioBITSensorScoreDataLog(applicationPath);
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("SyncId, ");
                for (int i = 0; i < bitSensorScoreData.SensorScoreList.Count; i++)
                {
                    stringBuilder.Append(String.Format("Sensor {0}", i));
                    if (i < bitSensorScoreData.SensorScoreList.Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }
                bitSensorScoreLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitSensorScoreLog.IsOpen)
            {
                bitSensorScoreLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitSensorScoreData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitSensorScoreData.SyncId);
            stringBuilder.Append(", ");
            for (int i = 0; i < bitSensorScoreData.SensorScoreList.Count; i++)
            {
                stringBuilder.Append(bitSensorScoreData.SensorScoreList[i]);
                if (i < bitSensorScoreData.SensorScoreList.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
            bitSensorScoreLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// Same pattern for linearity results, each written through Boolean ToString, one column
        /// per sensor.
        /// </summary>
        protected virtual Boolean LogBITSensorLinearityData()
        {
            if (!LogOn)
            {
                if (bitSensorLinearityLog != null && bitSensorLinearityLog.IsOpen)
                {
                    bitSensorLinearityLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitSensorLinearityLog == null)
            {
                bitSensorLinearityLog = new SelbeVioBITSensorLinearityDataLog(applicationPath);
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("SyncId, ");
                for (int i = 0; i < bitSensorLinearityData.SensorLinearityList.Count; i++)
                {
                    stringBuilder.Append(String.Format("Sensor {0} Linearity Passed", i));
                    if (i < bitSensorLinearityData.SensorLinearityList.Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }
                bitSensorLinearityLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitSensorLinearityLog.IsOpen)
            {
                bitSensorLinearityLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitSensorLinearityData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitSensorLinearityData.SyncId);
            stringBuilder.Append(", ");
            for (int i = 0; i < bitSensorLinearityData.SensorLinearityList.Count; i++)
            {
                stringBuilder.Append(bitSensorLinearityData.SensorLinearityList[i]);
                if (i < bitSensorLinearityData.SensorLinearityList.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
            bitSensorLinearityLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// Same pattern for stuck-on readings. Every sensor reading is followed by a separator
        /// because the total is appended as the final column.
        /// </summary>
        protected virtual Boolean LogBITLEDStuckOnData()
        {
            if (!LogOn)
            {
                if (bitLEDStuckOnLog != null && bitLEDStuckOnLog.IsOpen)
                {
                    bitLEDStuckOnLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitLEDStuckOnLog == null)
            {
                bitLEDStuckOnLog = new SelbeVioBITLEDStuckOnDataLog(applicationPath);
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("SyncId, ");
                for (int i = 0; i < bitLEDStuckOnData.SensorLEDStuckOnReadingsList.Count; i++)
                {
                    stringBuilder.Append(String.Format("Sensor {0} Reading, ", i));
                }
                stringBuilder.Append("Reading Total");
                bitLEDStuckOnLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitLEDStuckOnLog.IsOpen)
            {
                bitLEDStuckOnLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitLEDStuckOnData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitLEDStuckOnData.SyncId);
            stringBuilder.Append(", ");
            for (int i = 0; i < bitLEDStuckOnData.SensorLEDStuckOnReadingsList.Count; i++)
            {
                stringBuilder.Append(bitLEDStuckOnData.SensorLEDStuckOnReadingsList[i]);
                stringBuilder.Append(", ");
            }
            stringBuilder.Append(bitLEDStuckOnData.SensorLEDStuckOnTotal);
            bitLEDStuckOnLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// Same pattern for noise, with three columns per sensor and LED (raw 16-bit word, expected
        /// flag, got-data flag), sensor first. With 6 sensors and 20 LEDs, a row holds 2 + 360
        /// columns.
        /// </summary>
        protected virtual Boolean LogBITSensorNoiseData()
        {
            if (!LogOn)
            {
                if (bitSensorNoiseLog != null && bitSensorNoiseLog.IsOpen)
                {
                    bitSensorNoiseLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitSensorNoiseLog == null)
            {
                bitSensorNoiseLog = new SelbeVioBITSensorNoiseDataLog(applicationPath);
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("SyncId, ");
                for (int i = 0; i < bitSensorNoiseData.SensorNoiseList.Count; i++)
                {
                    for (int j = 0; j < bitSensorNoiseData.SensorNoiseList[i].Count; j++)
                    {
                        stringBuilder.Append(String.Format("Sensor {0} LED {1} Raw Noise, ", i, j));
                        stringBuilder.Append(String.Format("Sensor {0} LED {1} Data Expected, ", i, j));
                        stringBuilder.Append(String.Format("Sensor {0} LED {1} Got Data", i, j));
                        if (i < bitSensorNoiseData.SensorNoiseList.Count - 1 || j < bitSensorNoiseData.SensorNoiseList[i].Count - 1)
                        {
                            stringBuilder.Append(", ");
                        }
                    }
                }
                bitSensorNoiseLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitSensorNoiseLog.IsOpen)
            {
                bitSensorNoiseLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitSensorNoiseData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitSensorNoiseData.SyncId);
            stringBuilder.Append(", ");
            for (int i = 0; i < bitSensorNoiseData.SensorNoiseList.Count; i++)
            {
                for (int j = 0; j < bitSensorNoiseData.SensorNoiseList[i].Count; j++)
                {
                    stringBuilder.Append(bitSensorNoiseData.SensorNoiseList[i][j].RawNoiseValue);
                    stringBuilder.Append(", ");
                    stringBuilder.Append(bitSensorNoiseData.SensorNoiseList[i][j].DataExpected);
                    stringBuilder.Append(", ");
                    stringBuilder.Append(bitSensorNoiseData.SensorNoiseList[i][j].GotData);
                    if (i < bitSensorNoiseData.SensorNoiseList.Count - 1 || j < bitSensorNoiseData.SensorNoiseList[i].Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }
            }
            bitSensorNoiseLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// Same pattern for exceptions, with no SyncId column. Each row holds the tick and then a
        /// varying number of exception names, so rows differ in length. An empty list leaves the
        /// row ending in ", ".
        /// </summary>
        protected virtual Boolean LogBITExceptionData()
        {
            if (!LogOn)
            {
                if (bitExceptionLog != null && bitExceptionLog.IsOpen)
                {
                    bitExceptionLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitExceptionLog == null)
            {
                bitExceptionLog = new SelbeVioBITExceptionDataLog(applicationPath);
                if (System.Diagnostics.Stopwatch.IsHighResolution)
                {
                    stringBuilder.Append("High Resolution Tick, ");
                }
                else
                {
                    stringBuilder.Append("System Timer Tick, ");
                }
                stringBuilder.Append("Exceptions");
                bitExceptionLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitExceptionLog.IsOpen)
            {
                bitExceptionLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitExceptionData.Tick);
            stringBuilder.Append(", ");
            for (int i = 0; i < bitExceptionData.ExceptionList.Count; i++)
            {
                stringBuilder.Append(bitExceptionData.ExceptionList[i]);
                if (i < bitExceptionData.ExceptionList.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
            bitExceptionLog.WriteLine(stringBuilder.ToString());
            return true;
        }
    }
}
