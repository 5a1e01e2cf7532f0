/*
 * Wraps a string for binding with the same change highlight as LiveWatchInt. A WhenAnyValue
 * subscription detects a value different from the last one seen and raises WatchStringChanged with
 * a countdown of 15. A 100 ms interval timer counts it down and clears the flag through
 * UIThreadHelper at zero. Disposing stops both subscriptions, after which the flag stays as it
 * was.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Helpers;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class LiveWatchString : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Empty rather than the default "-", so constructing with "-" registers as a change at
        /// once and the new cell starts highlighted for about 1.5 seconds. Constructing with an
        /// empty string does not.
        /// </summary>
        private string previousString = String.Empty;

        private string watchString;
        private bool watchStringChanged = false;

        private int RemainingTime = 0;

        private bool disposed;
        private System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        public LiveWatchString(string initialString = "-")
        {
            this.watchString = initialString;

            this.WhenAnyValue(x => x.WatchString).Subscribe(x =>
            {
                // Compares by string value. Assigning an equal string does not reach this point at
                // all, since RaiseAndSetIfChanged only notifies on a difference.
                if (previousString != x)
                {
                    previousString = x;
                    ForceWatchStringChanged();
                }
            }).DisposeWith(disposables);

            Observable.Interval(TimeSpan.FromMilliseconds(100)).Where(_ => this.RemainingTime > 0)
               .Subscribe(async _ =>
               {
                   RemainingTime--;
                   if (RemainingTime == 0)
                   {
                       await UIThreadHelper.RunAsync(() => { WatchStringChanged = false; });
                   }
               }).DisposeWith(disposables);
        }

        public void ForceWatchStringChanged()
        {
            WatchStringChanged = true;
            RemainingTime = 15;
        }

        public string WatchString
        {
            get { return watchString; }
            set { this.RaiseAndSetIfChanged(ref watchString, value); }
        }

        public bool WatchStringChanged
        {
            get { return watchStringChanged; }
            set { this.RaiseAndSetIfChanged(ref watchStringChanged, value); }
        }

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

        ~LiveWatchString()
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
