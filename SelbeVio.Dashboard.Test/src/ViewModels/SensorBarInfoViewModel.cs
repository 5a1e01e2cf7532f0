using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// Important: Must call Dispose method to remove item event handlers and prevent memory leaks.
    /// </summary>
    public class SensorBarInfoViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Backs Failed; it is updated only through the pipeline built in the constructor.
        /// </summary>
        private ObservableAsPropertyHelper<bool> failed;
        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        // ************************************************************************

        public SensorBarInfoViewModel(int sensorBarId, int totalSensors)
        {
            SensorBarId = sensorBarId;
            TotalSensors = totalSensors;
            // Change tracking must be on before the derived list is built, so a camera's Failed
            // change re-runs the filter and not just adds or removes.
            Cameras = new ReactiveList<CameraInfoViewModel>();

            // enable collection to track cameras item fail status
            Cameras.ChangeTrackingEnabled = true;

            // track the failed cameras within this sensor bar
            FailedCameras = Cameras.CreateDerivedCollection(x => x, x => x.Failed, (c1, c2) => c1.CameraId.CompareTo(c2.CameraId))
                                   .DisposeWith(disposables);

            // determine when this sensor bar has failed (all cameras have fail status)
            FailedCameras.CountChanged.StartWith(0)                                     // monitor camera failed status change
                         .CombineLatest(Cameras.WhenAnyValue(x => x.Count),             // monitor when a camera VM is added to cameras
                                        (curCnt, totCnt) => curCnt == totCnt)            // evaluate sensor bar failed
                         .ObserveOn(RxApp.MainThreadScheduler)                          // force notification on main thread
                         .ToProperty(this, x => x.Failed, out failed, initialValue: false)
                         .DisposeWith(disposables);
        }

        public int SensorBarId { get; }
        public int TotalSensors { get; }
        public ReactiveList<CameraInfoViewModel> Cameras { get; }
        public IReactiveDerivedList<CameraInfoViewModel> FailedCameras { get; }

        /// <summary>
        /// True when the failed count equals the camera count, delivered on the main thread. With
        /// no cameras both counts are 0, so Failed is true.
        /// </summary>
        public bool Failed => failed.Value;

        public bool ContainsCamera(int camera)
        {
            // Camera ids run in blocks of TotalSensors per bar; e.g. SensorBarId 2, TotalSensors 8
            // gives cameras 16 to 23.
            var baseIndex = SensorBarId * TotalSensors;
            return (camera >= baseIndex) && (camera < (baseIndex + TotalSensors));
        }

        public override string ToString() => $"SensorBarInfoViewModel {{ SensorBarId={SensorBarId}, TotalSensors={TotalSensors}, Failed={Failed} }}";

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Tracking is switched off first so disposing cameras raises no updates into
                    // FailedCameras; the bar owns and disposes its cameras.
                    Cameras.ChangeTrackingEnabled = false;
                    foreach (var cam in Cameras) cam.Dispose();
                    Cameras.Clear();
                    // Disposed last, after the list is empty, releasing FailedCameras and the
                    // Failed helper.
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Passes false so finalization never touches managed members that may already be
        /// collected.
        /// </summary>
        ~SensorBarInfoViewModel() { Dispose(disposing: false); }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
