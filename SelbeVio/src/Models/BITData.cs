/*
 * Data holders for built-in test results: optical range and noise per sensor and LED, LED scores,
 * sensor scores and linearity, LED stuck-on readings, processor exceptions, and saved versus
 * calculated CRC. Each class has a parameterless constructor that leaves its lists empty and a
 * copy constructor that its Clone method calls. The copy constructors build new lists, and element
 * types with their own Clone are copied one by one, so editing a clone leaves the source
 * untouched. Most classes also take counts that pre-size their lists with default entries, and all
 * but the exception and CRC classes carry a SyncId alongside the Tick.
 */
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
        /// <summary>
        /// LED_OK is zero, the enum's default value, so an unset value of this type also reads as
        /// OK.
        /// </summary>
        LED_OK = 0,
        LED_OUT_OF_RANGE = 1,
        LED_OUT_OF_RANGE_UNDER = 2,
        LED_MISSING = 3,
        /// <summary>
        /// Only 0 to 3 fit in the 2-bit field; LED_SKIPPED (4) and FAIL (0xFF) lie outside it.
        /// </summary>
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
        /// <summary>
        /// Each lower-case name is an alias carrying the same bit as the name above it, so the two
        /// compare equal; bits combine, as in 0x0005 for HardFault and BusFault together.
        /// </summary>
        hardFault = HardFault,
        MemManageFault = 0x0002,
        memFault = MemManageFault,
        BusFault = 0x0004,
        busFault = BusFault,
        UsageFault = 0x0008,
        usageFault = UsageFault,
    }

    /// <summary>
    /// Ids of the summary input reports, the same values as InputReport's.
    /// </summary>
    public enum InputReportId : byte
    {
        /// <summary>
        /// Each value is cast from the matching InputReport member, so the two enums keep the same
        /// numbers.
        /// </summary>
        CBITSummaryReportId = (byte)InputReport.CBITSummary,
        PBITSummaryReportId = (byte)InputReport.PBITSummary,
        IBITSummaryReportId = (byte)InputReport.IBITSummary,
    }

    public class BITOpticalRangeData
    {
        public BITOpticalRangeData()
        {
            BITOpticalRangeList = new List<List<BITOpticalRangeType>>();
        }

        /// <summary>
        /// A deep copy: the lists are new, the values the same.
        /// </summary>
        public BITOpticalRangeData(BITOpticalRangeData src)
        {
            SyncId = src.SyncId;
            Tick = src.Tick;
            // Each inner list is rebuilt; the enum entries are values, so nothing is shared with
            // the source.
            BITOpticalRangeList = src.BITOpticalRangeList.Select(l => new List<BITOpticalRangeType>(l)).ToList();
        }

        public BITOpticalRangeData Clone()
        {
            return new BITOpticalRangeData(this);
        }

        /// <summary>
        /// One list per sensor, each with one entry per LED, all LED_OK to start with.
        /// </summary>
        public BITOpticalRangeData(int numSensors, int numLEDs)
        {
            // The outer index is the sensor and the inner index the LED: numSensors 2 and numLEDs
            // 3 give two separate lists of three LED_OK entries each.
            BITOpticalRangeList = Enumerable.Range(0, numSensors).Select(s => Enumerable.Repeat(BITOpticalRangeType.LED_OK, numLEDs).ToList()).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<List<BITOpticalRangeType>> BITOpticalRangeList { get; set; }
    }

    public class LEDScoreType
    {
        public int RawLEDScore { get; set; }
        public int LEDScore { get; set; }
        public bool IsLEDDead { get; set; }
        public bool DataExpected { get; set; }
        public bool DataReceived { get; set; }

        public LEDScoreType Clone()
        {
            // MemberwiseClone copies the fields one by one; all of them are ints and bools, so the
            // copy shares nothing with the original.
            return (LEDScoreType)MemberwiseClone();
        }
    }

    public class BITLEDScoreData
    {
        public BITLEDScoreData()
        {
            LEDScoreList = new List<LEDScoreType>();
        }

        public BITLEDScoreData(int numLEDs)
        {
            // Each LED gets its own new entry, with scores at 0 and every flag false.
            LEDScoreList = Enumerable.Range(0, numLEDs).Select(l => new LEDScoreType()).ToList();
        }

        public BITLEDScoreData(BITLEDScoreData src)
        {
            SyncId = src.SyncId;
            Tick = src.Tick;
            // Entries are cloned rather than reused, so changing a copy's score leaves the source
            // unchanged.
            LEDScoreList = src.LEDScoreList.Select(l => l.Clone()).ToList();
        }

        public BITLEDScoreData Clone()
        {
            return new BITLEDScoreData(this);
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<LEDScoreType> LEDScoreList { get; set; }
    }

    public class BITSensorScoreData
    {
        public BITSensorScoreData()
        {
            SensorScoreList = new List<Int32>();
        }

        public BITSensorScoreData(BITSensorScoreData src)
        {
            SyncId = src.SyncId;
            Tick = src.Tick;
            // A new list with the same ints, so adding or changing a score in the copy does not
            // reach the source.
            SensorScoreList = new List<Int32>(src.SensorScoreList);
        }

        public BITSensorScoreData Clone()
        {
            return new BITSensorScoreData(this);
        }

        public BITSensorScoreData(int numSensors)
        {
            // One zero score per sensor.
            SensorScoreList = Enumerable.Repeat(0, numSensors).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<Int32> SensorScoreList { get; set; }
    }

    public class BITSensorLinearityData
    {
        public BITSensorLinearityData()
        {
            SensorLinearityList = new List<bool>();
        }

        public BITSensorLinearityData(BITSensorLinearityData src)
        {
            SyncId = src.SyncId;
            Tick = src.Tick;
            SensorLinearityList = new List<bool>(src.SensorLinearityList);
        }

        public BITSensorLinearityData Clone()
        {
            return new BITSensorLinearityData(this);
        }

        public BITSensorLinearityData(int numSensors)
        {
            // Every sensor starts as false.
            SensorLinearityList = Enumerable.Repeat(false, numSensors).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<bool> SensorLinearityList { get; set; }
    }

    public class BITLEDStuckOnData
    {
        public BITLEDStuckOnData()
        {
            SensorLEDStuckOnReadingsList = new List<Int32>();
        }

        public BITLEDStuckOnData(BITLEDStuckOnData src)
        {
            SyncId = src.SyncId;
            Tick = src.Tick;
            SensorLEDStuckOnTotal = src.SensorLEDStuckOnTotal;
            // The total is copied as a separate value and is not worked out from the readings
            // list.
            SensorLEDStuckOnReadingsList = new List<Int32>(src.SensorLEDStuckOnReadingsList);
        }

        public BITLEDStuckOnData Clone()
        {
            return new BITLEDStuckOnData(this);
        }

        public BITLEDStuckOnData(int numSensors)
        {
            // SensorLEDStuckOnTotal is not set here and stays 0.
            SensorLEDStuckOnReadingsList = Enumerable.Repeat(0, numSensors).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public int SensorLEDStuckOnTotal { get; set; }
        public List<Int32> SensorLEDStuckOnReadingsList { get; set; }
    }

    public class SensorNoiseType
    {
        public int RawNoiseValue { get; set; }
        public int NoiseValue { get; set; }
        public bool AbsoluteNoiseValueFlag { get; set; }
        public bool DataExpected { get; set; }
        public bool GotData { get; set; }

        public SensorNoiseType Clone()
        {
            // All fields are ints and bools, so this shallow copy is a full one.
            return (SensorNoiseType)MemberwiseClone();
        }
    }

    public class BITSensorNoiseData
    {
        public BITSensorNoiseData()
        {
            SensorNoiseList = new List<List<SensorNoiseType>>();
        }

        public BITSensorNoiseData(BITSensorNoiseData src)
        {
            SyncId = src.SyncId;
            Tick = src.Tick;
            // Both list levels and every entry are rebuilt, giving a copy that shares no object
            // with the source.
            SensorNoiseList = src.SensorNoiseList.Select(l => l.Select(n => n.Clone()).ToList()).ToList();
        }

        public BITSensorNoiseData Clone()
        {
            return new BITSensorNoiseData(this);
        }

        /// <summary>
        /// One list per sensor, each with one entry per LED.
        /// </summary>
        public BITSensorNoiseData(int numSensors, int numLEDs)
        {
            // Select builds a new object for each slot; numSensors 2 and numLEDs 4 give eight
            // separate entries.
            SensorNoiseList = Enumerable.Range(0, numSensors).Select(s => Enumerable.Range(0, numLEDs).Select(l => new SensorNoiseType()).ToList()).ToList();
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public List<List<SensorNoiseType>> SensorNoiseList { get; set; }
    }

    public class BITExceptionData
    {
        public BITExceptionData()
        {
        }

        public BITExceptionData(BITExceptionData src)
        {
            // Only Tick and the list are copied; this class has no SyncId.
            Tick = src.Tick;
            ExceptionList = new List<BITExceptionTypes>(src.ExceptionList);
        }

        public BITExceptionData Clone()
        {
            return new BITExceptionData(this);
        }

        public long Tick { get; set; }
        /// <summary>
        /// The initializer gives the parameterless constructor an empty list; the copy constructor
        /// replaces it with a copy of the source's list.
        /// </summary>
        public List<BITExceptionTypes> ExceptionList { get; set; } = new List<BITExceptionTypes>();
    }

    public class BITCRCData
    {
        public BITCRCData()
        {
        }

        public BITCRCData(BITCRCData src)
        {
            // Both CRC values are copied as they stand; no comparison between them is made here.
            Tick = src.Tick;
            CRCSaved = src.CRCSaved;
            CRCCalculated = src.CRCCalculated;
        }

        public BITCRCData Clone()
        {
            return new BITCRCData(this);
        }

        public long Tick { get; set; }
        public UInt32 CRCSaved { get; set; }
        public UInt32 CRCCalculated { get; set; }
    }
}
