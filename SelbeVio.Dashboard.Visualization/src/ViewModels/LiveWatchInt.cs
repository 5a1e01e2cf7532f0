/*
 * Wraps an integer for binding and raises a temporary WatchIntChanged flag whenever the value
 * changes, so a view can highlight it. A WhenAnyValue subscription compares each new value with
 * the last one seen. On a difference, it sets the flag and a countdown of 15. A 100 ms interval
 * timer decrements the countdown and clears the flag through UIThreadHelper when it reaches zero,
 * giving roughly 1.5 seconds of highlight.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Helpers;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class LiveWatchInt : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Starts at 0, so an initial value other than 0 counts as a change as soon as the
        /// constructor subscribes, because WhenAnyValue emits the current value straight away.
        /// </summary>
        private int previousInt = 0;

        private int watchInt;
        private bool watchIntChanged = false;

        private int RemainingTime = 0;

        private bool disposed;
        private System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        public LiveWatchInt(int initialInt = 0)
        {
            watchInt = initialInt;

            this.WhenAnyValue(x => x.WatchInt).Subscribe(x =>
            {
                if (previousInt != x)
                {
                    previousInt = x;
                    ForceWatchIntChanged();
                }
            }).DisposeWith(disposables);

            // Ticks are filtered out while the countdown is zero, so the timer does nothing
            // between changes.
            Observable.Interval(TimeSpan.FromMilliseconds(100)).Where(_ => this.RemainingTime > 0)
               .Subscribe(async _ =>
               {
                   RemainingTime--;
                   if (RemainingTime == 0)
                   {
                       await UIThreadHelper.RunAsync(() => { WatchIntChanged = false; });
                   }
               }).DisposeWith(disposables);
        }

        /// <summary>
        /// Also callable directly to highlight without a value change. Each call restarts the
        /// countdown at 15, so changes less than 1.5 seconds apart extend one continuous highlight.
        /// </summary>
        public void ForceWatchIntChanged()
        {
            WatchIntChanged = true;
            RemainingTime = 15;
        }

        public int WatchInt
        {
            get { return watchInt; }
            set { this.RaiseAndSetIfChanged(ref watchInt, value); }
        }

        public bool WatchIntChanged
        {
            get { return watchIntChanged; }
            set { this.RaiseAndSetIfChanged(ref watchIntChanged, value); }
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

        ~LiveWatchInt()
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
