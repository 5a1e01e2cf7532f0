/*
 * Acts as the dashboard's main window view model: it resolves the child tab view models from
 * Splat's locator, builds the tab list from the dashboard settings, and wires reactive
 * subscriptions that react to device changes, sensor status, initial configuration loading,
 * visualization and theme settings, and the selected tab. When the initial configuration finishes
 * loading, it re-requests device setup and, in command-line mode, runs firmware upgrade and
 * configuration steps, prints results and shuts the application down. Subscriptions live in two
 * CompositeDisposable sets: one for the shell's lifetime and one that is cleared on each device
 * change. The child view models must be resolved before the subscriptions that use them.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Configuration.ViewModels;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Extensions;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Test.ViewModels;
using SelbeVio.Dashboard.Upgrade.ViewModels;
using SelbeVio.Dashboard.Visualization.ViewModels;
using SelbeVio.Events;
using SelbeVio.Models;
using Splat;
using DiagnosticsViewModel = SelbeVio.Dashboard.Diagnostics.ViewModels.DiagnosticsViewModel;

namespace SelbeVio.Dashboard.ViewModels
{
	public partial class ShellViewModel : ReactiveObject, IEnableLogger, IDisposable
	{
		/// <summary>
		/// Every tab enabled in the dashboard settings, in a fixed order (Home, Diagnostics,
		/// Configuration, Test, Upgrade, Visualization); TabContents is a filtered view over it.
		/// </summary>
		private ReactiveList<ReactiveObject> tabList;
		private bool dialogHostIsOpen;
		private SnackbarMessageQueue snackbarMessageQueue = new SnackbarMessageQueue();

		private ReactiveObject currentTab;
		private string statusMessage = string.Empty;
		private bool debugFirmware;
		/// <summary>
		/// Holds subscriptions and child view models that live as long as the shell; disposed in
		/// Dispose.
		/// </summary>
		private readonly CompositeDisposable disposables = new CompositeDisposable();
		/// <summary>
		/// Holds subscriptions tied to the current device; cleared whenever Monitor.Device changes,
		/// so that a status stream from the previous device stops updating StatusMessage.
		/// </summary>
		private readonly CompositeDisposable deviceDisposables = new CompositeDisposable();
		private bool disposed;

		public ReactiveCommand<Unit, Unit> ChangeSerialNumber { get; protected set; }

		public ReactiveCommand<bool, Unit> ToggleLogging { get; private set; }

		public ReactiveCommand<Unit, Unit> OpenSettingsCommand { get; protected set; }

		public IReactiveDeviceMonitor Monitor { get; private set; }

		public AppSettingsViewModel AppSettings { get; private set; }

		public HomeViewModel Home { get; private set; }

		public DiagnosticsViewModel Diagnostics { get; private set; }

		public VisualizerViewModel DiagnosticsVisualizer { get; private set; }
		public StencilPopupViewModel StencilPopupViewModel { get; private set; }

		public ConfigurationViewModel Configuration { get; private set; }

		public TestViewModel Test { get; private set; }

		public UpgradeViewModel Upgrade { get; private set; }

		public VisualizationViewModel Visualization { get; private set; }

		public UISettingsViewModel UISettingsViewModel { get; private set; }

		public CommandLineSettings CommandOptions { get; private set; }

		public CommandLineService CommandLine { get; private set; }

		public ReactiveCommand<string, Unit> KeySelectCamera { get; protected set; }

		public string Version { get; set; }

		public bool DialogHostIsOpen
		{
			get => dialogHostIsOpen;
			set => this.RaiseAndSetIfChanged(ref dialogHostIsOpen, value);
		}

		public SnackbarMessageQueue SnackbarMessageQueue
		{
			get => snackbarMessageQueue;
			set => this.RaiseAndSetIfChanged(ref snackbarMessageQueue, value);
		}

		public IReactiveDerivedList<ReactiveObject> TabContents
		{
			get => tabContents;
			set => this.RaiseAndSetIfChanged(ref tabContents, value);
		}

		public ReactiveObject CurrentTab
		{
			get => currentTab;
			set => this.RaiseAndSetIfChanged(ref currentTab, value);
		}

		public string StatusMessage
		{
			get => statusMessage;
			set => this.RaiseAndSetIfChanged(ref statusMessage, value);
		}

		public bool DebugFirmware
		{
			get => debugFirmware;
			set => this.RaiseAndSetIfChanged(ref debugFirmware, value);
		}

		/// <summary>
		/// Steps run in order: child view models are resolved first because the subscriptions below
		/// read them, and WhenAnyValue emits the current value on subscribing, so several handlers
		/// already run once during construction.
		/// </summary>
		public ShellViewModel(IReactiveDeviceMonitor monitor, SelbeVioSettings settings, AppSettingsViewModel asvm,
			IHostWindowService hostWnd, DashboardSettings dashboardSettings)
		{
			Monitor = monitor;
			AppSettings = asvm;
			// View models chained with DisposeWith are disposed along with the shell;
			// StencilPopupViewModel and CommandLine are not added to the set.
			Diagnostics = Locator.Current.GetService<DiagnosticsViewModel>().DisposeWith(disposables);
			DiagnosticsVisualizer = Locator.Current.GetService<VisualizerViewModel>().DisposeWith(disposables);
			StencilPopupViewModel = Locator.Current.GetService<StencilPopupViewModel>();
			Configuration = Locator.Current.GetService<ConfigurationViewModel>().DisposeWith(disposables);
			Test = Locator.Current.GetService<TestViewModel>().DisposeWith(disposables);
			Upgrade = Locator.Current.GetService<UpgradeViewModel>().DisposeWith(disposables);
			Visualization = Locator.Current.GetService<VisualizationViewModel>().DisposeWith(disposables);
			CommandOptions = Locator.Current.GetService<CommandLineSettings>().DisposeWith(disposables);
			CommandLine = Locator.Current.GetService<CommandLineService>();
			Home = Locator.Current.GetService<HomeViewModel>().DisposeWith(disposables);

			tabList = new ReactiveList<ReactiveObject>();
			if (dashboardSettings.HomeTab.Enabled)
			{
				tabList.Add(Home);
			}

			if (dashboardSettings.Diagnostics.Enabled)
			{
				tabList.Add(Diagnostics);
			}

			if (dashboardSettings.Configuration.Enabled)
			{
				tabList.Add(Configuration);
			}

			if (dashboardSettings.Test.Enabled)
			{
				tabList.Add(Test);
			}

			if (dashboardSettings.Upgrade.Enabled)
			{
				tabList.Add(Upgrade);
			}

			if (dashboardSettings.Visualization.Enabled)
			{
				tabList.Add(Visualization);
			}

			// With change tracking on, property changes on the tab items are reported through the
			// list as well as adds and removes.
			tabList.ChangeTrackingEnabled = true;

            // Runs on the main thread for each device value, including null when the device goes
            // away, and resets the per-device UI state before subscribing to the new device.
            Monitor.WhenAnyValue(d => d.Device)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(d =>
                {
                    // CompositeDisposable.Clear disposes the previous device's subscriptions but
                    // leaves the set usable for the new ones added below.
                    deviceDisposables.Clear();
                    StatusMessage = string.Empty;
                    DiagnosticsVisualizer.PointerCount = 0;
                    if (DiagnosticsVisualizer.IsFullscreen)
                    {
                        DiagnosticsVisualizer.ToggleFullScreen();
                    }

                    DiagnosticsVisualizer.Clear.Execute().Subscribe();
                    // The Visualization tab is not kept selected across a device change; the user
                    // is moved to Diagnostics.
                    if (CurrentTab == Visualization)
                    {
                        CurrentTab = Diagnostics;
                    }

                    if (d != null)
                    {
                        Monitor.Device.SensorStatusObservable
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Where(s => s != null)
                            .Subscribe(s =>
                            {
                                // Ignores status from a device that is no longer the monitor's
                                // current one, matched by DevicePath; while Monitor.Device is null
                                // the status is still processed.
                                if (Monitor.Device != null && Monitor.Device.DevicePath != d.DevicePath)
                                {
                                    return;
                                }

                                // The first bar in an optimizing state sets the message and stops
                                // the loop; bars before it clear it. For bars [normal, RtDataCal]
                                // the message ends as OptimizationInProgress; with no bars it is
                                // left as it was.
                                foreach (var sensorBar in s.SensorBars)
                                {
                                    if (sensorBar.Status == SensorStatus.RtDataCal || sensorBar.Status == SensorStatus.UpdateSensor ||
                                        sensorBar.Status == SensorStatus.CarlibrationSensor)
                                    {
                                        StatusMessage = Resources.Translations.OptimizationInProgress;
                                        return;
                                    }

                                    StatusMessage = string.Empty;
                                }
                            }).DisposeWith(deviceDisposables);
                        Monitor.UpdateLastRequestSetupTime();
                    }
                }).DisposeWith(disposables);

			// The handler is async and runs each time LoadingInitialConfiguration changes; any
			// exception inside is caught and logged, since nothing awaits it.
			Configuration.WhenAnyValue(x => x.LoadingInitialConfiguration)
				.Subscribe(async x =>
				{
					try
					{
						// Runs only once loading has finished and no burn-in test is running.
						if (!x && !Test.BurnInTestVM.RunningBurnInTest)
						{
							// Makes at most two setup requests, each followed by a 5-second wait,
							// and only while a device is present and setup is not yet complete.
							for (int i = 0; i < 2; i++)
							{
								if (Monitor.Device != null && !Monitor.RequestSetupComplete)
								{
									await Monitor.RequestSetup.Execute();
									await Task.Delay(5000);
								}
							}

							if (Monitor.Device != null && Monitor.Device.Supports.DataVisualization)
							{
								await Visualization.BufferService.UpdateDebugLedMode();
							}

							if (Monitor.Device != null && Monitor.Device.Supports.DataInjection)
							{
								// These fixed values are written whenever the device supports data
								// injection.
								await Monitor.Device.WriteOutputPlaybackDataAsync(new OutputPlaybackData() { PlayIndex = 0xFF, PlaybackType = 0xFF });
							}

							// Command-line mode: prints detection status, optionally upgrades
							// firmware and applies a configuration file, then always shuts the
							// application down, whether or not the steps succeeded.
							if (CommandOptions.CommandLineMode)
							{
								if (Home.CurrentDevice == null && !CommandOptions.Quiet)
								{
									CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("DeviceNotDetected"));
								}
								else if (!CommandOptions.Quiet)
								{
									CommandLine.WriteToCommandLineAddedNewLine(
										LocalizationProviderHelper.GetFormattedText("CommandLine_DeviceDetected", Monitor.Device.Name,
											Monitor.Device.Version));
								}
								if (CommandOptions.UpdateFirmware)
								{
									CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_UpgradeInProgress"));
									var status = await Upgrade.CommandLineUpdate(CommandOptions.FirmwarePath);
									CommandLine.WriteToCommandLineAddedNewLine(status.Message);
								}

								// Applying a configuration file first checks it, then applies it
								// only if the check succeeded.
								if (CommandOptions.ApplyConfiguration)
								{
									// Takes the settings type at index 1 and casts it to
									// FileSettingsViewModel.
									var fileSettingsViewModel = asvm.SettingsTypes[1] as FileSettingsViewModel;

									// Output has three levels: Verbose prints whole lines plus
									// result messages, the default prints a line awaiting a
									// "...Successful" or "...Failed" suffix, and Quiet prints
									// nothing here.
									if (CommandOptions.Verbose)
									{
										CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_LoadingConfigurationFile"));
									}
									else if (!CommandOptions.Quiet)
									{
										CommandLine.WriteToCommandLineWaitForAppend(LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_LoadingConfigurationFile"));
									}

									var result = await fileSettingsViewModel.CheckConfigurationFromFile(CommandOptions.ConfigurationPath);

									if (!CommandOptions.Quiet && !CommandOptions.Verbose)
									{
										if (result.Successful)
                                        {
                                            CommandLine.WriteToCommandLineAddedNewLine("..." + LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_Successful"));
                                        }
										else
                                        {
                                            CommandLine.WriteToCommandLineAddedNewLine("..." + LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_Failed"));
                                        }   
									}
									if (CommandOptions.Verbose && !string.IsNullOrEmpty(result.Message))
									{
										CommandLine.WriteToCommandLineAddedNewLine(result.Message);
									}

									if (CommandOptions.Verbose)
									{
										CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_ApplyingConfigurationFile"));
									}
									else if (!CommandOptions.Quiet)
									{
										CommandLine.WriteToCommandLineWaitForAppend(LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_ApplyingConfigurationFile"));
									}
									// A failed check skips the apply and passes on the check's
									// message as a failed result.
									var res = result.Successful ? await fileSettingsViewModel.ApplyConfigurationFromFile(CommandOptions.ConfigurationPath) : new CommandLineResult(false, result.Message);
 
                                    if (!CommandOptions.Quiet && !CommandOptions.Verbose)
                                    {
                                        if (res.Successful)
                                            CommandLine.WriteToCommandLineAddedNewLine("..." + LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_Successful"));
                                        else
                                            CommandLine.WriteToCommandLineAddedNewLine("..." + LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_Failed"));
                                    }
                                    if (CommandOptions.Verbose && !string.IsNullOrEmpty(res.Message))
                                    {
                                        CommandLine.WriteToCommandLineAddedNewLine(res.Message);
                                    }
                                    
                                    // This final outcome line is printed even in Quiet mode.
                                    if (res.Successful)
                                    {
                                        CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("LoadConfigurationFileSuccess"));
                                    }
                                    else
                                    {
                                        CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("LoadConfigurationFileFailed"));
                                    }
								}

								if (!CommandOptions.Quiet)
								{
									CommandLine.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_ShuttingDown"));
								}
								Application.Current.Shutdown();
							}
						}
					}
					catch (Exception e)
					{
						this.Log().Error("ShellViewModel. Exception {0}", e.Message);
					}
				}).DisposeWith(disposables);

			// Rebuilds TabContents whenever ShowVisualization changes.
			dashboardSettings.WhenAnyValue(x => x.ShowVisualization)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					// The non-short-circuit | keeps every non-visualization tab and keeps
					// Visualization only when x is true; with x false, the Visualization tab is
					// left out.
					TabContents = tabList.CreateDerivedCollection(y => y, y => !(y is VisualizationViewModel) | x);
				})
				.DisposeWith(disposables);

			// DebugFirmware is true only when the DebugMode bit is set in CompilerOptions.
			settings.WhenAnyValue(x => x.CompilerOptions)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x => { DebugFirmware = (x & CompilerState.DebugMode) == CompilerState.DebugMode; })
				.DisposeWith(disposables);

			// ReactiveCommand.Execute returns an observable that does nothing until subscribed,
			// hence the trailing Subscribe here and in the other Clear calls.
			StencilPopupViewModel.WhenAnyValue(s => s.CurrentStencil).Subscribe(s =>
			{
				DiagnosticsVisualizer.Clear.Execute().Subscribe();
			}).DisposeWith(disposables);

			dashboardSettings.WhenAnyValue(s => s.AppTheme).Subscribe(s =>
			{
				DiagnosticsVisualizer.Clear.Execute().Subscribe();
			}).DisposeWith(disposables);


			var first = dashboardSettings.FirstView;

			// With more than one device listed, Home is shown whatever FirstView says.
			if (Home.Devices.Count > 1)
			{
				CurrentTab = Home;
			}
			else
			{
				switch (first)
				{
					case "Home": CurrentTab = Home; break;
					case "Configuration": CurrentTab = Configuration; break;
					case "Test": CurrentTab = Test; break;
					case "Upgrade": CurrentTab = Upgrade; break;
					// Any other name, including "Visualization" or an empty value, opens
					// Diagnostics.
					default: CurrentTab = Diagnostics; break;
				}
			}

			var installedVer = Assembly.GetEntryAssembly().GetName().Version;
			Version = $"{installedVer.Major}.{installedVer.Minor}.{installedVer.Build}";

			// Each string published on the message bus is shown as a snackbar message; the enqueue
			// runs on a separate task, not on the publishing thread.
			MessageBus.Current.Listen<string>()
					.Subscribe(message =>
					{
						Task.Factory.StartNew(() =>
						{
							snackbarMessageQueue.Enqueue(message, "OKEY", null);
						});
					}).DisposeWith(disposables);

			// Each execution flips the dialog host between open and closed.
			OpenSettingsCommand = ReactiveCommand.Create(() =>
			{
				DialogHostIsOpen = !DialogHostIsOpen;
			}).DisposeWith(disposables);

			// The serial number command can run only while the monitor reports a device.
			var canChangeSerialNumber = monitor.DeviceObservable.Select(device => device != null).ObserveOn(RxApp.MainThreadScheduler);
			ChangeSerialNumber = ReactiveCommand.CreateFromTask(async () =>
			{
				// The device is captured before the dialog opens, and the write below goes to this
				// captured device.
				var device = Monitor.Device;
				using (var serialNumberViewModel = new SerialNumberViewModel())
				{
					var serialNumberStatus = await device.GetSerialNumberAsync();
					if (serialNumberStatus.Successful)
					{
						serialNumberViewModel.SerialNumber = serialNumberStatus.Data;
					}

					// The dialog border and glow are white for the "Dark" theme and black for any
					// other theme.
					await hostWnd.ShowDialogAsync(new HostWindowSettings()
					{
						ShowIconOnTitleBar = false,
						ShowTitleBar = false,
						ShowCloseButton = false,
						ShowMinButton = false,
						ShowMaxRestoreButton = false,
						NonActiveBorderBrush = dashboardSettings.AppTheme == "Dark" ? Brushes.White : Brushes.Black,
						NonActiveGlowBrush = dashboardSettings.AppTheme == "Dark" ? Brushes.White : Brushes.Black
					}, serialNumberViewModel);

					// Writes only if the dialog was confirmed and a device is still present; an
					// empty entry is written as an empty string.
					if (serialNumberViewModel.DialogResult && Monitor.Device != null)
					{
						if (serialNumberViewModel.SerialNumber != string.Empty)
						{
							await device.SetSerialNumberAsync(serialNumberViewModel.SerialNumber);
						}
						else
						{
							await device.SetSerialNumberAsync(string.Empty);
						}
					}
				}
			}, canChangeSerialNumber).DisposeWith(disposables);

			// Each execution flips Monitor.LogOn; the bool argument does not affect the result.
			ToggleLogging = ReactiveCommand.Create((bool x) =>
			{
				Monitor.LogOn = !Monitor.LogOn;
			}).DisposeWith(disposables);

			// Whenever the frame is flipped or the LED bar orientation is counter-clockwise, setup
			// data is requested again; the returned task is not awaited.
			monitor.WhenAnyValue(x => x.DeviceConfiguration.FrameFlipped, y => y.DeviceConfiguration.LedBarOrientation)
				.Subscribe(observer =>
				{
					if (observer.Item1 || observer.Item2 == LedBarOrientation.CounterClockwise)
					{
						monitor.Device.RequestSetupDataAsync().Forget();
					}
				}).DisposeWith(disposables);

			// Keeps the IsCurrentTab flags of Visualization and Diagnostics in step with
			// CurrentTab; at most one of them is true.
			this.WhenAnyValue(t => t.CurrentTab)
				.Subscribe(t =>
				{
					if (t == Visualization)
					{
						this.Visualization.IsCurrentTab = true;
					}
					else
					{
						this.Visualization.IsCurrentTab = false;
					}

					if (t == Diagnostics)
					{
						this.Diagnostics.IsCurrentTab = true;
					}
					else
					{
						this.Diagnostics.IsCurrentTab = false;
					}
				})
				.DisposeWith(disposables);

			// Configuration loading is skipped for as long as a burn-in test is running.
			this.WhenAnyValue(t => t.Test.BurnInTestVM.RunningBurnInTest)
				.Subscribe(t =>
				{
					if (t)
					{
						this.Configuration.SkipLoad = true;
					}
					else
					{
						Configuration.SkipLoad = false;
					}
				})
				.DisposeWith(disposables);

			// Camera selection by key takes effect only while Diagnostics is the current tab;
			// otherwise the key is ignored.
			KeySelectCamera = ReactiveCommand.Create((string key) =>
			{
				if (Diagnostics.IsCurrentTab)
				{
					monitor.DeviceConfiguration.SelectCamera(key);
				}
			});
		}

		/// <summary>
		/// The disposed flag turns repeated calls into no-ops. With disposing true, it empties the
		/// tab list, drops the child view model references, then disposes the per-device
		/// subscriptions before the shell's own set, which also disposes the child view models
		/// added to it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					tabList.Clear();
					Home = null;
					Diagnostics = null;
					Configuration = null;
					Test = null;
					Upgrade = null;
					Visualization = null;
					deviceDisposables.Dispose();
					disposables.Dispose();
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Runs the managed cleanup path of Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}
	}
}
