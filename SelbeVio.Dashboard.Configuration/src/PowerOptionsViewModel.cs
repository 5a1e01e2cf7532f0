/*
 * Drives a power options settings panel in two parts. First, six visibility flags combine the
 * configuration view mode with device support flags, and ShowItem is true when any of them is.
 * Second, it follows the connected device from the IReactiveDeviceMonitor service: on every device
 * change it resets CurrentPowerMode to Balanced and then mirrors the power mode in that device's
 * sensor status stream. ChangePowerMode writes the selected mode to the device with up to three
 * attempts; if all of them fail, it restores the mode read back from the device or the snapshot
 * taken before the write. UpdateUserInteractionDetected must run first for a write to happen, and
 * PowerModeEnabled blocks new writes while one is running and during a short cool-down.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Events;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class PowerOptionsViewModel : SettingsViewModelBase
    {
        private readonly CompositeDisposable disposables = new();

        /// <summary>
        /// Holds only the subscription to the current device's sensor status. It is cleared on each
        /// device change, so only one device feeds CurrentPowerMode at a time.
        /// </summary>
        private readonly CompositeDisposable deviceDisposables = new();

        /// <summary>
        /// Resolved from the Splat service locator. The constructor subscribes to its Device
        /// property, while ChangePowerMode reaches the device through null-conditional access.
        /// </summary>
        private IReactiveDeviceMonitor? monitor;

        /// <summary>
        /// Starts true so the first user-triggered ChangePowerMode run can write. It is false from
        /// the start of a write until the cool-down ends.
        /// </summary>
        private bool powerModeEnabled = true;

        /// <summary>
        /// Snapshot of CurrentPowerMode taken before a write, used as the last fallback when
        /// neither the write nor the read-back succeeds.
        /// </summary>
        private DevicePowerMode previousPowerMode = DevicePowerMode.Balanced;

        /// <summary>
        /// Set by UpdateUserInteractionDetected and cleared in ChangePowerMode's finally block.
        /// ChangePowerMode writes nothing unless it is true.
        /// </summary>
        private bool userInteractionDetected;

        /// <summary>
        /// Reset to false before each write sequence and set true once a write reports success.
        /// </summary>
        private bool powerModeSetSuccessful;

        private ObservableAsPropertyHelper<bool> showActiveModeLedBrightness = null!;

        private ObservableAsPropertyHelper<bool> showActiveModeFrameTime = null!;

        private ObservableAsPropertyHelper<bool> showIdleModeTimeUntilIdle = null!;

        private ObservableAsPropertyHelper<bool> showIdleModeLedBrightness = null!;

        private ObservableAsPropertyHelper<bool> showIdleModeFrameTime = null!;

        private ObservableAsPropertyHelper<bool> showCurrentPowerMode = null!;

        private ObservableAsPropertyHelper<bool> showItem = null!;

        public PowerOptionsViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            : base(settings)
        {
            Group = SettingsGroup.Device;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("PowerOptions");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.SpeedometerSlow;
            ShowIcon = true;

            // Each of the six flags is true only when the mode is OOBE or Enhanced and the
            // matching DeviceSupports flag is true. CombineLatest waits until both inputs have
            // produced a value.
            IObservable<bool> showActiveModeLedBrightness =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.ActiveModeLedBrightness),
                    (m, s) =>
                        (m == ConfigurationViewMode.OOBE ||
                        m == ConfigurationViewMode.Enhanced) &&
                        s);

            IObservable<bool> showActiveModeFrameTime =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.ActiveModeFrameTime),
                    (m, s) =>
                        (m == ConfigurationViewMode.OOBE ||
                        m == ConfigurationViewMode.Enhanced) &&
                        s);

            IObservable<bool> showIdleModeTimeUntilIdle =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.IdleModeTimeUntilIdle),
                    (m, s) =>
                        (m == ConfigurationViewMode.OOBE ||
                        m == ConfigurationViewMode.Enhanced) &&
                        s);

            IObservable<bool> showIdleModeLedBrightness =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.IdleModeLedBrightness),
                    (m, s) =>
                        (m == ConfigurationViewMode.OOBE ||
                        m == ConfigurationViewMode.Enhanced) &&
                        s);

            IObservable<bool> showIdleModeFrameTime =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.IdleModeFrameTime),
                    (m, s) =>
                        (m == ConfigurationViewMode.OOBE ||
                        m == ConfigurationViewMode.Enhanced) &&
                        s);

            IObservable<bool> showCurrentPowerMode =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.PowerMode),
                    (m, s) =>
                        (m == ConfigurationViewMode.OOBE ||
                        m == ConfigurationViewMode.Enhanced) &&
                        s);

            showActiveModeLedBrightness
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowActiveModeLedBrightness, out this.showActiveModeLedBrightness)
                .DisposeWith(this.disposables);

            showActiveModeFrameTime
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowActiveModeFrameTime, out this.showActiveModeFrameTime)
                .DisposeWith(this.disposables);

            showIdleModeTimeUntilIdle
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowIdleModeTimeUntilIdle, out this.showIdleModeTimeUntilIdle)
                .DisposeWith(this.disposables);

            showIdleModeLedBrightness
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowIdleModeLedBrightness, out this.showIdleModeLedBrightness)
                .DisposeWith(this.disposables);

            showIdleModeFrameTime
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowIdleModeFrameTime, out this.showIdleModeFrameTime)
                .DisposeWith(this.disposables);

            showCurrentPowerMode
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowCurrentPowerMode, out this.showCurrentPowerMode)
                .DisposeWith(this.disposables);

            // Uses the raw streams, so ShowItem is true as soon as any single flag is. For
            // example, in Enhanced mode with only PowerMode supported it is true, while any mode
            // other than OOBE or Enhanced makes all six flags, and so ShowItem, false.
            showActiveModeLedBrightness
                .CombineLatest(
                    showActiveModeFrameTime,
                    showIdleModeTimeUntilIdle,
                    showIdleModeLedBrightness,
                    showIdleModeFrameTime,
                    showCurrentPowerMode,
                    (s1, s2, s3, s4, s5, s6) => s1 || s2 || s3 || s4 || s5 || s6)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem, out this.showItem)
                .DisposeWith(this.disposables);

            // Looked up once here; later device changes arrive through the Device property rather
            // than a new lookup.
            this.monitor =
                 Locator.Current.GetService<IReactiveDeviceMonitor>();

            this.monitor
                .WhenAnyValue(x => x.Device)
                .Subscribe(
                    x =>
                    {
                        // On every Device change, including a change to null, the setting is first
                        // reset to Balanced. The previous device's subscription is then dropped
                        // before the new device is subscribed.
                        this.SelbeVioSettings.CurrentPowerMode = DevicePowerMode.Balanced;
                        this.deviceDisposables.Clear();

                        if (x != null)
                        {
                            // Sensor status updates move to the main thread before they overwrite
                            // CurrentPowerMode, so the setting is changed on the UI scheduler.
                            x.SensorStatusObservable
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(
                                    y =>
                                    {
                                       this.SelbeVioSettings.CurrentPowerMode = y.PowerMode;
                                    })
                                    .DisposeWith(this.deviceDisposables);
                        }
                    })
                .DisposeWith(this.disposables);

            this.ChangePowerMode = ReactiveCommand.CreateFromTask(
                 async () =>
                 {
                     try
                     {
                         // Runs only when a user interaction was flagged and no earlier write is
                         // still active. Otherwise only the finally block runs, which waits 500 ms
                         // before re-enabling.
                         if (this.UserInteractionDetected && this.PowerModeEnabled)
                         {
                             // Disabling here keeps a second trigger from starting another write
                             // while this one and its cool-down are in progress.
                             this.PowerModeEnabled = false;
                             this.PowerModeSetSuccessful = false;

                             // Snapshot used as the final fallback below if both the write and the
                             // read-back fail.
                             this.PreviousPowerMode = this.SelbeVioSettings.CurrentPowerMode;

                             // Makes up to three write attempts, waiting 100 ms after each one
                             // that does not report success. The loop stops at the first success.
                             for (int retryCounter = 0; retryCounter < 3; retryCounter++)
                             {
                                 // Sends whatever mode SelbeVioSettings.CurrentPowerMode holds at
                                 // this moment.
                                 var writeResult = await (this.monitor?.Device?.WritePowerModeDataAsync(new PowerModeData() { PowerMode = this.SelbeVioSettings.CurrentPowerMode }));
                                 if (writeResult != null && writeResult.Successful)
                                 {
                                     this.PowerModeSetSuccessful = true;
                                     break;
                                 }

                                 await Task.Delay(100);
                             }

                             // When all three writes fail, the setting is resynced from the mode
                             // the device reports. Only if that read also fails is the snapshot
                             // restored.
                             if (!this.PowerModeSetSuccessful)
                             {
                                 var readResult = await (this.monitor?.Device?.ReadPowerModeDataAsync());
                                 if (readResult != null && readResult.Successful)
                                 {
                                     this.SelbeVioSettings.CurrentPowerMode = readResult.Data.PowerMode;
                                 }
                                 else
                                 {
                                     this.SelbeVioSettings.CurrentPowerMode = this.PreviousPowerMode;
                                 }
                             }
                         }
                     }
                     catch
                     {
                     }
                     finally
                     {
                         // A user-triggered run clears the flag and keeps writes blocked for 1000
                         // ms, while a run without a flagged interaction waits 500 ms.
                         // PowerModeEnabled becomes true after either wait, including when the
                         // body threw.
                         if (this.UserInteractionDetected)
                         {
                             this.UserInteractionDetected = false;
                             await Task.Delay(1000);
                         }
                         else
                         {
                             await Task.Delay(500);
                         }

                         this.PowerModeEnabled = true;
                     }
                 })
                 .DisposeWith(this.disposables);

            // Only raises the flag; ChangePowerMode does the write and clears the flag again.
            this.UpdateUserInteractionDetected = ReactiveCommand.Create(
                () =>
                {
                    this.UserInteractionDetected = true;
                })
                .DisposeWith(this.disposables);
        }

        public ReactiveCommand<Unit, Unit> ChangePowerMode { get; private set; }

        public ReactiveCommand<Unit, Unit> UpdateUserInteractionDetected { get; private set; }

        public bool ShowActiveModeLedBrightness => this.showActiveModeLedBrightness.Value;

        public bool ShowActiveModeFrameTime => this.showActiveModeFrameTime.Value;

        public bool ShowIdleModeTimeUntilIdle => this.showIdleModeTimeUntilIdle.Value;

        public bool ShowIdleModeLedBrightness => this.showIdleModeLedBrightness.Value;

        public bool ShowIdleModeFrameTime => this.showIdleModeFrameTime.Value;

        public bool ShowCurrentPowerMode => this.showCurrentPowerMode.Value;

        public override bool ShowItem => this.showItem.Value;

        /// <summary>
        /// Raises change notifications so a bound control can reflect the lockout set and cleared
        /// by ChangePowerMode.
        /// </summary>
        public bool PowerModeEnabled
        {
            get => this.powerModeEnabled;
            set => this.RaiseAndSetIfChanged(ref this.powerModeEnabled, value);
        }

        public DevicePowerMode PreviousPowerMode
        {
            get => this.previousPowerMode;
            set => this.RaiseAndSetIfChanged(ref this.previousPowerMode, value);
        }

        public bool UserInteractionDetected
        {
            get => this.userInteractionDetected;
            set => this.RaiseAndSetIfChanged(ref this.userInteractionDetected, value);
        }

        public bool PowerModeSetSuccessful
        {
            get => this.powerModeSetSuccessful;
            set => this.RaiseAndSetIfChanged(ref this.powerModeSetSuccessful, value);
        }

        private bool disposed = false;

        /// <summary>
        /// Design-time constructor with a fixed Enhanced mode, a DeviceSupports built with true and
        /// fresh settings. It still resolves the device monitor through the constructor it calls.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public PowerOptionsViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Enhanced), new SelbeVioSettings())
        {
        }

        /// <summary>
        /// The disposed guard makes repeated calls do nothing. When disposing, the current device
        /// subscription is released first, then the view-mode, device-watch and command
        /// subscriptions.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.deviceDisposables.Dispose();
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
