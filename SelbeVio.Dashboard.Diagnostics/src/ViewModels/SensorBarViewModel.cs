/*
 * View model for one sensor bar. It holds the bar's identity, status and firmware version, and
 * shows a sorted, filtered view of a shared camera list. It keeps only the cameras whose ids fall
 * in this bar's range, ordered by a comparer derived from the LED bar orientation. It also reacts
 * to camera-selection messages for the same instance and recomputes VersionMatchesMaster whenever
 * Version changes. Every subscription goes into one CompositeDisposable, which Dispose releases.
 */
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Dashboard.Core.Models;
using ReactiveUI;
using Splat;
using SelbeVio.Models;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class SensorBarViewModel : ReactiveObject, IDisposable
    {
        private readonly IReactiveDeviceMonitor monitor;

        private int id;

        public int Id
        {
            get => id;
            private set => this.RaiseAndSetIfChanged(ref id, value);
        }

        private int totalSensors;

        public int TotalSensors
        {
            get => totalSensors;
            private set => this.RaiseAndSetIfChanged(ref totalSensors, value);
        }

        private Guid instanceId = Guid.Empty;

        public Guid InstanceId
        {
            get => instanceId;
            private set => this.RaiseAndSetIfChanged(ref instanceId, value);
        }

        private SensorBarStatus status;

        public SensorBarStatus Status
        {
            get => status;
            set => this.RaiseAndSetIfChanged(ref status, value);
        }

        private ReactiveVersion version = new ReactiveVersion();

        public ReactiveVersion Version
        {
            get => version;
            set => this.RaiseAndSetIfChanged(ref version, value);
        }

        private bool versionMatchesMaster;

        public bool VersionMatchesMaster
        {
            get => versionMatchesMaster;
            set => this.RaiseAndSetIfChanged(ref versionMatchesMaster, value);
        }



        private ObservableAsPropertyHelper<Func<CameraViewModel, CameraViewModel, int>> cameraSort;
        public Func<CameraViewModel, CameraViewModel, int> CameraSort => cameraSort.Value;

        private IReactiveDerivedList<CameraViewModel> cameras;
        public IReactiveDerivedList<CameraViewModel> Cameras
        {
            get => cameras;
            set => this.RaiseAndSetIfChanged(ref cameras, value);
        }

        public SensorBarViewModel(int id, int totalSensors, ReactiveList<CameraViewModel> cameraList, IObservable<LedBarOrientation> orientationObservable, SelbeVioVersion version, Guid instanceId)
        {
            // Resolved from the Splat locator without a null check, so a monitor must be
            // registered before construction, because the Version subscription below dereferences
            // it at once.
            monitor = Splat.Locator.Current.GetService<IReactiveDeviceMonitor>();

            Id = id;
            TotalSensors = totalSensors;
            Version = new ReactiveVersion(version.Number);
            InstanceId = instanceId;

            // Runs before Cameras is built so that an orientation emitted synchronously is already
            // in CameraSort when that collection reads it.
            orientationObservable
                .Select(orientation => GetCameraSort(orientation))
                .ToProperty(this, x => x.CameraSort, out cameraSort)
                .DisposeWith(disposables);

            // CameraSort is passed by value here, so this collection keeps the comparer current at
            // construction even if a later orientation changes CameraSort.
            Cameras = cameraList
                .CreateDerivedCollection(x => x, x => ContainsCamera(x.Id), CameraSort)
                .DisposeWith(disposables);

            MessageBus.Current.Listen<CameraSelectedEvent>()
                .Where(e => e.InstanceId == InstanceId)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(e =>
                {
                    foreach (var camera in Cameras)
                    {
                        // Cameras in the Unknown state and the selected camera itself are left
                        // untouched; every other camera on this bar becomes Deselected.
                        if (camera.SensorState != CameraState.Unknown && camera.Id != e.Id)
                            camera.SensorState = CameraState.Deselected;
                    }
                })
                .DisposeWith(disposables);

            // WhenAnyValue emits the current Version on subscribe, so VersionMatchesMaster is set
            // once during construction.
            this.WhenAnyValue(x => x.Version)
                .Subscribe(x =>
                {
                    // With no configuration or at most one sensor bar, the null-conditional
                    // comparison is false, so the bar counts as matching.
                    if (monitor.DeviceConfiguration?.SensorBars?.Count > 1)
                    {
                        // Versions are compared by their string forms, and equal strings still
                        // count as a mismatch when the version is undefined.
                        if (x.ToString() != monitor.DeviceVersion.ToString())
                            VersionMatchesMaster = false;
                        else
                            VersionMatchesMaster = !x.IsUndefined;
                    }
                    else
                    {
                        VersionMatchesMaster = true;
                    }
                })
                .DisposeWith(disposables);
        }

        public bool ContainsCamera(int camera)
        {
            // Bar Id 2 with TotalSensors 4 gives start 8, so cameras 8 to 11 belong to it.
            var start = Id * TotalSensors;
            return camera >= start && camera < start + TotalSensors;
        }

        private static Func<CameraViewModel, CameraViewModel, int> GetCameraSort(LedBarOrientation orientation)
        {
            // FrontTopLeft orders cameras by descending Id; every other orientation orders them
            // ascending.
            if (orientation == LedBarOrientation.FrontTopLeft)
            {
                return (l, r) => r.Id.CompareTo(l.Id);
            }
            else
            {
                return (l, r) => l.Id.CompareTo(r.Id);
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the DisposeWith calls above
        /// find this collection already created.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// The disposed flag makes repeated calls no-ops, and the finalizer path passes false so it
        /// never touches the managed subscriptions.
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

        ~SensorBarViewModel()
        {
            Dispose(false);
        }

        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
