/*
 * Drives the diagnostics tab. It exposes the device monitor and visualizer to the view and offers
 * an LED details command that can run only while the monitor reports a device. Running that
 * command builds a copy of the monitor's current configuration, with one camera made active and
 * sensor bar statuses carried over. It then opens that copy in a host window as a new
 * LedDataViewModel. The command and every LED data view model it creates are held in one
 * CompositeDisposable, which is released when this view model is disposed.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.Models;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Models;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class DiagnosticsViewModel : ReactiveObject, IEnableLogger, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool isCurrentTab = false;

        public DiagnosticsViewModel(IReactiveDeviceMonitor monitor, IHostWindowService hostWindow, VisualizerViewModel vis)
        {
            Monitor = monitor;
            Visualizer = vis;
            // The tab title is looked up once here from the localized resources and is not
            // refreshed afterwards.
            DisplayName = LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.Diagnostics));
            Icon = new PackIcon { Kind = PackIconKind.AccessPoint };

            // Re-evaluated whenever the monitor's Device changes; a null device disables the LED
            // details command, and the result is delivered on the UI thread so bound controls
            // update from it.
            var ledDetailsCanExecute = monitor.WhenAnyValue(x => x.Device)
                .Select(device => device != null)
                .ObserveOn(RxApp.MainThreadScheduler);

            // Created with the main thread scheduler so results and CanExecute changes arrive on
            // the UI thread; the command is released together with this view model.
            LedDetails = ReactiveCommand.CreateFromTask(
                    async () => await ProcessLedDetailsCommand(monitor, hostWindow),
                    ledDetailsCanExecute,
                    RxApp.MainThreadScheduler
                )
                .DisposeWith(disposables);
        }

        public string DisplayName { get; private set; }

        public PackIcon Icon { get; private set; }

        public IReactiveDeviceMonitor Monitor { get; private set; }

        public VisualizerViewModel Visualizer { get; private set; }

        public bool IsCurrentTab
        {
            get => isCurrentTab;
            // RaiseAndSetIfChanged raises PropertyChanged only when the new value differs.
            set => this.RaiseAndSetIfChanged(ref isCurrentTab, value);
        }

        public ReactiveCommand<Unit, Unit> LedDetails { get; protected set; }

        /// <summary>
        /// Always completes with Unit.Default after ShowAsync's task finishes. The export made with
        /// true becomes the editable reactive configuration; the export made with false is also
        /// passed to the new view model unchanged.
        /// </summary>
        private async Task<Unit> ProcessLedDetailsCommand(IReactiveDeviceMonitor monitor, IHostWindowService hostWindow)
        {
            var deviceConfiguration = ReactiveDeviceConfiguration.DeviceMediaConfigurationToReactiveDeviceConfiguration(monitor.ExportDeviceMediaConfiguration(true));
            // FromFile is forced to false on the copy, whatever the conversion set.
            deviceConfiguration.FromFile = false;
            // Set when an already active camera is found; this skips the second pass that would
            // promote a Valid camera.
            var deactivateCamera = false;

            // First look to see if a camera is already active
            for (var i = 0; i < monitor.DeviceConfiguration.CameraList.Count; ++i)
            {
                // Two passes over the monitor's cameras, writing into the copy at the same index,
                // so the copy's CameraList must be at least as long. States [Valid, Active] make
                // index 1 active; [Valid, Valid] make index 0 active; with no Active or Valid
                // camera nothing is changed.
                if (monitor.DeviceConfiguration.CameraList[i].SensorState == CameraState.Active)
                {
                    deviceConfiguration.CameraList[i].SensorState = CameraState.Active;
                    deactivateCamera = true;
                    break;
                }
            }
            // If not, look for a valid active state
            if (!deactivateCamera)
            {
                for (var i = 0; i < monitor.DeviceConfiguration.CameraList.Count; ++i)
                {
                    if (monitor.DeviceConfiguration.CameraList[i].SensorState == CameraState.Valid)
                    {
                        deviceConfiguration.CameraList[i].SensorState = CameraState.Active;
                        break;
                    }
                }
            }
            // Copy Sensor Bar Data
            for (var i = 0; i < monitor.DeviceConfiguration.SensorBarList.Count; ++i)
            {
                // Statuses are copied index by index, so the copy's SensorBarList needs at least
                // as many entries as the monitor's.
                deviceConfiguration.SensorBarList[i].Status = monitor.DeviceConfiguration.SensorBarList[i].Status;
            }
            // Copy Sensor Bar Data
            for (var i = 0; i < monitor.DeviceConfiguration.SensorBars.Count; ++i)
            {
                // Same index-by-index copy for SensorBars, with the same length requirement on the
                // copy.
                deviceConfiguration.SensorBars[i].Status = monitor.DeviceConfiguration.SensorBars[i].Status;
            }

            var deviceName = monitor.ExportLedFileName();

            var deviceMediaConfiguration = monitor.ExportDeviceMediaConfiguration(false);

            // A new LedDataViewModel is created on every run and added to this view model's
            // disposables, so it is released when this view model is disposed rather than when its
            // window closes.
            var ledDataViewModel = new LedDataViewModel(deviceConfiguration, monitor.LastRequestSetupTime, deviceName, deviceMediaConfiguration)
                .DisposeWith(disposables);
            // Opens a fixed 1000 by 600 window without a title bar; the command counts as
            // executing until this task completes.
            await hostWindow.ShowAsync(
                new HostWindowSettings
                {
                    ShowTitleBar = false,
                    MinWidth = 1000,
                    MinHeight = 600,
                    Width = 1000,
                    Height = 600,
                }, ledDataViewModel)
                .DisposeWith(disposables);

            return Unit.Default;
        }

        /// <summary>
        /// Managed resources are released only on the Dispose path; the disposed flag turns any
        /// later call into a no-op.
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

        ~DiagnosticsViewModel()
        {
            // The finalizer passes false, so the CompositeDisposable is not touched from the
            // finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer after an explicit dispose, because there is nothing left
            // for it to do.
            GC.SuppressFinalize(this);
        }

        private bool disposed;
    }
}
