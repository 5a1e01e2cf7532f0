/*
 * Collects visibility test state at four levels: LEDs, LED bars, cameras and sensor bars. Each
 * level is a source ReactiveList paired with a derived list of its failing items, sorted by id.
 * Change tracking on each source makes a property change on an item re-run the filter, so an item
 * moves into or out of its failed list without being re-added. Dispose turns tracking off,
 * disposes the LED bar and sensor bar items, clears all four lists and then disposes the derived
 * lists.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Diagnostics;
using SelbeVio.Models;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class VisibilityInfoViewModel : ReactiveObject, IDisposable
    {
        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        // ************************************************************************

        public VisibilityInfoViewModel()
        {
            Leds = new ReactiveList<LedInfoViewModel>();
            // Without change tracking the derived list would react only to adds and removes, not
            // to a change in an LED's Bad count.
            Leds.ChangeTrackingEnabled = true;

            // An LED counts as failed when Bad is above zero; e.g. LEDs 7 (Bad 0), 4 (Bad 2) and 9
            // (Bad 1) give FailedLeds holding 4, then 9.
            FailedLeds = Leds.CreateDerivedCollection(x => x, x => x.Bad > 0, (l1, l2) => l1.LedId.CompareTo(l2.LedId))
                             .DisposeWith(disposables);

            LedBars = new ReactiveList<LedBarInfoViewModel>();
            LedBars.ChangeTrackingEnabled = true;

            FailedLedBars = LedBars.CreateDerivedCollection(x => x, x => x.Failed, (l1, l2) => l1.LedBarId.CompareTo(l2.LedBarId))
                          .DisposeWith(disposables);

            Cameras = new ReactiveList<CameraInfoViewModel>();
            Cameras.ChangeTrackingEnabled = true;

            FailedCameras = Cameras.CreateDerivedCollection(x => x, x => x.Failed, (c1, c2) => c1.CameraId.CompareTo(c2.CameraId))
                                   .DisposeWith(disposables);

            SensorBars = new ReactiveList<SensorBarInfoViewModel>();
            SensorBars.ChangeTrackingEnabled = true;

            // Each SensorBarInfoViewModel computes its own Failed, and this list follows those
            // values through change tracking.
            FailedSensorBars = SensorBars.CreateDerivedCollection(x => x, x => x.Failed, (c1, c2) => c1.SensorBarId.CompareTo(c2.SensorBarId))
                                         .DisposeWith(disposables);
        }

        public ReactiveList<LedInfoViewModel> Leds { get; }
        public IReactiveDerivedList<LedInfoViewModel> FailedLeds { get; }
        public ReactiveList<LedBarInfoViewModel> LedBars { get; }
        public IReactiveDerivedList<LedBarInfoViewModel> FailedLedBars { get; }

        public ReactiveList<CameraInfoViewModel> Cameras { get; }
        public IReactiveDerivedList<CameraInfoViewModel> FailedCameras { get; }

        public ReactiveList<SensorBarInfoViewModel> SensorBars { get; }
        public IReactiveDerivedList<SensorBarInfoViewModel> FailedSensorBars { get; }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Tracking is switched off before clearing, so each list drops its item event
                    // handlers first.
                    Leds.ChangeTrackingEnabled = false;
                    Leds.Clear();

                    LedBars.ChangeTrackingEnabled = false;
                    // LED bar and sensor bar items are disposed here; LED and camera items are
                    // only removed from their lists, not disposed.
                    foreach (var item in LedBars) item.Dispose();
                    LedBars.Clear();

                    Cameras.ChangeTrackingEnabled = false;
                    Cameras.Clear();

                    SensorBars.ChangeTrackingEnabled = false;
                    foreach (var item in SensorBars) item.Dispose();
                    SensorBars.Clear();

                    // The derived lists go last, after their sources have been emptied.
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        ~VisibilityInfoViewModel() { Dispose(disposing: false); }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
