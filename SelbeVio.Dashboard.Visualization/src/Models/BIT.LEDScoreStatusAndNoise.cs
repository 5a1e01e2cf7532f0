/*
 * Holds one LED's built-in-test result: a score, dead and data flags, per-sensor optical range
 * status and noise entries, and nullable noise min, max and average for the LED. The sizing
 * constructor fills both per-sensor lists with numSensors entries in their FAIL or zeroed state.
 * Reset returns an existing instance to that same state without reallocating the lists. Clone goes
 * through the copy constructor. Disposal follows the standard pattern, and the finalizer skips
 * managed cleanup.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class BITLEDScoreStatusAndNoise : IDisposable
    {
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

        public BITLEDScoreStatusAndNoise(int ledId, int numSensors)
        {
            LEDId = ledId;

            OpticalRangeStatus = new List<BITOpticalRangeType>();
            SensorNoise = new List<SensorNoiseType>();

            // Both lists get one entry per sensor index, so OpticalRangeStatus[i] and
            // SensorNoise[i] describe the same sensor; a numSensors of 0 or less leaves both lists
            // empty.
            for (int x = 0; x < numSensors; x++)
            {
                OpticalRangeStatus.Add(BITOpticalRangeType.FAIL);
                SensorNoise.Add(new SensorNoiseType()
                {
                    RawNoiseValue = 0,
                    NoiseValue = 0,
                    AbsoluteNoiseValueFlag = false,
                    DataExpected = false,
                    GotData = false
                });
            }
        }

        /// <summary>
        /// The lists are new instances, so adding or replacing entries in the copy leaves the
        /// source untouched. SensorNoiseType is a reference type, since Reset assigns its members
        /// through the list indexer, which the language allows only for classes. So both copies
        /// hold the same noise entry objects.
        /// </summary>
        public BITLEDScoreStatusAndNoise(BITLEDScoreStatusAndNoise bit)
        {
            LEDId = bit.LEDId;
            LedScore = bit.LedScore;
            IsLedDead = bit.IsLedDead;
            WasDataExpected = bit.WasDataExpected;
            WasDataReceived = bit.WasDataReceived;

            OpticalRangeStatus = new List<BITOpticalRangeType>(bit.OpticalRangeStatus);
            SensorNoise = new List<SensorNoiseType>(bit.SensorNoise);
            SensorNoiseLEDMin = bit.SensorNoiseLEDMin;
            SensorNoiseLEDMax = bit.SensorNoiseLEDMax;
            SensorNoiseLEDAverage = bit.SensorNoiseLEDAverage;
            SensorNoiseLEDCount = bit.SensorNoiseLEDCount;
        }

        public int LEDId { get; private set; }
        public int LedScore { get; set; } 
        public List<BITOpticalRangeType> OpticalRangeStatus { get; set; }
        public List<SensorNoiseType> SensorNoise { get; set; }
        /// <summary>
        /// Null means no noise statistic has been set since construction or the last Reset.
        /// </summary>
        public int? SensorNoiseLEDMin { get; set; }
        public int? SensorNoiseLEDMax { get; set; }
        public double? SensorNoiseLEDAverage { get; set; }
        public int SensorNoiseLEDCount { get; set; }
        public bool IsLedDead { get; set; }
        public bool WasDataExpected { get; set; }
        public bool WasDataReceived { get; set; }

        public BITLEDScoreStatusAndNoise Clone()
        {
            return new BITLEDScoreStatusAndNoise(this);
        }

        /// <summary>
        /// Works in place and keeps the list lengths; because noise entries are shared with any
        /// clone, zeroing them here also zeroes them in that clone.
        /// </summary>
        public void Reset()
        {
            LedScore = 0;
            IsLedDead = false;
            WasDataReceived = false;
            WasDataExpected = false;

            for (int x = 0; x < OpticalRangeStatus.Count; x++)
            {
                OpticalRangeStatus[x] = BITOpticalRangeType.FAIL;
            }

            for (int x = 0; x < SensorNoise.Count; x++)
            {
                SensorNoise[x].RawNoiseValue = 0;
                SensorNoise[x].NoiseValue = 0;
                SensorNoise[x].AbsoluteNoiseValueFlag = false;
                SensorNoise[x].DataExpected = false;
                SensorNoise[x].GotData = false;
            }

            SensorNoiseLEDMin = default(int?);
            SensorNoiseLEDMax = default(int?);
            SensorNoiseLEDAverage = default(double?);
            SensorNoiseLEDCount = 0;
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. Only a call with disposing true,
        /// which comes from Dispose, touches the owned disposables, because the finalizer must not
        /// use other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of owned disposables.
                    disposables.Dispose();
                }

                // Call last: Indicate that we're finished.
                disposed = true;
            }
        }

        ~BITLEDScoreStatusAndNoise()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
