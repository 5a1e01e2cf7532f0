/*
 * Describes one LED bar, which covers the run of LED ids from Start up to Start + Count within a
 * zone; its orientation comes from an observable. That orientation stream feeds both the
 * Orientation property and an Alignment picked per zone. A derived collection filters the shared
 * LED list down to this bar's ids and sorts them in a direction that depends on zone and
 * orientation. All subscriptions sit in one CompositeDisposable.
 */
using ReactiveUI;
using SelbeVio.Models;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class LedBarViewModel : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public LedBarViewModel(int id, LedBarZone zone, int start, int count, ReactiveList<LedViewModel> ledList,
            IObservable<LedBarOrientation> orientationObservable)
        {
            Id = id;
            Zone = zone;
            Start = start;
            Count = count;

            // ToProperty subscribes at once; until the first orientation arrives, Orientation
            // holds the enum's default value.
            orientationObservable.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Orientation, out orientation)
                .DisposeWith(disposables);

            // Alignment is computed from the same source stream rather than from Orientation, so
            // both change on each emission.
            orientationObservable.Select(o => GetLedBarAlignment(Zone, o))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Alignment, out alignment)
                .DisposeWith(disposables);

            // Identity selector and id-range filter. The comparer reads Orientation whenever it
            // runs, and passing WhenAnyValue(Orientation) as the reset signal makes the list
            // re-sort after an orientation change.
            Leds = ledList.CreateDerivedCollection(
                    l => l,
                    l => ContainsLed(l.Id),
                    (l, r) =>
                    {
                        // Ascending ids when the bar is vertical in Zone1, or horizontal in any
                        // zone except Zone5; otherwise descending. Ids 4, 5, 6 vertical in Zone2
                        // list as 6, 5, 4; horizontal in Zone2 they list as 4, 5, 6.
                        if (Orientation == LedBarOrientation.Vertical
                            ? Zone == LedBarZone.Zone1
                            : Zone != LedBarZone.Zone5)
                        {
                            return l.Id.CompareTo(r.Id);
                        }

                        return r.Id.CompareTo(l.Id);  
                    }
                    ,this.WhenAnyValue(x => x.Orientation)
                    ,RxApp.MainThreadScheduler)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Zone3 always maps to None. The other zones swap sides between orientations, e.g. Zone1
        /// is Right when vertical and Top when horizontal. Zones outside Zone1 to Zone5 throw.
        /// </summary>
        private static LedBarAlignment GetLedBarAlignment(LedBarZone zone, LedBarOrientation orientation)
        {
            switch (zone)
            {
                case LedBarZone.Zone1:
                    return orientation == LedBarOrientation.Vertical
                        ? LedBarAlignment.Right
                        : LedBarAlignment.Top;
                case LedBarZone.Zone2:
                    return orientation == LedBarOrientation.Vertical
                        ? LedBarAlignment.Left
                        : LedBarAlignment.Bottom;
                case LedBarZone.Zone3:
                    return LedBarAlignment.None;
                case LedBarZone.Zone4:
                    return orientation == LedBarOrientation.Vertical
                        ? LedBarAlignment.Bottom
                        : LedBarAlignment.Left;
                case LedBarZone.Zone5:
                    return orientation == LedBarOrientation.Vertical
                        ? LedBarAlignment.Top
                        : LedBarAlignment.Right;
                default:
                    throw new ArgumentOutOfRangeException(nameof(zone));
            }
        }

        public int Id { get; private set; }

        public int Count { get; private set; }

        public int Start { get; private set; }

        public LedBarZone Zone { get; private set; }


        private readonly ObservableAsPropertyHelper<LedBarAlignment> alignment;
        public LedBarAlignment Alignment => alignment.Value;

        private readonly ObservableAsPropertyHelper<LedBarOrientation> orientation;
        public LedBarOrientation Orientation => orientation.Value;

        public IReactiveDerivedList<LedViewModel> Leds { get; private set; }

        public bool ContainsLed(int led)
        {
            // Half-open range: with Start 10 and Count 5, ids 10 to 14 match and 15 does not; a
            // Count of zero or less matches nothing.
            return led >= Start && led < Start + Count;
        }

        /// <summary>
        /// This class has no finalizer, so only Dispose calls this, always with true; repeated
        /// calls do nothing.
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

        public void Dispose()
        {
            Dispose(true);
        }

        private bool disposed;
    }
}
