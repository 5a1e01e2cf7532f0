/*
 * Tracks one camera's list of value view models and keeps Good, Neutral and Bad counts in step
 * with it, plus a derived Failed flag. Adding or removing an item, or any item's StatusType
 * change, triggers a full recount through UpdateCounts. The new Good and Bad values then recompute
 * Failed, which is delivered on the main-thread scheduler. The subscriptions live in one composite
 * disposable. Disposing also disposes every held value and clears the list.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class CameraInfoViewModel : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public CameraInfoViewModel(int cameraId)
        {
            CameraId = cameraId;
            // ChangeTracking must be on for ItemChanged to fire, so a status change on an item
            // already in the list still triggers a recount.
            Values = new ReactiveList<ValueInfoViewModel>() { ChangeTrackingEnabled = true };

            // CountChanged covers adds and removes, and the filtered ItemChanged covers status
            // edits. Both are reduced to Unit because UpdateCounts always recomputes from the
            // whole list.
            Values.CountChanged
                .Select(e => Unit.Default)
                .Merge(Values.ItemChanged.Where(x => x.PropertyName == nameof(ValueInfoViewModel.StatusType)).Select(e => Unit.Default))
                .Subscribe(_ => UpdateCounts())
                .DisposeWith(disposables);

            // Failed is true only when no value is good and at least one is bad. For example,
            // Good=0 and Bad=2 gives true, Good=1 and Bad=5 gives false, and an all-neutral or
            // empty list (0, 0) gives false.
            this.WhenAnyValue(x => x.Good, x => x.Bad, (g, b) => g == 0 && b > 0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Failed, out failed)
                .DisposeWith(disposables);
        }

        #region Presentation Properties

        public int CameraId { get; }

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
            return $"CameraInfoViewModel {{ CameraId={CameraId}, Good={Good}, Neutral={Neutral}, Bad={Bad}, Failed={Failed} }}";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Recounts from scratch rather than adjusting by the change, so the counts cannot drift. A
        /// status outside the three listed cases is not counted, and each setter raises a change
        /// only when its count differs.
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
                    // Tracking is turned off before the items are disposed. Clear still raises
                    // CountChanged while the subscription is live, so the counts fall to zero
                    // before the disposables are released.
                    Values.ChangeTrackingEnabled = false;
                    foreach (var value in Values)
                        value.Dispose();
                    Values.Clear();
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        ~CameraInfoViewModel()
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
