/*
 * Represents one contiguous zone of the LED bar as its own list of debug LEDs, numbered from Start
 * up to Start + Count - 1, and translates global LED numbers into positions in that list. Each LED
 * it creates is registered with the owned CompositeDisposable, which disposes them when the bar is
 * disposed.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class DebugLedBarModel : ReactiveObject, IDisposable
    {
        public DebugLedBarModel(LedBarZone zone, int start, int count)
        {
            Zone = zone;
            Start = start;
            Count = count;
            Leds = new ReactiveList<DebugLedModel>();

            for (int x = 0; x < Count; x++)
            {
                // The disposables field initializer has already run at this point, even though the
                // field is declared below the constructor.
                Leds.Add(new DebugLedModel(start + x).DisposeWith(disposables));
            }
        }

        public LedBarZone Zone { get; private set; }
        public int Count { get; private set; }
        public int Start { get; private set; }
        public ReactiveList<DebugLedModel> Leds { get; private set; }

        /// <summary>
        /// Half-open range: with Start 20 and Count 60, LEDs 20 through 79 match; a Count of 0 or
        /// less matches nothing.
        /// </summary>
        public bool ContainsLed(int led) { return led >= Start && led < Start + Count; }
        /// <summary>
        /// Takes a global LED number and subtracts Start, so callers check ContainsLed first;
        /// otherwise the index falls outside Leds.
        /// </summary>
        public void UpdateLed(int ledId, int value) { Leds[ledId - Start].Value = value; }

        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of large objects.
                    Leds?.Clear();
                    Leds = null;

                    // Dispose of owned disposables.
                    disposables.Dispose();
                }

                // Call last: Indicate that we're finished.
                disposed = true;
            }
        }

        ~DebugLedBarModel()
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
