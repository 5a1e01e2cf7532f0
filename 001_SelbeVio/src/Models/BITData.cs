using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeVio.Models
{
    /// <summary>
    /// The 2-bit optical range result of one LED as seen by one sensor. FAIL (0xFF) marks an LED
    /// the report set announced but never delivered.
    /// </summary>
    public enum BITOpticalRangeType : byte
    {
        LED_OK = 0,
        LED_OUT_OF_RANGE = 1,
        LED_OUT_OF_RANGE_UNDER = 2,
        LED_MISSING = 3,
        LED_SKIPPED = 4,
        FAIL = 0xFF,
    }

    /// <summary>
    /// The processor faults the exception report flags, one bit each.
    /// </summary>
    [Flags]
    public enum BITExceptionTypes : ushort
    {
        HardFault = 0x0001,
        MemManageFault = 0x0002,
        BusFault = 0x0004,
        UsageFault = 0x0008,
    }

    /// <summary>
    /// Ids of the summary input reports, the same values as InputReport's.
    /// </summary>
    public enum InputReportId : byte
    {
        CBITSummaryReportId = (byte)InputReport.CBITSummary,
        PBITSummaryReportId = (byte)InputReport.PBITSummary,
        IBITSummaryReportId = (byte)InputReport.IBITSummary,
    }

    public class BITOpticalRangeData
    {
        /// <summary>
        /// One list per sensor, each with one entry per LED, all LED_OK to start with.
        /// </summary>
        public BITOpticalRangeData(int numSensors, int numLEDs)
        {
            BITOpticalRangeList = Enumerable.Range(0, numSensors).Select(s => Enumerable.Repeat(BITOpticalRangeType.LED_OK, numLEDs).ToList()).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<List<BITOpticalRangeType>> BITOpticalRangeList { get; set; }
    }

    public class BITLEDScore
    {
        public UInt16 RawLEDScore { get; set; }
        public UInt16 LEDScore { get; set; }
        public bool IsLEDDead { get; set; }
        public bool DataExpected { get; set; }
        public bool DataReceived { get; set; }
    }

    public class BITLEDScoreData
    {
        public BITLEDScoreData(int numLEDs)
        {
            LEDScoreList = Enumerable.Range(0, numLEDs).Select(l => new BITLEDScore()).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<BITLEDScore> LEDScoreList { get; set; }
    }

    public class BITSensorScoreData
    {
        public BITSensorScoreData(int numSensors)
        {
            SensorScoreList = Enumerable.Repeat(0, numSensors).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<Int32> SensorScoreList { get; set; }
    }

    public class BITSensorLinearityData
    {
        public BITSensorLinearityData(int numSensors)
        {
            SensorLinearityList = Enumerable.Repeat(false, numSensors).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<bool> SensorLinearityList { get; set; }
    }

    public class BITLEDStuckOnData
    {
        public BITLEDStuckOnData(int numSensors)
        {
            SensorLEDStuckOnReadingsList = Enumerable.Repeat(0, numSensors).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public int SensorLEDStuckOnTotal { get; set; }
        public List<Int32> SensorLEDStuckOnReadingsList { get; set; }
    }

    public class BITSensorNoise
    {
        public UInt16 RawNoiseValue { get; set; }
        public UInt16 NoiseValue { get; set; }
        public bool AbsoluteNoiseValueFlag { get; set; }
        public bool DataExpected { get; set; }
        public bool GotData { get; set; }
    }

    public class BITSensorNoiseData
    {
        /// <summary>
        /// One list per sensor, each with one entry per LED.
        /// </summary>
        public BITSensorNoiseData(int numSensors, int numLEDs)
        {
            SensorNoiseList = Enumerable.Range(0, numSensors).Select(s => Enumerable.Range(0, numLEDs).Select(l => new BITSensorNoise()).ToList()).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<List<BITSensorNoise>> SensorNoiseList { get; set; }
    }

    public class BITExceptionData
    {
        public long Tick { get; set; }
        public List<BITExceptionTypes> ExceptionList { get; set; } = new List<BITExceptionTypes>();
    }

    public class BITCRCData
    {
        public long Tick { get; set; }
        public UInt32 CRCSaved { get; set; }
        public UInt32 CRCCalculated { get; set; }
    }
}
