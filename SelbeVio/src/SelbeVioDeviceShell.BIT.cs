using System;
using System.Collections.Generic;
using System.Linq;
using SelbeVio.Models;

namespace SelbeVio
{
    internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        /// <summary>
        /// The most blobs one sensor reports in a frame (two angle packets of five blobs).
        /// </summary>
        internal const int BLOBS_PER_SENSOR = 10;

        /// <summary>
        /// Writes one CSV row per CRC report, like the other BIT logs: the header once when the
        /// log is created, nothing while logging is off.
        /// </summary>
        protected virtual Boolean LogBITCRCData()
        {
            if (!LogOn)
            {
                if (bitCRCLog != null && bitCRCLog.IsOpen)
                {
                    bitCRCLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitCRCLog == null)
            {
                bitCRCLog = new SelbeVioBITCRCDataLog(applicationPath);
                stringBuilder.Append(System.Diagnostics.Stopwatch.IsHighResolution ? "High Resolution Tick, " : "System Timer Tick, ");
                stringBuilder.Append("CRC Saved, CRC Calculated");
                bitCRCLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitCRCLog.IsOpen)
            {
                bitCRCLog.Open();
            }
            stringBuilder.Clear();
            stringBuilder.Append(bitCRCData.Tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitCRCData.CRCSaved);
            stringBuilder.Append(", ");
            stringBuilder.Append(bitCRCData.CRCCalculated);
            bitCRCLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// The three summary kinds share one log; each row names its report, then the indicator
        /// byte and the raw data words in wire order.
        /// </summary>
        protected virtual Boolean LogBITSummary(object summary, InputReport report)
        {
            if (!LogOn)
            {
                if (bitSummaryLog != null && bitSummaryLog.IsOpen)
                {
                    bitSummaryLog.Close();
                }
                return false;
            }

            stringBuilder.Clear();
            if (bitSummaryLog == null)
            {
                bitSummaryLog = new SelbeVioBITSummaryLog(applicationPath);
                stringBuilder.Append(System.Diagnostics.Stopwatch.IsHighResolution ? "High Resolution Tick, " : "System Timer Tick, ");
                stringBuilder.Append("Report, Indicators, Linearity, Out Of Range, LED Stuck On, Sensor Noise, Exceptions");
                bitSummaryLog.WriteLine(stringBuilder.ToString());
            }
            else if (!bitSummaryLog.IsOpen)
            {
                bitSummaryLog.Open();
            }

            stringBuilder.Clear();
            switch (summary)
            {
                case CBITSummaryReport c:
                    AppendSummary(c.Tick, report, c.BitIndicators, null, c.OutOfRangeData, c.LEDStuckOnData, c.SensorNoiseData, null);
                    break;
                case PBITSummaryReport p:
                    AppendSummary(p.Tick, report, p.BitIndicators, p.SensorLinearityData, p.OutOfRangeData, p.LEDStuckOnData, p.SensorNoiseData, p.BitExceptionsList);
                    break;
                case IBITSummaryReport i:
                    AppendSummary(i.Tick, report, i.BitIndicators, i.SensorLinearityData, i.OutOfRangeData, i.LEDStuckOnData, i.SensorNoiseData, null);
                    break;
                default:
                    return false;
            }
            bitSummaryLog.WriteLine(stringBuilder.ToString());
            return true;
        }

        private void AppendSummary(long tick, InputReport report, BITSummaryIndicators indicators, BITLinearitySummary linearity, BITSummarySensorWord outOfRange, BITSummarySensorWord stuckOn, BITSummarySensorWord noise, List<BITExceptionTypes> exceptions)
        {
            stringBuilder.Append(tick);
            stringBuilder.Append(", ");
            stringBuilder.Append(report);
            stringBuilder.Append(", ");
            stringBuilder.Append($"0x{indicators.Indicators:X2}, ");
            stringBuilder.Append(linearity != null ? $"0x{linearity.Data:X2}" : string.Empty);
            stringBuilder.Append(", ");
            stringBuilder.Append($"0x{outOfRange.Data:X8}, 0x{stuckOn.Data:X8}, 0x{noise.Data:X8}, ");
            stringBuilder.Append(exceptions != null ? string.Join(" ", exceptions) : string.Empty);
        }

        /// <summary>
        /// Makes room in the rolling blob counters for every sensor up to sensorId, so the angle
        /// parsers can count blobs for any sensor that reports. Ids are kept contiguous from 0,
        /// which ResetRollingBlobCounter relies on.
        /// </summary>
        protected void EnsureSensorBlobCounts(int sensorId)
        {
            for (int id = 0; id <= sensorId; id++)
            {
                if (!sensorBlobCounts.ContainsKey(id))
                {
                    sensorBlobCounts.Add(id, Enumerable.Repeat(0UL, BLOBS_PER_SENSOR).ToList());
                }
            }
        }
    }
}
