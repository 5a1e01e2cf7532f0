/*
 * Builds the debug LED view for one sensor from the device model. It has a flat collection with
 * one LED per index up to TotalNumLeds, and three bar zones that split the same index range into
 * TotalVertLeds at the start, the middle remainder, and TotalVertLeds at the end. UpdateData
 * pushes one delta array into both views, so each LED value is written to two separate
 * DebugLedModel objects, one in the flat list and one in its bar. All LEDs and bars are owned
 * through the CompositeDisposable and released on Dispose.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class DebugLedCollectionModel : ReactiveObject, IDisposable
    {
        public DebugLedCollectionModel(int sensorId, VisualizationDeviceModel deviceModel)
        {
            this.sensorId = sensorId;
            // Orientation is copied once; later changes to the device model do not reach it.
            orientation = deviceModel.LEDOrientation;

            // Initialize the full debug LED Collection.
            LedCollection = new ReactiveList<DebugLedModel>();

            for (int x = 0; x < deviceModel.TotalNumLeds; x++)
            {
                LedCollection.Add(new DebugLedModel(x).DisposeWith(disposables));
            }


            // Initialize the full debug LED led bar collection.
            LedBarList = new ReactiveList<DebugLedBarModel>();
            // With TotalNumLeds 100 and TotalVertLeds 20, the zones are 0 to 19, 20 to 79 and 80
            // to 99. If TotalNumLeds is below twice TotalVertLeds, Zone2 gets a negative count and
            // no LEDs.
            int start = 0;

            // Zone1: (0, deviceModel.TotalVertLeds)
            LedBarList.Add(new DebugLedBarModel(LedBarZone.Zone1, start, deviceModel.TotalVertLeds).DisposeWith(disposables));
            start += deviceModel.TotalVertLeds;

            // Zone2: (deviceModel.TotalVertLeds, deviceModel.TotalNumLeds - (deviceModel.TotalVertLeds * 2))
            LedBarList.Add(new DebugLedBarModel(LedBarZone.Zone2, start, deviceModel.TotalNumLeds - (deviceModel.TotalVertLeds * 2)).DisposeWith(disposables));
            start += deviceModel.TotalNumLeds - (deviceModel.TotalVertLeds * 2);

            // Zone3: (deviceModel.TotalNumLeds - deviceModel.TotalVertLeds, deviceModel.TotalVertLeds)
            LedBarList.Add(new DebugLedBarModel(LedBarZone.Zone3, start, deviceModel.TotalVertLeds).DisposeWith(disposables));
        }

        public void UpdateData(SelbeVioLedDelta x)
        {
            // Only the shared prefix is copied. With 120 deltas and 100 LEDs, the else branch
            // writes the first 100 and ignores the rest; with 80 deltas, the last 20 LEDs keep
            // their old values.
            if (x.LedDelta.Count <= LedCollection.Count)
            {
                // Update the full debug LED lit score collection.
                for (int i = 0; i < x.LedDelta.Count; i++)
                {
                    LedCollection[i].Value = x.LedDelta[i];
                }
            }
            else
            {
                for (int i = 0; i < LedCollection.Count; i++)
                {
                    LedCollection[i].Value = x.LedDelta[i];
                }
            }

            // Update the LED bar collection LED lit scores.
            for (int i = 0; i < LedBarList.Count; i++)
            {
                // Every delta index is offered to every bar, and ContainsLed keeps only the bars
                // whose range holds it; indices past the last zone match no bar and are dropped.
                for (int led = 0; led < x.LedDelta.Count; led++)
                {
                    if (LedBarList[i].ContainsLed(led))
                    {
                        LedBarList[i].UpdateLed(led, x.LedDelta[led]);
                    }
                }
            }
        }

        int sensorId;
        public int SensorId
        {
            get { return sensorId; }
            set { this.RaiseAndSetIfChanged(ref sensorId, value); }
        }

        LedBarOrientation orientation; 
        public LedBarOrientation Orientation
        {
            get { return orientation; }
            set { this.RaiseAndSetIfChanged(ref orientation, value); }
        }

        bool visibility;
        public bool Visibility
        {
            get { return visibility; }
            set { this.RaiseAndSetIfChanged(ref visibility, value); }
        }

        ReactiveList<DebugLedModel> ledCollection;
        public ReactiveList<DebugLedModel> LedCollection
        {
            get { return ledCollection; }
            set { this.RaiseAndSetIfChanged(ref ledCollection, value); }
        }

        ReactiveList<DebugLedBarModel> ledBarList;
        public ReactiveList<DebugLedBarModel> LedBarList
        {
            get { return ledBarList; }
            set { this.RaiseAndSetIfChanged(ref ledBarList, value); }
        }

        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// The lists are emptied and set to null before the CompositeDisposable disposes the LED
        /// and bar objects themselves, since clearing a list does not dispose its items.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of large objects.
                    LedBarList?.Clear();
                    LedCollection?.Clear();

                    LedBarList = null;
                    LedCollection = null;

                    // Dispose of owned disposables.
                    disposables.Dispose();
                }

                // Call last: Indicate that we're finished.
                disposed = true;
            }
        }

        ~DebugLedCollectionModel()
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
