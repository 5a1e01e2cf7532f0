/*
 * Observable value holder for one debug LED: an id set at construction and an integer value. Both
 * raise PropertyChanged only when they change, so repeated identical updates cause no view
 * refresh. Disposal follows the same pattern as the other models.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class DebugLedModel : ReactiveObject, IDisposable
    {
        public DebugLedModel(int ledId)
        {
            // Set through the field, so no change notification fires during construction.
            id = ledId;
        }

        int id;
        public int Id
        {
            get { return id; }
            set { this.RaiseAndSetIfChanged(ref id, value); }
        }

        int val;
        public int Value
        {
            get { return val; }
            set { this.RaiseAndSetIfChanged(ref val, value); }
        }

        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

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

        ~DebugLedModel()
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
