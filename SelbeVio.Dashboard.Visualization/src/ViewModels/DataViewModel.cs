/*
 * Holds one sensor's display state: a sensor number fixed at construction, an enabled flag and an
 * integer LED value, each raising ReactiveUI change notifications so bound views refresh.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class DataViewModel : ReactiveObject, IDisposable
    {
        private CompositeDisposable disposables = new CompositeDisposable();

        public DataViewModel(int id)
        {
            // Writing the backing field directly sets the number without raising a change
            // notification, because the private setter is bypassed.
            sensorId = id;
        }

        private int sensorId;
        public int SensorId
        {
            get { return sensorId; }
            private set { this.RaiseAndSetIfChanged(ref sensorId, value); }
        }

        private bool sensorEnabled;
        public bool SensorEnabled
        {
            get { return sensorEnabled; }
            set { this.RaiseAndSetIfChanged(ref sensorEnabled, value); }
        }


        private int ledValue;
        public int LedValue
        {
            get { return ledValue; }
            set { this.RaiseAndSetIfChanged(ref ledValue, value); }
        }


        private bool disposed;
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls become no-ops once the flag is set.
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed objects here
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~DataViewModel()
        {
            // Passing false keeps the finalizer from touching managed objects that may already be
            // finalized.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
