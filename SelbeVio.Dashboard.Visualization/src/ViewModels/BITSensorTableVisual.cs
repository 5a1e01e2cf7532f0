/*
 * Holds one sensor's row in a BIT sensor table: seven LiveWatchString cells for score, linearity,
 * LED stuck-on reading and noise statistics, and three flags marking which noise figures fail a
 * threshold. The cells start at "-" and all go into one CompositeDisposable, so a single Dispose
 * call stops their subscriptions and timers. The flags are plain notifying booleans that callers
 * set directly; they own nothing and need no cleanup.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class BITSensorTableVisual : ReactiveObject, IDisposable
    {
        private int sensorId;
        private bool sensorNoiseMinFailsThreshold = false;
        private bool sensorNoiseMaxFailsThreshold = false;
        private bool sensorNoiseAverageFailsThreshold = false;

        private bool disposed;
        /// <summary>
        /// Field initializers run before the constructor body, so this container already exists
        /// when the cells are added to it below.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        public BITSensorTableVisual(int sensorId)
        {
            // Written to the field rather than through SensorId, so no change notification is
            // raised while the object is still being built.
            this.sensorId = sensorId;
            this.SensorScoreString = new LiveWatchString("-").DisposeWith(disposables);
            this.SensorLinearityPassedString = new LiveWatchString("-").DisposeWith(disposables);
            this.LEDStuckOnReadingString = new LiveWatchString("-").DisposeWith(disposables);
            this.SensorNoiseMinString = new LiveWatchString("-").DisposeWith(disposables);
            this.SensorNoiseMaxString = new LiveWatchString("-").DisposeWith(disposables);
            this.SensorNoiseAverageString = new LiveWatchString("-").DisposeWith(disposables);
            this.SensorNoiseCountString = new LiveWatchString("-").DisposeWith(disposables);
        }

        public int SensorId
        {
            get { return sensorId; }
            private set { this.RaiseAndSetIfChanged(ref sensorId, value); }
        }

        public LiveWatchString SensorScoreString { get; set; }

        public LiveWatchString SensorLinearityPassedString { get; set; }

        public LiveWatchString LEDStuckOnReadingString { get; set; }

        public LiveWatchString SensorNoiseMinString { get; set; }

        public LiveWatchString SensorNoiseMaxString { get; set; }

        public LiveWatchString SensorNoiseAverageString { get; set; }

        /// <summary>
        /// RaiseAndSetIfChanged only notifies when the value actually differs, so setting true
        /// twice in a row raises a single PropertyChanged.
        /// </summary>
        public bool SensorNoiseMinFailsThreshold
        {
            get { return sensorNoiseMinFailsThreshold; }
            set { this.RaiseAndSetIfChanged(ref sensorNoiseMinFailsThreshold, value); }
        }

        public bool SensorNoiseMaxFailsThreshold
        {
            get { return sensorNoiseMaxFailsThreshold; }
            set { this.RaiseAndSetIfChanged(ref sensorNoiseMaxFailsThreshold, value); }
        }

        public bool SensorNoiseAverageFailsThreshold
        {
            get { return sensorNoiseAverageFailsThreshold; }
            set { this.RaiseAndSetIfChanged(ref sensorNoiseAverageFailsThreshold, value); }
        }

        public LiveWatchString SensorNoiseCountString { get; set; }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. The finalizer passes false, so on
        /// that path the managed cells are left alone and only the flag is set.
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

        ~BITSensorTableVisual()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
