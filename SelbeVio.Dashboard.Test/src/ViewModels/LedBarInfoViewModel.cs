/*
 * Groups the LED view models of one LED bar, which covers a contiguous range of LED indices.
 * Failed LEDs are exposed as a derived list sorted by LedId. The bar's Failed flag is true when
 * that list is as long as the whole LED list. Disposing disposes every LED and then the derived
 * list and subscriptions.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class LedBarInfoViewModel : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public LedBarInfoViewModel(int ledBarId, int start, int count)
        {
            LedBarId = ledBarId;
            Start = start;
            Count = count;
            // Change tracking lets item property changes such as Failed reach the derived
            // collection, so it re-filters when an LED fails or recovers.
            Leds = new ReactiveList<LedInfoViewModel>() { ChangeTrackingEnabled = true };

            this.FailedLeds = Leds.CreateDerivedCollection(x => x, x => x.Failed, (l1, l2) => l1.LedId.CompareTo(l2.LedId))
                .DisposeWith(disposables);

            // StartWith(0) provides an initial failed count so CombineLatest emits before the
            // first change. An empty bar therefore reports Failed true, since 0 equals 0. With 4
            // LEDs, 4 failed gives true and 3 gives false.
            this.FailedLeds.CountChanged.StartWith(0)
                .CombineLatest(Leds.WhenAnyValue(x => x.Count), (curCnt, totCnt) => curCnt == totCnt)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Failed, out failed)
                .DisposeWith(disposables);
        }

        #region Presentation Properties

        public int LedBarId { get; }

        public int Start { get; }

        public int Count { get; }

        public ReactiveList<LedInfoViewModel> Leds { get; }

        public IReactiveDerivedList<LedInfoViewModel> FailedLeds { get; }

        private readonly ObservableAsPropertyHelper<bool> failed;
        public bool Failed => failed.Value;

        #endregion

        #region Presentation Methods

        /// <summary>
        /// Half-open range. For example, Start=10 and Count=5 contains LEDs 10 through 14 but not
        /// 15.
        /// </summary>
        public bool ContainsLed(int led)
        {
            return led >= Start && led < Start + Count;
        }

        public override string ToString()
        {
            return $"LedBarInfoViewModel {{ LedBarId={LedBarId}, Start={Start}, Count={Count}, Failed={Failed} }}";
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
                    // Tracking is turned off before each LED is disposed and the list cleared. The
                    // derived list and the Failed subscription are released last.
                    Leds.ChangeTrackingEnabled = false;
                    foreach (var led in Leds)
                        led.Dispose();
                    Leds.Clear();
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        ~LedBarInfoViewModel()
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
