/*
 * Shows per-camera blob counts for a monitored device by keeping a list held by the
 * VisualizationBufferService up to date. Each activation rebuilds that list with one entry per
 * camera, then subscribes to the service's angle reports, skips them while the service is paused,
 * and writes each sensor's rolling blob counts into the matching entry. Incoming values land in
 * Count, and the displayed VisualCount is copied from it only when UpdateVisuals runs. The report
 * subscription ends on deactivation, while the clear command lives until the view model is
 * disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Models;
using Splat;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// ViewModel for the BlobDiagnosticsTool.
    /// </summary>
    public class BlobDiagnosticsToolViewModel : HostWindowViewModel, ISupportsActivation
    {
        /// <summary>
        /// Is instance disposed.
        /// </summary>
        private bool disposed;

        /// <inheritdoc />
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Holds resources tied to the view model's whole lifetime rather than one activation;
        /// disposed once in Dispose.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobDiagnosticsToolViewModel"/> class.
        /// </summary>
        /// <param name="monitor">IReactiveDeviceMonitor instance.</param>
        public BlobDiagnosticsToolViewModel(IReactiveDeviceMonitor monitor)
        {
            Monitor = monitor;
            BufferService = Locator.Current.GetService<VisualizationBufferService>();

            this.WhenActivated(localDisposable =>
            {
                // A fresh list is made on every activation, so counts from an earlier activation
                // are dropped, and it is in place before the subscription below can write into it.
                BufferService.SensorBlobCounts = new ReactiveList<SensorBlobDiagnosticsModel>();
                if (monitor?.DeviceConfiguration?.CameraList?.Count > 0)
                {
                    for (int i = 0; i < monitor.DeviceConfiguration.CameraList.Count; i++)
                    {
                        // Entries are made in camera order, so entry i belongs to camera i; the
                        // flag is true only when that camera's SensorState is Normal.
                        BufferService.SensorBlobCounts.Add(new SensorBlobDiagnosticsModel(i, monitor.DeviceConfiguration.CameraList[i].SensorState == CameraState.Normal));
                    }
                }

                BufferService.SensorBlobCounts.ChangeTrackingEnabled = true;
                // Paused is read for each report, so pausing takes effect at once without ending
                // the subscription.
                BufferService.BufferAngleReportObservable
                             .Where(_ => !BufferService.Paused)
                             .Subscribe(x =>
                             {
                                 try
                                 {
                                     this.OnAngleReport(x);
                                 }
                                 catch
                                 {
                                 }
                             }).DisposeWith(localDisposable);

                // Ties to deactivation together with the report subscription.
                Disposable.Create(() =>
                {
                }).DisposeWith(localDisposable);
            });

            // Unlike the subscription, this command is not tied to activation; it is released with
            // the disposables in Dispose.
            this.ClearBlobs = ReactiveCommand.Create(() =>
            {
                BufferService.ResetBlobCount();
            }).DisposeWith(this.disposables);
        }

        /// <summary>
        /// Update visual count depending on count. Is done to prevent this view hogging resources.
        /// </summary>
        public void UpdateVisuals()
        {
            for (int i = 0; i < BufferService.SensorBlobCounts.Count; i++)
            {
                for (int j = 0; j < BufferService.SensorBlobCounts[i].BlobCounts.Count; j++)
                {
                    // Copies the latest received count into the shown value for every blob of
                    // every sensor; nothing else here sets VisualCount.
                    BufferService.SensorBlobCounts[i].BlobCounts[j].VisualCount = BufferService.SensorBlobCounts[i].BlobCounts[j].Count;
                }
            }
        }

        /// <summary>
        /// Callback to a angle report.
        /// </summary>
        /// <param name="x">The angle report.</param>
        private void OnAngleReport(SelbeVioAngle x)
        {
            // Update blob counts
            for (int i = 0; i < x.Sensors.Count; i++)
            {
                for (int j = 0; j < x.Sensors[i].Blobs.Count; j++)
                {
                    // The list is indexed by SensorId, so it must hold an entry for each reported
                    // sensor id. Blob slots grow on demand: with 2 slots and blob j = 2, 2 < 3
                    // holds, so BlobCount(2) is added and the list reaches 3.
                    if (BufferService.SensorBlobCounts[x.Sensors[i].SensorId].BlobCounts.Count < j + 1)
                    {
                        BufferService.SensorBlobCounts[x.Sensors[i].SensorId].BlobCounts.Add(new BlobCount(j));
                    }

                    BufferService.SensorBlobCounts[x.Sensors[i].SensorId].BlobCounts[j].Count = x.Sensors[i].Blobs[j].RollingBlobCounts;
                }
            }
        }

        /// <summary>
        /// Gets the buffer service.
        /// </summary>
        public VisualizationBufferService BufferService { get; private set; }

        /// <summary>
        /// Gets the IReactiveDeviceMonitor instance.
        /// </summary>
        public IReactiveDeviceMonitor Monitor { get; private set; }

        /// <summary>
        /// Gets the command for clearing the blobs.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ClearBlobs { get; private set; }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeat calls dispose the command only once, while the base Dispose
            // still runs on each call.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
