using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeVio
{
    /// <summary>
    /// The two top bits of a summary data word (NoErrors, DataInvalid when the test could not
    /// judge its data, TestNotRun), or None while no summary has reported.
    /// </summary>
    public enum BITSummaryErrorBits
    {
        NoErrors = 0,
        DataInvalid = 1,
        TestNotRun = 2,
        None = 0x100,
    }
}

namespace SelbeVio.Models
{
    public enum BITSummaryFaultEnum
    {
        NoFault = 0,
        Fault = 1,
    }


    /// <summary>
    /// The indicator byte of a summary report, one fault bit per test.
    /// </summary>
    public class BITSummaryIndicators
    {
        public byte Indicators { get; set; }

        public BITSummaryFaultEnum OutOfRangeIndicator => Bit(0);
        public BITSummaryFaultEnum LEDStuckOnIndicator => Bit(1);
        public BITSummaryFaultEnum SensorNoiseIndicator => Bit(2);
        public BITSummaryFaultEnum ExceptionFaultIndicator => Bit(3);
        public BITSummaryFaultEnum LinearityTestIndicator => Bit(4);
        public BITSummaryFaultEnum CRCIndicator => Bit(5);

        private BITSummaryFaultEnum Bit(int bit)
        {
            return ((Indicators >> bit) & 1) == 1 ? BITSummaryFaultEnum.Fault : BITSummaryFaultEnum.NoFault;
        }
    }

    /// <summary>
    /// A 32-bit summary data word for six sensors: bits 0 to 5 are the per-sensor fault results,
    /// bits 6 to 29 a 4-bit value per sensor (sensor 0 lowest) and bits 30 and 31 the error bits.
    /// </summary>
    public class BITSummarySensorWord
    {
        public const int Sensors = 6;

        public UInt32 Data { get; set; }

        public BITSummaryErrorBits ErrorBits => (BITSummaryErrorBits)((Data >> 30) & 0x3);

        protected List<BITSummaryFaultEnum> Results()
        {
            return Enumerable.Range(0, Sensors).Select(i => ((Data >> i) & 1) == 1 ? BITSummaryFaultEnum.Fault : BITSummaryFaultEnum.NoFault).ToList();
        }

        protected List<uint> Values()
        {
            return Enumerable.Range(0, Sensors).Select(i => (Data >> (6 + 4 * i)) & 0xF).ToList();
        }
    }

    public class BITOutOfRangeSummary : BITSummarySensorWord
    {
        public List<BITSummaryFaultEnum> OutRangeResultList => Results();
        public List<uint> OutRangeScoreList => Values();
        public uint TotalLEDScore => (uint)OutRangeScoreList.Sum(s => s);
    }

    public class BITLEDStuckOnSummary : BITSummarySensorWord
    {
        public List<BITSummaryFaultEnum> LEDStuckOnResultList => Results();
        public List<uint> LEDStuckOnADCList => Values();
    }

    public class BITSensorNoiseSummary : BITSummarySensorWord
    {
        public List<BITSummaryFaultEnum> SensorNoiseResultList => Results();
        public List<uint> SensorNoiseValueList => Values();
    }

    /// <summary>
    /// The linearity byte: bits 0 to 5 the per-sensor results, bits 6 and 7 the error bits.
    /// </summary>
    public class BITLinearitySummary
    {
        public byte Data { get; set; }

        public BITSummaryErrorBits ErrorBits => (BITSummaryErrorBits)((Data >> 6) & 0x3);

        public List<BITSummaryFaultEnum> LinearityResultsList => Enumerable.Range(0, BITSummarySensorWord.Sensors).Select(i => ((Data >> i) & 1) == 1 ? BITSummaryFaultEnum.Fault : BITSummaryFaultEnum.NoFault).ToList();
    }

    /// <summary>
    /// Continuous BIT summary: the tests that run while the frame works (no linearity, no CRC).
    /// </summary>
    public class CBITSummaryReport
    {
        public long Tick { get; set; }
        public BITSummaryIndicators BitIndicators { get; set; } = new BITSummaryIndicators();
        public BITOutOfRangeSummary OutOfRangeData { get; set; } = new BITOutOfRangeSummary();
        public BITLEDStuckOnSummary LEDStuckOnData { get; set; } = new BITLEDStuckOnSummary();
        public BITSensorNoiseSummary SensorNoiseData { get; set; } = new BITSensorNoiseSummary();

        /// <summary>
        /// A copy with its own data words and lists.
        /// </summary>
        public CBITSummaryReport Clone()
        {
            return new CBITSummaryReport()
            {
                Tick = Tick,
                BitIndicators = new BITSummaryIndicators() { Indicators = BitIndicators.Indicators },
                OutOfRangeData = new BITOutOfRangeSummary() { Data = OutOfRangeData.Data },
                LEDStuckOnData = new BITLEDStuckOnSummary() { Data = LEDStuckOnData.Data },
                SensorNoiseData = new BITSensorNoiseSummary() { Data = SensorNoiseData.Data },
            };
        }
    }

    /// <summary>
    /// Power-on BIT summary, which also carries linearity and the exceptions seen.
    /// </summary>
    public class PBITSummaryReport
    {
        public long Tick { get; set; }
        public BITSummaryIndicators BitIndicators { get; set; } = new BITSummaryIndicators();
        public BITLinearitySummary SensorLinearityData { get; set; } = new BITLinearitySummary();
        public BITOutOfRangeSummary OutOfRangeData { get; set; } = new BITOutOfRangeSummary();
        public BITLEDStuckOnSummary LEDStuckOnData { get; set; } = new BITLEDStuckOnSummary();
        public BITSensorNoiseSummary SensorNoiseData { get; set; } = new BITSensorNoiseSummary();
        public List<BITExceptionTypes> BitExceptionsList { get; set; } = new List<BITExceptionTypes>();

        /// <summary>
        /// A copy with its own data words and lists.
        /// </summary>
        public PBITSummaryReport Clone()
        {
            return new PBITSummaryReport()
            {
                Tick = Tick,
                BitIndicators = new BITSummaryIndicators() { Indicators = BitIndicators.Indicators },
                SensorLinearityData = new BITLinearitySummary() { Data = SensorLinearityData.Data },
                OutOfRangeData = new BITOutOfRangeSummary() { Data = OutOfRangeData.Data },
                LEDStuckOnData = new BITLEDStuckOnSummary() { Data = LEDStuckOnData.Data },
                SensorNoiseData = new BITSensorNoiseSummary() { Data = SensorNoiseData.Data },
                BitExceptionsList = new List<BITExceptionTypes>(BitExceptionsList),
            };
        }
    }

    /// <summary>
    /// Initiated BIT summary, run on request.
    /// </summary>
    public class IBITSummaryReport
    {
        public long Tick { get; set; }
        public BITSummaryIndicators BitIndicators { get; set; } = new BITSummaryIndicators();
        public BITLinearitySummary SensorLinearityData { get; set; } = new BITLinearitySummary();
        public BITOutOfRangeSummary OutOfRangeData { get; set; } = new BITOutOfRangeSummary();
        public BITLEDStuckOnSummary LEDStuckOnData { get; set; } = new BITLEDStuckOnSummary();
        public BITSensorNoiseSummary SensorNoiseData { get; set; } = new BITSensorNoiseSummary();

        /// <summary>
        /// A copy with its own data words and lists.
        /// </summary>
        public IBITSummaryReport Clone()
        {
            return new IBITSummaryReport()
            {
                Tick = Tick,
                BitIndicators = new BITSummaryIndicators() { Indicators = BitIndicators.Indicators },
                SensorLinearityData = new BITLinearitySummary() { Data = SensorLinearityData.Data },
                OutOfRangeData = new BITOutOfRangeSummary() { Data = OutOfRangeData.Data },
                LEDStuckOnData = new BITLEDStuckOnSummary() { Data = LEDStuckOnData.Data },
                SensorNoiseData = new BITSensorNoiseSummary() { Data = SensorNoiseData.Data },
            };
        }
    }
}
