/*
 * Drives the WPF touchscreen visualization tab. It watches the selected device and rebuilds the
 * per-device sensor, LED and touch-shape view models each time the device changes. It also
 * switches the buffer service between live, buffered, file and injection-playback modes through
 * commands, and reacts to each mode change by setting the device's debug LED mode and the
 * data-injection permissions. Zoom, window size, pins and sync-id navigation live in reactive
 * properties that feed static layout values. Subscriptions that live as long as the view model go
 * into one disposable group, and everything tied to the current device goes into a second group
 * that is cleared whenever the device changes.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Visualization.Helpers;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Events;
using Splat;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Forms.Control;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Timer = System.Timers.Timer;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class VisualizationViewModel : ReactiveUI.ReactiveObject, Splat.IEnableLogger, IDisposable
    {
        /// <summary>
        /// Holds commands and subscriptions that live as long as this view model; it is disposed
        /// only in Dispose(true).
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Holds subscriptions and child view models that belong to the current device; the device
        /// subscription clears it before rebuilding, so nothing from a previous device stays alive.
        /// </summary>
        private readonly CompositeDisposable dDisposables = new CompositeDisposable();

        public static readonly double FRAME_RESOLUTION = 4096.0;
        /// <summary>
        /// Sets the size of TouchShapeList, since InitTouchShapeList builds exactly this many shape
        /// view models for every device.
        /// </summary>
        public static readonly int MAX_SHAPES = 10;
        public static readonly int MAX_VERTICES = 4;
        public static readonly int MAX_BELDAZA_BLOBS = 6;
        private readonly IReactiveDeviceMonitor monitor;
        private readonly IHostWindowService hostWindow;
        /// <summary>
        /// These layout values are static, so they belong to the type rather than to an instance,
        /// and whichever instance updates them last sets the values that are read.
        /// </summary>
        public static double ScreenHeight;
        public static double ScreenWidth;
        public static double LedMaxVisualLength;

        /// <summary>
        /// Divisor for LedVisualLengthFactor: 1000 normally, and 4095 while full LED data is shown
        /// in Advanced debug LED mode (see InitializeTouchscreenDataObjects).
        /// </summary>
        public static double LedMaxVisualLengthScaleFactor = 1000;
        public static double LedVisualLengthFactor;
        public static double LedWidthOnVertical;
        public static double LedWidthOnHorizontal;
        public static double NumVerticalLeds;
        public static double NumHorizontalLeds;
        public static double AngleTransformMultiplier;
        public static double BITLengthFactor;
        public static int FAST_SCALE_FACTOR = 150;
        public static int SLOW_SCALE_FACTOR = 5200;

        private ICommonDialogService commonDialog;
        private TouchShapeCollection touchShapeCollection;
        private SensorModelCollection sensorCollection;
        private GraphicsViewModel graphics;
        private GridViewModel grid;
        private ReactiveList<PinViewModel> pinList;

        private string bufferErrorMessage;
        private Brush calibrated;
        private ulong currentSyncId;
        private PlayMode playbackModeIndicator;
        private bool firmwareSupported;
        private bool userInteractionDetected;
        private bool pauseButtonIsChecked;
        private bool disposed = false;

        public static double WindowAspectRatio;
        private double currentHeight;
        private double currentWidth;
        private double transformCenterX;
        private double transformCenterY;
        private double prevTransformCenterX;
        private double prevTransformCenterY;
        private double mousePosX;
        private double mousePosY;

        private double mouseX4096;
        private double mouseY4096;
        private double scale;
        private double counterScale;

        private bool settingsEnabled;
        private bool fullscreen;
        private bool zoomed;
        private bool sensorsOn;
        private bool pinAdd;
        private bool pinDelete;
        private bool dragMoveCanvas;
        private ReactiveList<ulong> listSyncId;

        private bool advancedToolsEnabled;
        private bool loadLogFileEnable;
        private BITControlPanelViewModel bitControlPanelViewModel;
        private bool bitSupported;

        /// <summary>
        /// A null monitor or host window falls back to the Splat locator; the other services always
        /// come from the locator. The subscriptions and commands are wired first, and the helper
        /// initializers run last, so the reset in InitializeBooleans is the final word on the flag
        /// values.
        /// </summary>
        public VisualizationViewModel(IReactiveDeviceMonitor selection, IHostWindowService hostWnd)
        {
            this.monitor = selection ?? Splat.Locator.Current.GetService<IReactiveDeviceMonitor>();
            this.hostWindow = hostWnd ?? Splat.Locator.Current.GetService<IHostWindowService>();
            SensorList = new ReactiveList<SensorViewModel>();
            TouchShapeList = new ReactiveList<TouchShapeViewModel>();
            LedDataList = new ReactiveList<LedDataViewModel>();
            BufferService = Splat.Locator.Current.GetService<VisualizationBufferService>();
            DataInjectionViewModel = Splat.Locator.Current.GetService<DataInjectionTestViewModel>();
            BlobDiagnosticsToolViewModel = Splat.Locator.Current.GetService<BlobDiagnosticsToolViewModel>();

            // The field is still null at this point, so the dialog service always comes from the
            // locator.
            commonDialog = commonDialog ?? Splat.Locator.Current.GetService<ICommonDialogService>();
            BITControlPanelViewModel = Splat.Locator.Current.GetService<BITControlPanelViewModel>();

            // WhenAnyValue emits the current Device as soon as it is subscribed and again on every
            // change, including a change to null.
            monitor.WhenAnyValue(x => x.Device)
                .Subscribe(device =>
                {
                    // Clearing the CompositeDisposable disposes the previous device's
                    // subscriptions, collections and child view models before the lists are
                    // emptied and rebuilt.
                    dDisposables.Clear();
                    SensorList.Clear();
                    this.LedDataList.Clear();
                    this.TouchShapeList.Clear();
                    // Fullscreen is toggled off so a device change never leaves the view in
                    // fullscreen.
                    if (Fullscreen)
                    {
                        Graphics.FullscreenToggle();
                    }

                    if (device != null)
                    {
                        this.InitializeTouchscreenDataObjects();
                        // SkipWhile drops only the statuses that arrive while paused at
                        // subscription time, and the inner Paused check also ignores statuses that
                        // arrive after any later pause.
                        device.SensorStatusObservable
                           .SkipWhile((_) => BufferService.Paused)
                           .Subscribe(deviceConfiguration =>
                           {
                               if (!BufferService.Paused)
                               {
                                   foreach (var sensorBar in deviceConfiguration.SensorBars)
                                   {
                                       // A Calibrated bar breaks only out of the switch, so the
                                       // loop goes on to the next bar. Any other status returns
                                       // from the handler, so the first bar that is not calibrated
                                       // sets the brush. For example, bars [Calibrated, Faulted,
                                       // Calibrated] end red.
                                       switch ((SensorBarStatus)sensorBar.Status)
                                       {
                                           case SensorBarStatus.Calibrated:
                                               Calibrated = Brushes.Green;
                                               break;
                                           case SensorBarStatus.Uncalibrated:
                                               Calibrated = Brushes.LightGray;
                                               return;
                                           case SensorBarStatus.Faulted:
                                               Calibrated = Brushes.Red;
                                               return;
                                           case SensorBarStatus.SleepCalibrated:
                                               Calibrated = Brushes.Blue;
                                               return;
                                           default:
                                               Calibrated = Brushes.LightGreen;
                                               return;
                                       }
                                   }
                               }
                           })
                           .DisposeWith(dDisposables);

                        // Both capability flags come straight from the device's Supports record;
                        // with no device, both are false.
                        this.FirmwareSupported = device.Supports.DataVisualization;
                        if (device.Supports.BITData)
                        {
                            BITSupported = true;
                        }
                        else
                        {
                            BITSupported = false;
                        }
                    }
                    else
                    {
                        this.FirmwareSupported = false;
                        BITSupported = false;
                    }
                })
                .DisposeWith(this.disposables);

            // Pushes the model's current debug LED mode to the device only if
            // UpdateUserInteractionDetected ran first. The flag is then reset whether or not a
            // push happened, so programmatic changes to the mode are not sent.
            UserChangeDebugLedMode = ReactiveCommand.CreateFromTask(async () =>
            {
                if (UserInteractionDetected)
                {
                    await ChangeDebugLedMode(BufferService.DeviceModel.DebugLedMode);
                }

                UserInteractionDetected = false;
            }).DisposeWith(disposables);

            // The view calls this on user input, before UserChangeDebugLedMode, to mark the next
            // mode change as coming from the user.
            UpdateUserInteractionDetected = ReactiveCommand.Create(() =>
            {
                this.UserInteractionDetected = true;
            }).DisposeWith(disposables);

            // Does nothing while injection playback is active or paused. Otherwise it saves the
            // live state, asks for a log file, loads it and switches to File mode.
            LoadLogFile = ReactiveCommand.CreateFromTask(async () =>
            {
                if (BufferService.Mode != PlayMode.AnglePlayback
                && BufferService.Mode != PlayMode.LEDPlayback
                && BufferService.Mode != PlayMode.PlaybackPaused)
                {
                    // The current debug LED mode is kept in PreviousLiveDebugLedMode so the Live
                    // case of the mode subscription can restore it when leaving File mode.
                    if (BufferService.Mode == PlayMode.Live || BufferService.Mode == PlayMode.Buffer)
                    {
                        await SaveTempDeviceModel();
                        BufferService.PreviousLiveDebugLedMode = BufferService.DeviceModel.DebugLedMode;
                    }

                    // An empty Path means the dialog was cancelled or the chosen path could not be
                    // split, and in either case nothing further happens.
                    FilePath logFolderPath = await locateLogFile();

                    if (!string.IsNullOrEmpty(logFolderPath.Path))
                    {
                        // Pausing comes before loading. Every failure branch below sets Paused
                        // back to false so live updates resume.
                        BufferService.Paused = true;

                        if (await BufferService.LoadData(logFolderPath))
                        {
                            // The log is loaded again after a 10 ms delay, and the mode changes to
                            // File only when both loads succeed. Either failure shows the same
                            // message.
                            await System.Threading.Tasks.Task.Delay(10);

                            if (await BufferService.LoadData(logFolderPath))
                            {
                                // Setting File mode also fires the Mode subscription's File case,
                                // which disables the debug LED and may stop injection playback.
                                await BufferService.SetPlaybackMode(PlayMode.File);
                                UpdatePlaybackModeProperties();
                                DataInjectionViewModel.UpdateSelectionData();
                                await this.BITControlPanelViewModel.RefreshSyncIdList();
                            }
                            else
                            {
                                BufferService.Paused = false;
                                commonDialog.ShowMessageBoxAsync("Failed to load log file. Log is of a  different device.", Resources.Services.WpfMessageBoxButton.OK, Resources.Services.WpfMessageBoxImage.Error)
                                    .DisposeWith(disposables)
                                    .Forget();
                            }
                        }
                        else
                        {
                            BufferService.Paused = false;
                            commonDialog.ShowMessageBoxAsync("Failed to load log file. Log is of a  different device.", Resources.Services.WpfMessageBoxButton.OK, Resources.Services.WpfMessageBoxImage.Error)
                                .DisposeWith(disposables)
                                .Forget();
                        }
                    }
                }
            }).DisposeWith(disposables);

            // Flips Paused first, because SetPlayMode chooses the target mode from the new Paused
            // value.
            TogglePauseAndPlayback = ReactiveCommand.CreateFromTask(async () =>
            {
                BufferService.Paused = !BufferService.Paused;
                await SetPlayMode();
            }).DisposeWith(disposables);

            // Frame stepping works only while paused. The decrease command passes the negated
            // step, so 3 becomes -3.
            IncreaseDisplayFrameIndex = ReactiveCommand.Create((int i) => { if (BufferService.Paused) BufferService.ChangeDisplayFrameIndex(i); }).DisposeWith(disposables);

            DecreaseDisplayFrameIndex = ReactiveCommand.Create((int i) => { if (BufferService.Paused) BufferService.ChangeDisplayFrameIndex(-i); }).DisposeWith(disposables);

            // The device model is saved before the buffered data.
            WriteCurrentBufferToFile = ReactiveCommand.CreateFromTask(async () =>
            {
                await BufferService.SaveDeviceModel(0);
                await BufferService.SaveData(false);
            }).DisposeWith(disposables);

            DeleteCurrentBuffer = ReactiveCommand.Create(() => BufferService.ClearData()).DisposeWith(disposables);

            // Every Mode change runs the matching case below. Several cases await device calls, so
            // the handler is an async void lambda, and the next emission does not wait for the
            // previous one to finish.
            this.WhenAnyValue(x => x.BufferService.Mode)
                .Subscribe(async x =>
                {
                    // Visible sensor properties are reset only when this tab is the one shown.
                    if (this.IsCurrentTab)
                    {
                        this.SensorCollection.ClearVisibleProperties(false);
                    }

                    switch (x)
                    {
                        case PlayMode.Buffer:
                            await this.ChangeDebugLedMode(DebugLedMode.Disabled);
                            UpdatePlaybackModeProperties();
                            LoadLogFileEnable = true;
                            await this.BITControlPanelViewModel.RefreshSyncIdList();
                            break;
                        case PlayMode.File:
                            await this.ChangeDebugLedMode(DebugLedMode.Disabled);
                            // Coming back to File from injection playback stops the playback and
                            // restores the debug LED mode saved when playback was entered.
                            if (BufferService.PreviousMode == PlayMode.AnglePlayback
                            || BufferService.PreviousMode == PlayMode.LEDPlayback
                            || BufferService.PreviousMode == PlayMode.PlaybackPaused)
                            {
                                await DataInjectionViewModel.StopPlayback.Execute(false);
                                this.BufferService.DeviceModel.DebugLedMode = this.BufferService.PreviousDebugLedMode;
                            }
                            LoadLogFileEnable = true;
                            break;
                        case PlayMode.AnglePlayback:
                            // The current mode is saved in PreviousDebugLedMode when playback is
                            // entered (not on resume from PlaybackPaused) before it is overridden,
                            // so the File case can restore it. AnglePlayback forces
                            // the mode to Disabled and LEDPlayback forces it to Enabled.
                            if (BufferService.PreviousMode != PlayMode.PlaybackPaused)
                                this.BufferService.PreviousDebugLedMode = this.BufferService.DeviceModel.DebugLedMode;
                            this.BufferService.DeviceModel.DebugLedMode = DebugLedMode.Disabled;
                            await this.ChangeDebugLedMode(this.BufferService.DeviceModel.DebugLedMode);
                            LoadLogFileEnable = false;
                            break;
                        case PlayMode.LEDPlayback:
                            if (BufferService.PreviousMode != PlayMode.PlaybackPaused)
                                this.BufferService.PreviousDebugLedMode = this.BufferService.DeviceModel.DebugLedMode;
                            this.BufferService.DeviceModel.DebugLedMode = DebugLedMode.Enabled;
                            await this.ChangeDebugLedMode(this.BufferService.DeviceModel.DebugLedMode);
                            LoadLogFileEnable = false;
                            break;
                        case PlayMode.PlaybackPaused:
                            LoadLogFileEnable = false;
                            break;
                        case PlayMode.Live:
                            DataInjectionViewModel.AllowAngleDataInjection = false;
                            DataInjectionViewModel.AllowLEDDataInjection = false;
                            // A PreviousMode equal to the enum default counts as the first entry
                            // into Live, and in that case the injection data is left alone. Any
                            // later return to Live clears it on the UI thread.
                            if (BufferService.PreviousMode != default(PlayMode))
                            {
                                await UIThreadHelper.RunAsync(() => InitializeAsync());
                            }
                            // Returning from File restores the live debug LED mode saved by
                            // LoadLogFile.
                            if (BufferService.PreviousMode == PlayMode.File)
                            {
                                this.BufferService.DeviceModel.DebugLedMode = this.BufferService.PreviousLiveDebugLedMode;
                                await this.ChangeDebugLedMode(this.BufferService.DeviceModel.DebugLedMode);
                            }
                            LoadLogFileEnable = true;
                            break;
                        default:
                            break;
                    }
                })
                .DisposeWith(disposables);

            // These run after the subscriptions above are in place. InitializeBooleans runs last
            // and overrides Zoomed as set by ScaleCommands.
            InitializeGUIObjects();
            CreateDataLayers();
            ScaleCommands();
            WindowChangeHandling();
            InitializePins();
            InitializeBooleans();
        }

        /// <summary>
        /// Runs on the thread pool. It sets the monitor's mode, copies each sensor's
        /// DebugLedToggleEnabled flag into the monitor's per-sensor toggles, stores those toggles
        /// in the device model and sends the toggle request. It returns false if there is no sensor
        /// list or if any step throws, and otherwise returns the device's acknowledgement.
        /// </summary>
        public async Task<bool> ChangeDebugLedMode(DebugLedMode debugLedMode)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    this.monitor.DebugLed.Mode = debugLedMode;
                    if (SensorCollection?.SensorList != null)
                    {
                        for (int i = 0; i < SensorCollection.SensorList.Count; i++)
                        {
                            // Index i is shared by the sensor list and the monitor's toggle
                            // collection, so that collection must hold at least as many entries as
                            // there are sensors; anything that throws here is caught and gives
                            // false.
                            this.monitor.DebugLed.SensorToggle[i] = SensorCollection.SensorList[i].DebugLedToggleEnabled ? DriverBool.True : DriverBool.False;
                        }

                        BufferService.DeviceModel.SensorsLedDebugFlags = this.monitor.DebugLed.SensorToggle;

                        //using request-reply format
                        var acknowledgeResult = await monitor.ToggleDebugLED.Execute();
                        return acknowledgeResult.Successful;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Chooses the target mode from Paused and from whether injection playback is enabled.
        /// Paused without playback goes to Buffer, paused playback goes to PlaybackPaused, unpaused
        /// playback goes back to BufferService.PreviousMode, and anything else goes to Live.
        /// </summary>
        private async Task<Unit> SetPlayMode()
        {
            await Task.Run(async () =>
            {
                if (BufferService.Paused && !DataInjectionViewModel.PlaybackModeEnabled)
                {
                    // The temporary device model is saved only when pausing from Live or from the
                    // enum default mode, not when re-entering Buffer from another mode.
                    if (BufferService.Mode == default(PlayMode) || BufferService.Mode == PlayMode.Live)
                    {
                        await SaveTempDeviceModel();
                    }
                    await BufferService.SetPlaybackMode(PlayMode.Buffer);
                }
                else if (DataInjectionViewModel.PlaybackModeEnabled)
                {
                    if (BufferService.Paused)
                    {
                        await BufferService.SetPlaybackMode(PlayMode.PlaybackPaused);
                        // The sync-id list is refreshed so the paused playback can be navigated by
                        // sync id.
                        UpdateListSyncId();
                    }
                    else
                    {
                        // Resuming re-enters BufferService.PreviousMode. The AnglePlayback and
                        // LEDPlayback cases do not overwrite PreviousDebugLedMode when
                        // PreviousMode is PlaybackPaused.
                        await BufferService.SetPlaybackMode(BufferService.PreviousMode);
                    }
                }
                else
                {
                    await BufferService.SetPlaybackMode(PlayMode.Live);
                }

            });

            return Unit.Default;
        }

        /// <summary>
        /// Graphics gets this instance and the host window, and the device subscription and the
        /// fullscreen command both call into it.
        /// </summary>
        private void CreateDataLayers()
        {
            Graphics = new GraphicsViewModel(this, hostWindow);
            Grid = new GridViewModel();
        }

        private void InitializeBooleans()
        {
            Zoomed = false;
            Fullscreen = false;
            SensorsOn = true;
            PinAdd = false;
            PinDelete = false;
            DragMoveCanvas = false;
            ScaleHandled = false;
            SettingsEnabled = false;
            AdvancedToolsEnabled = false;
        }

        public SensorModelCollection SensorCollection
        {
            get
            {
                return this.sensorCollection;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorCollection, value);
            }
        }

        public TouchShapeCollection TouchShapeCollection
        {
            get
            {
                return this.touchShapeCollection;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.touchShapeCollection, value);
            }
        }

        public GraphicsViewModel Graphics
        {
            get
            {
                return this.graphics;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.graphics, value);
            }
        }

        public VisualizationBufferService BufferService { get; private set; }

        /// <summary>
        /// Set once in CreateDataLayers. Unlike most properties here, its setter raises no change
        /// notification.
        /// </summary>
        public GridViewModel Grid
        {
            get
            {
                return this.grid;
            }
            set
            {
                this.grid = value;
            }
        }

        public ReactiveList<PinViewModel> PinList
        {
            get
            {
                return this.pinList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.pinList, value);
            }
        }

        /// <summary>
        /// A fixed value of 5.
        /// </summary>
        public int Margin { get { return 5; } }

        public string DisplayName { get; private set; }

        public PackIcon Icon { get; private set; }

        public string BufferErrorMessage
        {
            get
            {
                return this.bufferErrorMessage;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.bufferErrorMessage, value);
            }
        }

        public Brush Calibrated
        {
            get { return this.calibrated; }
            set { this.RaiseAndSetIfChanged(ref this.calibrated, value); }
        }

        public ulong CurrentSyncId
        {
            get { return this.currentSyncId; }
            set { this.RaiseAndSetIfChanged(ref this.currentSyncId, value); }
        }

        public PlayMode PlaybackModeIndicator
        {
            get { return this.playbackModeIndicator; }
            set { this.RaiseAndSetIfChanged(ref this.playbackModeIndicator, value); }
        }

        public bool FirmwareSupported
        {
            get { return firmwareSupported; }
            set { this.RaiseAndSetIfChanged(ref this.firmwareSupported, value); }
        }

        public bool UserInteractionDetected
        {
            get { return this.userInteractionDetected; }
            set { this.RaiseAndSetIfChanged(ref this.userInteractionDetected, value); }
        }

        public bool PauseButtonIsChecked
        {
            get { return this.pauseButtonIsChecked; }
            set { this.RaiseAndSetIfChanged(ref this.pauseButtonIsChecked, value); }
        }

        public double CurrentHeight
        {
            get { return this.currentHeight; }
            set { this.RaiseAndSetIfChanged(ref this.currentHeight, value); }
        }

        public double CurrentWidth
        {
            get { return this.currentWidth; }
            set { this.RaiseAndSetIfChanged(ref this.currentWidth, value); }
        }

        public double TransformCenterX
        {
            get { return this.transformCenterX; }
            set { this.RaiseAndSetIfChanged(ref this.transformCenterX, value); }
        }

        public double TransformCenterY
        {
            get { return this.transformCenterY; }
            set { this.RaiseAndSetIfChanged(ref this.transformCenterY, value); }
        }

        public double PrevTransformCenterX
        {
            get { return this.prevTransformCenterX; }
            set { this.RaiseAndSetIfChanged(ref this.prevTransformCenterX, value); }
        }

        public double PrevTransformCenterY
        {
            get { return this.prevTransformCenterY; }
            set { this.RaiseAndSetIfChanged(ref this.prevTransformCenterY, value); }
        }

        public double MousePosX
        {
            get { return this.mousePosX; }
            set { this.RaiseAndSetIfChanged(ref this.mousePosX, value); }
        }

        public double MousePosY
        {
            get { return this.mousePosY; }
            set { this.RaiseAndSetIfChanged(ref this.mousePosY, value); }
        }

        public double MouseX4096
        {
            get { return this.mouseX4096; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.mouseX4096, value);
            }
        }

        public double MouseY4096
        {
            get { return this.mouseY4096; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.mouseY4096, value);
            }
        }

        public double Scale
        {
            get { return this.scale; }
            set { this.RaiseAndSetIfChanged(ref this.scale, value); }
        }

        public double CounterScale
        {
            get { return this.counterScale; }
            set { this.RaiseAndSetIfChanged(ref this.counterScale, value); }
        }

        public bool SettingsEnabled
        {
            get { return this.settingsEnabled; }
            set { this.RaiseAndSetIfChanged(ref this.settingsEnabled, value); }
        }

        public bool Fullscreen
        {
            get { return this.fullscreen; }
            set { this.RaiseAndSetIfChanged(ref this.fullscreen, value); }
        }

        public bool Zoomed
        {
            get { return this.zoomed; }
            set { this.RaiseAndSetIfChanged(ref this.zoomed, value); }
        }

        public bool SensorsOn
        {
            get { return this.sensorsOn; }
            set { this.RaiseAndSetIfChanged(ref this.sensorsOn, value); }
        }

        public bool PinAdd
        {
            get { return this.pinAdd; }
            set { this.RaiseAndSetIfChanged(ref this.pinAdd, value); }
        }

        public bool PinDelete
        {
            get { return this.pinDelete; }
            set { this.RaiseAndSetIfChanged(ref this.pinDelete, value); }
        }

        public bool DragMoveCanvas
        {
            get { return this.dragMoveCanvas; }
            set { this.RaiseAndSetIfChanged(ref this.dragMoveCanvas, value); }
        }

        public ReactiveList<ulong> ListSyncId
        {
            get { return this.listSyncId; }
            set { this.RaiseAndSetIfChanged(ref this.listSyncId, value); }
        }

        /// <summary>
        /// Plain auto-properties: ScaleHandled is cleared by ResetScale, and IsCurrentTab decides
        /// whether a mode change resets the sensor collection's visible properties.
        /// </summary>
        public bool ScaleHandled { get; set; }
        public bool IsCurrentTab { get; set; }

        public bool AdvancedToolsEnabled
        {
            get { return this.advancedToolsEnabled; }
            set { this.RaiseAndSetIfChanged(ref this.advancedToolsEnabled, value); }
        }

        public DataInjectionTestViewModel DataInjectionViewModel { get; set; }

        public BlobDiagnosticsToolViewModel BlobDiagnosticsToolViewModel { get; set; }

        public bool LoadLogFileEnable
        {
            get { return this.loadLogFileEnable; }
            set { this.RaiseAndSetIfChanged(ref this.loadLogFileEnable, value); }
        }

        public ReactiveList<SensorViewModel> SensorList { get; set; }
        public ReactiveList<TouchShapeViewModel> TouchShapeList { get; set; }
        public ReactiveList<LedDataViewModel> LedDataList { get; set; }

        public ReactiveCommand<Unit, Unit> LoadLogFile { get; private set; }

        public ReactiveCommand<Unit, Unit> TogglePauseAndPlayback { get; private set; }

        public ReactiveCommand<Unit, Unit> DisplayNthFrame { get; protected set; }

        public ReactiveCommand<Unit, Unit> ResetScale { get; protected set; }

        public ReactiveCommand<Unit, Unit> ToggleFullscreen { get; protected set; }

        public ReactiveCommand<int, Unit> IncreaseDisplayFrameIndex { get; protected set; }

        public ReactiveCommand<int, Unit> DecreaseDisplayFrameIndex { get; protected set; }

        public ReactiveCommand<Unit, Unit> WriteCurrentBufferToFile { get; protected set; }

        public ReactiveCommand<Unit, Unit> DeleteCurrentBuffer { get; protected set; }

        public ReactiveCommand<Unit, Unit> EnterPlacePinMode { get; protected set; }
        public ReactiveCommand<Unit, Unit> EnterDeletePinMode { get; protected set; }
        public ReactiveCommand<Unit, Unit> ClearPinList { get; protected set; }

        public BITControlPanelViewModel BITControlPanelViewModel
        {
            get { return this.bitControlPanelViewModel; }
            set { this.RaiseAndSetIfChanged(ref this.bitControlPanelViewModel, value); }
        }

        public bool BITSupported
        {
            get { return this.bitSupported; }
            set { this.RaiseAndSetIfChanged(ref this.bitSupported, value); }
        }

        public ReactiveCommand<Unit, Unit> UserChangeDebugLedMode { get; private set; }
        public ReactiveCommand<Unit, Unit> UpdateUserInteractionDetected { get; private set; }

        /// <summary>
        /// Standard dispose pattern. The managed branch empties and nulls the three lists, then
        /// disposes the per-device group and the long-lived group. The disposed flag makes repeat
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    SensorList?.Clear();
                    LedDataList?.Clear();
                    TouchShapeList?.Clear();
                    SensorList = null;
                    LedDataList = null;
                    TouchShapeList = null;
                    dDisposables.Dispose();
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it only sets the disposed flag and touches no managed
        /// objects.
        /// </summary>
        ~VisualizationViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears both injection data sets and the selection count, then stops playback; it is
        /// called on the UI thread when returning to Live.
        /// </summary>
        private async Task InitializeAsync()
        {
            DataInjectionViewModel.AngleInjectionData.Clear();
            DataInjectionViewModel.LEDInjectionData.Clear();
            DataInjectionViewModel.NumSelected = 0;
            await DataInjectionViewModel.StopPlayback.Execute(false);
        }

        private void InitializeGUIObjects()
        {
            // DisplayName and Icon have private setters and are set only here.
            DisplayName = LocalizationProviderHelper.GetLocalizedValue<string>("Visualization");

            PackIcon icon = new PackIcon
            {
                Kind = PackIconKind.TouchscreenOutline
            };

            Icon = icon;
        }

        private void InitializePins()
        {
            PinList = new ReactiveList<PinViewModel>();

            // Each pin command toggles its own mode and turns the other off, so at most one of
            // PinAdd and PinDelete is true.
            EnterPlacePinMode = ReactiveCommand.Create(() => { PinAdd = !PinAdd; PinDelete = false; }).DisposeWith(disposables);
            EnterDeletePinMode = ReactiveCommand.Create(() => { PinDelete = !PinDelete; PinAdd = false; }).DisposeWith(disposables);
            // A new list instance is assigned rather than the old one being cleared, so PinList
            // raises a change notification for bindings.
            ClearPinList = ReactiveCommand.Create(() =>
            {
                PinList = new ReactiveList<PinViewModel>();
            }).DisposeWith(disposables);

            // These two subscriptions keep the two pin modes mutually exclusive even when the
            // properties are set directly rather than through the commands.
            this.WhenAnyValue(x => x.PinAdd).Subscribe(x => { if (x) PinDelete = false; }).DisposeWith(disposables);
            this.WhenAnyValue(x => x.PinDelete).Subscribe(y => { if (y) PinAdd = false; }).DisposeWith(disposables);
        }

        /// <summary>
        /// Called on each non-null device. The new collections and every subscription made here go
        /// into dDisposables, so the next device change tears them all down.
        /// </summary>
        private void InitializeTouchscreenDataObjects()
        {
            TouchShapeCollection = new TouchShapeCollection(BufferService).DisposeWith(dDisposables);

            SensorCollection = new SensorModelCollection(BufferService).DisposeWith(dDisposables);

            InitTouchShapeList(MAX_SHAPES);

            this.WhenAnyValue(x => x.SensorCollection.SensorListUpdating)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Sensor view models are built only when the collection's count matches the
                    // device model's camera count and is above zero; any other update is ignored.
                    if (SensorCollection.SensorList.Count == BufferService.DeviceModel.NumTotalCameras &&
                    SensorCollection.SensorList.Count > 0)
                    {
                        InitSensor(BufferService.DeviceModel.NumTotalCameras);

                        // The LED list is rebuilt only when it is missing or its size differs from
                        // a positive TotalNumLeds, so an unchanged LED count keeps the existing
                        // LED view models.
                        if (this.LedDataList == null || (this.LedDataList.Count != BufferService.DeviceModel.TotalNumLeds && BufferService.DeviceModel.TotalNumLeds > 0))
                        {
                            InitLedList(BufferService.DeviceModel.NumTotalCameras);
                        }
                    }
                })
                .DisposeWith(dDisposables);

            // The palette is created only for a positive camera count, so a zero count leaves the
            // previous palette in place.
            this.WhenAnyValue(x => x.BufferService.DeviceModel.NumTotalCameras)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (x > 0)
                    {
                        ColourScheme.CreatePalette(x);
                    }
                })
                .DisposeWith(dDisposables);

            // In Buffer or File mode, choosing a sync id moves BufferService.CurrentIndex to that
            // id's position in ListSyncId. For example, with ListSyncId [5, 9, 12], choosing 9
            // sets index 1. Ids that are not in the list are ignored.
            this.WhenAnyValue(x => x.CurrentSyncId)
                .Subscribe(x =>
                {
                    if (BufferService.Mode == PlayMode.Buffer || BufferService.Mode == PlayMode.File)
                    {
                        if (ListSyncId != null && ListSyncId.Contains(x))
                        {
                            BufferService.CurrentIndex = ListSyncId.IndexOf(x);
                        }
                    }
                })
                .DisposeWith(dDisposables);

            // Recomputes LedVisualLengthFactor from the LedMaxVisualLength in force at that
            // moment. With a length of 150 the factor is 0.15 normally and about 0.0366 with full
            // LED data in Advanced mode. A later window resize changes LedMaxVisualLength but does
            // not rerun this subscription.
            this.WhenAnyValue(x => x.BufferService.DeviceModel.FullLEDData, y => y.BufferService.DeviceModel.DebugLedMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(observer =>
                {
                    if (observer.Item1 && observer.Item2 == DebugLedMode.Advanced)
                    {
                        LedMaxVisualLengthScaleFactor = 4095;
                    }
                    else
                    {
                        LedMaxVisualLengthScaleFactor = 1000;
                    }
                    LedVisualLengthFactor = (LedMaxVisualLength / LedMaxVisualLengthScaleFactor);
                })
                .DisposeWith(dDisposables);
        }

        /// <summary>
        /// The build is skipped if the sensor collection is updating. It also stops mid-loop if an
        /// update starts, which leaves only the sensors added so far.
        /// </summary>
        private void InitSensor(int numSensors)
        {
            if (!this.SensorCollection.SensorListUpdating)
            {
                this.SensorList.Clear();
                for (int i = 0; i < numSensors; ++i)
                {
                    if (this.SensorCollection.SensorListUpdating)
                        break;
                    this.SensorList.Add(new SensorViewModel(i).DisposeWith(dDisposables));
                }
            }
        }

        /// <summary>
        /// Rebuilds exactly num shape view models, indexed 0 to num-1.
        /// </summary>
        private void InitTouchShapeList(int num)
        {
            this.TouchShapeList.Clear();
            for (int i = 0; i < num; ++i)
            {
                this.TouchShapeList.Add(new TouchShapeViewModel(i).DisposeWith(dDisposables));
            }
        }

        /// <summary>
        /// Sorts each LED into one of three zones by its global index, using TotalVertLeds as the
        /// size of both end zones. For example, with 100 LEDs and 30 vertical LEDs, indices 0-29 go
        /// to Zone1, 30-69 to Zone2 and 70-99 to Zone3.
        /// </summary>
        private void InitLedList(int numSensors)
        {
            this.LedDataList.Clear();

            for (int i = 0; i < BufferService.DeviceModel.TotalNumLeds; ++i)
            {
                LedBarZone ledZone;

                if (i < BufferService.DeviceModel.TotalVertLeds)
                {
                    ledZone = LedBarZone.Zone1;
                }
                else if (i >= BufferService.DeviceModel.TotalVertLeds && i < (BufferService.DeviceModel.TotalNumLeds - BufferService.DeviceModel.TotalVertLeds))
                {
                    ledZone = LedBarZone.Zone2;
                }
                else
                {
                    ledZone = LedBarZone.Zone3;
                }

                // globalLedIndex is the first global index of the LED's zone. In the example above
                // it is 0 for Zone1, 30 for Zone2 and 70 for Zone3.
                int globalLedIndex = 0;

                if (ledZone == LedBarZone.Zone1 || ledZone == LedBarZone.Zone3)
                {
                    if (ledZone == LedBarZone.Zone3)
                    {
                        globalLedIndex = BufferService.DeviceModel.TotalNumLeds - BufferService.DeviceModel.TotalVertLeds;
                    }
                }
                else
                {
                    globalLedIndex = BufferService.DeviceModel.TotalVertLeds;
                }
                // numSensors receives the camera count that the caller passes in.
                this.LedDataList.Add(new LedDataViewModel(i, ledZone, BufferService.DeviceModel.LEDOrientation, globalLedIndex, numSensors).DisposeWith(dDisposables));
            }
        }

        /// <summary>
        /// Scale starts at 1 before the subscription, so the first emission sets Zoomed to false
        /// and CounterScale to 1.
        /// </summary>
        private void ScaleCommands()
        {
            Scale = 1;
            this.WhenAnyValue(x => x.Scale)
                .Subscribe(x =>
                {
                    // Any scale other than exactly 1 counts as zoomed. CounterScale is the
                    // reciprocal, so a scale of 2 gives 0.5.
                    Zoomed = (x != 1) ? true : false;
                    CounterScale = 1 / Scale;
                })
                .DisposeWith(disposables);

            // Returns to the unzoomed state and clears ScaleHandled.
            ResetScale = ReactiveCommand.Create(() =>
            {
                Scale = 1;
                Zoomed = false;
                ScaleHandled = false;
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Copies each new height and width into the static screen values on the main thread, then
        /// rebuilds the grid.
        /// </summary>
        private void WindowChangeHandling()
        {
            this.WhenAnyValue(x => x.CurrentHeight, x => x.CurrentWidth)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    ScreenWidth = CurrentWidth;
                    ScreenHeight = CurrentHeight;

                    // For example, a 1200 by 900 view gives an aspect ratio of about 1.333 and a
                    // maximum LED length of min(200, 150) = 150.
                    WindowAspectRatio = ScreenWidth / ScreenHeight;
                    LedMaxVisualLength = Math.Min(this.CurrentWidth / 6.0, this.CurrentHeight / 6.0);

                    // Columns are derived from rows before the columns and rows are recreated.
                    Grid.ColumnsFromRows();

                    Grid.CreateColumns();
                    Grid.CreateRows();
                })
                .DisposeWith(disposables);

            // Fullscreen switching is handed to the graphics layer.
            ToggleFullscreen = ReactiveCommand.Create(() =>
            {
                Graphics.FullscreenToggle();
            }).DisposeWith(disposables);
        }
        /// <summary>
        /// Shows the open-file dialog on the UI thread, starting in the application's Logs folder,
        /// and splits the chosen path on backslashes into a folder and a file name. It returns
        /// empty strings if the dialog is cancelled or the split fails.
        /// </summary>
        private async Task<FilePath> locateLogFile()
        {
            var logPathIndex = 0;
            FilePath logPath = new FilePath { FileName = string.Empty, Path = string.Empty };

            await UIThreadHelper.RunAsync(async () =>
            {
                var appDir = System.IO.Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");
                var dialog = commonDialog.ShowOpenFileDialogAsync("Select Log Folder", "log file(LogData.json)|*LogData*.json", appDir);

                if ((await dialog).Success)
                {
                    try
                    {
                        string[] fileNames = (await dialog).FilePath.Split('\\');
                        logPathIndex = (await dialog).FilePath.IndexOf(fileNames[fileNames.Length - 1]);
                        logPath.FileName = fileNames[fileNames.Length - 1];
                        logPath.Path = (await dialog).FilePath.Substring(0, logPathIndex - 1);
                    }
                    catch
                    {
                        // An exception, such as Substring receiving a negative length, is caught
                        // here and reported, and logPath stays empty, so LoadLogFile does nothing
                        // more.
                        commonDialog.ShowMessageBoxAsync("Failed to read log folder", Resources.Services.WpfMessageBoxButton.OK, Resources.Services.WpfMessageBoxImage.Exclamation).DisposeWith(disposables).Forget();
                    }
                }
            }).DisposeWith(disposables);

            return logPath;
        }
        /// <summary>
        /// Runs on the thread pool. It copies each sensor's SensorDebugLedVisiblityEnabled flag
        /// into the device model's per-sensor debug flags, then saves the device model with
        /// argument 1.
        /// </summary>
        private async Task<Unit> SaveTempDeviceModel()
        {

            await Task.Run(async () =>
            {
                for (int i = 0; i < SensorList.Count; i++)
                {
                    // These flags come from SensorList, while ChangeDebugLedMode fills the same
                    // model field from the sensor collection's DebugLedToggleEnabled flags.
                    BufferService.DeviceModel.SensorsLedDebugFlags[i] = SensorList[i].SensorDebugLedVisiblityEnabled ? DriverBool.True : DriverBool.False;
                }

                await BufferService.SaveDeviceModel(1);
            });

            return Unit.Default;
        }
        /// <summary>
        /// Refreshes the sync-id list and the injection permissions after entering Buffer or File
        /// mode.
        /// </summary>
        private void UpdatePlaybackModeProperties()
        {
            UpdateListSyncId();

            // LED injection is allowed only when the debug LED mode is Enabled, and angle
            // injection is always allowed here. The Live case of the mode subscription turns both
            // off.
            if (BufferService.DeviceModel.DebugLedMode == DebugLedMode.Enabled)
            {
                DataInjectionViewModel.AllowLEDDataInjection = true;
            }
            else
            {
                DataInjectionViewModel.AllowLEDDataInjection = false;
            }

            DataInjectionViewModel.AllowAngleDataInjection = true;
            DataInjectionViewModel.UpdateSelectionData();

            // The configuration query is started and not awaited.
            DataInjectionViewModel.RequeryDataInjectionConfig().Forget();
        }
        /// <summary>
        /// Replaces ListSyncId with the buffer's list.
        /// </summary>
        private void UpdateListSyncId()
        {
            ListSyncId = BufferService.GetSyncIdList();

            // A null or empty list becomes a single 0 entry, so the list is never empty after this
            // call.
            if (ListSyncId == null || ListSyncId.Count <= 0)
            {
                ListSyncId = new ReactiveList<ulong>() { 0 };
            }
        }
    }
}
