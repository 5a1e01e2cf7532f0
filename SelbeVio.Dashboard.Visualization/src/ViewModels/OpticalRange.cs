/*
 * Holds the display state of one sensor in an LED's list: its id, BIT status, noise text and
 * whether the noise fails the threshold. BITViewModel creates one per sensor and writes the
 * status, text and flag on each Update. Each instance owns its noise text through disposables.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class OpticalRange : ReactiveObject, IDisposable
    {
        private int sensorId;
        private BITOpticalRangeType sensorBitStatus;
        private bool sensorNoiseFailsThreshold;
        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        public OpticalRange(int sensorId)
        {
            this.sensorId = sensorId;
            // Starts as "-", which is also the text BITViewModel.Update shows when no noise data
            // was expected or received.
            SensorNoiseString = new LiveWatchString("-").DisposeWith(disposables);
        }

        public int SensorId
        {
            get => sensorId;
            private set => this.RaiseAndSetIfChanged(ref sensorId, value);
        }

        public BITOpticalRangeType SensorBitStatus
        {
            get => sensorBitStatus;
            set => this.RaiseAndSetIfChanged(ref sensorBitStatus, value);
        }

        public LiveWatchString SensorNoiseString { get; set; }

        public bool SensorNoiseFailsThreshold
        {
            get => sensorNoiseFailsThreshold;
            set => this.RaiseAndSetIfChanged(ref sensorNoiseFailsThreshold, value);
        }

        #region IDisposable Support

        /// <summary>
        /// Runs its body once; only an explicit Dispose releases the noise string, and the
        /// finalizer path just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~OpticalRange()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
