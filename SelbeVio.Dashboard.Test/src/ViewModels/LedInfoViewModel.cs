/*
 * Tracks the value view models recorded for one LED and keeps Good, Neutral and Bad counts in step
 * with them, plus a derived Failed flag. Adding or removing a value, or any value's StatusType
 * change, triggers a full recount via UpdateCounts. Good and Bad then recompute Failed, which is
 * delivered on the main-thread scheduler. Subscriptions share one composite disposable, released
 * on Dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class LedInfoViewModel : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public LedInfoViewModel(int ledId)
        {
            LedId = ledId;
            // ChangeTracking must be enabled for ItemChanged to report a StatusType change on a
            // value already in the list.
            Values = new ReactiveList<ValueInfoViewModel>() { ChangeTrackingEnabled = true };

            // Count changes and status edits both collapse to Unit, since the recount reads the
            // whole list regardless of which item changed.
            Values.CountChanged
                .Select(e => Unit.Default)
                .Merge(Values.ItemChanged.Where(x => x.PropertyName == nameof(ValueInfoViewModel.StatusType)).Select(e => Unit.Default))
                .Subscribe(_ => UpdateCounts())
                .DisposeWith(disposables);

            // Failed is true only when nothing is good and something is bad. Good=0 with Bad=1
            // gives true, and Good=2 with Bad=3 gives false. No values at all gives false.
            this.WhenAnyValue(x => x.Good, x => x.Bad, (g, b) => g == 0 && b > 0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Failed, out failed)
                .DisposeWith(disposables);
        }

        #region Presentation Properties

        public int LedId { get; }

        public ReactiveList<ValueInfoViewModel> Values { get; }

        private int good;
        public int Good
        {
            get { return good; }
            private set { this.RaiseAndSetIfChanged(ref good, value); }
        }

        private int neutral;
        public int Neutral
        {
            get { return neutral; }
            private set { this.RaiseAndSetIfChanged(ref neutral, value); }
        }

        private int bad;
        public int Bad
        {
            get { return bad; }
            private set { this.RaiseAndSetIfChanged(ref bad, value); }
        }

        private readonly ObservableAsPropertyHelper<bool> failed;
        public bool Failed => failed.Value;

        #endregion

        #region Presentation Methods

        public override string ToString()
        {
            return $"LedInfoViewModel {{ LedId={LedId}, Good={Good}, Neutral={Neutral}, Bad={Bad}, Failed={Failed} }}";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Counts are rebuilt from zero on each call, so they always reflect the current list.
        /// Values with any other status are left out of all three counts, and each setter only
        /// raises a notification when its count actually changes.
        /// </summary>
        private void UpdateCounts()
        {
            int good = 0, neutral = 0, bad = 0;
            foreach (var value in Values)
            {
                switch (value.StatusType)
                {
                    case StatusType.Good:
                        good++;
                        break;
                    case StatusType.Neutral:
                        neutral++;
                        break;
                    case StatusType.Bad:
                        bad++;
                        break;
                }
            }
            Good = good;
            Neutral = neutral;
            Bad = bad;
        }

        #endregion

        #region IDisposable

        private bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Tracking stops first, and the list is cleared while the count subscription
                    // is still live, so the counts drop to zero. Here the values are only removed
                    // from the list, not disposed, before the subscriptions are released.
                    Values.ChangeTrackingEnabled = false;
                    Values.Clear();
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        ~LedInfoViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
