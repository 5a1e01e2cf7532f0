/*
 * Sets up the Splat service locator for the WPF dashboard and handles its start, crash and exit
 * paths. The constructor registers command-line and dashboard settings. Register then adds views,
 * services, logging, a default settings file, the device data and firmware-update services, and
 * view models. Most view models are lazy singletons that look up their dependencies in the locator
 * the first time they are requested. OnStartup must run after Register: it hooks the global
 * exception handlers, and those route every error to DisplayException, which resolves the crash
 * report service and the logger. OnExit closes the device data service, stops logging, unhooks the
 * handlers and kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using NLog;
using NLog.Targets;
using ReactiveUI;
using Splat;
using SelbeVio.Dashboard.Configuration.ViewModels;
using SelbeVio.Dashboard.Configuration.Views;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Diagnostics.Views;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Services;
using SelbeVio.Dashboard.Test;
using SelbeVio.Dashboard.Test.ViewModels;
using SelbeVio.Dashboard.Test.Views;
using SelbeVio.Dashboard.Upgrade.ViewModels;
using SelbeVio.Dashboard.ViewModels;
using SelbeVio.Dashboard.Views;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Dashboard.Visualization.ViewModels;
using SelbeVio.Dashboard.Visualization.Views;
using SelbeVio.Services;
using SelbeVio.Upgrade;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SelbeVio.Dashboard
{
	/// <summary>
	/// Also acts as the application's IScreen. Register puts this instance in the locator, so view
	/// models that resolve IScreen navigate through this object's Router.
	/// </summary>
	public class Bootstrapper : IEnableLogger, IScreen
	{
		/// <summary>
		/// Created once in Initialize. The same object is registered as a constant, so the
		/// Test.TimeoutSeconds and MediaFolder values read in Register come from the instance that
		/// every consumer resolves.
		/// </summary>
		private DashboardSettings dashboardSettings;

		public RoutingState Router { get; } = new RoutingState();

		/// <summary>
		/// Runs Initialize at once, so both settings registrations exist before Register or any
		/// view model needs them.
		/// </summary>
		public Bootstrapper( IList<string> commandLineArgs )
		{
		    Initialize( commandLineArgs );
		}

		private void Initialize( IList<string> commandLineArgs )
		{
			// Lazy: the captured argument list is parsed only when CommandLineSettings is first
			// resolved, not during construction.
			Locator.CurrentMutable.RegisterLazySingleton(() => CreateCommandLineSettings( commandLineArgs ), typeof( CommandLineSettings ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new CommandLineService(), typeof( CommandLineService ) );

            this.dashboardSettings = new DashboardSettings();
            // The instance goes through DashboardSettingsExtensions.Update before it is
            // registered, so later resolutions return the object that call has already handled.
            DashboardSettingsExtensions.Update(this.dashboardSettings);

            Locator.CurrentMutable.RegisterConstant(this.dashboardSettings, typeof(DashboardSettings));
        }

        public void Register()
        {
            // Every view of the program and the Test tab that ViewModelViewHost and HostWindowService
            // find by view model type; the registrations below replace them where they differ.
            Locator.CurrentMutable.RegisterViewsForViewModels( typeof( Bootstrapper ).Assembly );
            Locator.CurrentMutable.RegisterViewsForViewModels( typeof( TestView ).Assembly );

            // Built only when first resolved, which normally happens inside DisplayException. It
            // attaches the same log file that ConfigureLogging writes to.
            Locator.CurrentMutable.RegisterLazySingleton(() => new CrashReportService
            {
                Email = new CrashReportEmail
                {
                    From = new CrashReportEmailAddress( "crashinfo@vendor.example", "SelbeVio Dashboard" ),
                    To = new CrashReportEmailAddress( "techsupport@vendor.example", "Vendor Technical Support" ),
                    Subject = "Error Report"
                },
                LogFile = AppInfo.LogFilePath
            }, typeof( ICrashReportService ) );
            Locator.CurrentMutable.RegisterLazySingleton(() => new StandardMessageBoxService(), typeof( IStandardMessageBoxService ));
            Locator.CurrentMutable.RegisterLazySingleton(() => new CustomMessageBoxService(), typeof( ICustomMessageBoxService ) );
            Locator.CurrentMutable.RegisterLazySingleton(() => new DialogHostService(), typeof( IDialogHostService ) );
            // These two views are lazy singletons, so the view model type keeps one view instance
            // rather than getting a new one each time.
            Locator.CurrentMutable.RegisterLazySingleton(() => new Upgrade.Views.UpgradeSelectDevicesView(), typeof( IViewFor<Upgrade.ViewModels.UpgradeSelectDevicesViewModel> ) );
            Locator.CurrentMutable.RegisterLazySingleton(() => new Diagnostics.Views.StencilPopupView(), typeof(IViewFor<Diagnostics.ViewModels.StencilPopupViewModel>));

			// Called before any view model is created, so their log calls reach the file target.
			ConfigureLogging();

            string dashboardSettingsPath = Path.Combine( AppInfo.ApplicationDirectoryPath, "DashboardSettings.json" );

            // The default RootObject is written, indented, only when the file is missing; an
            // existing file is never overwritten.
            if ( !File.Exists( dashboardSettingsPath ) )
			{
				var serializer = new JsonSerializer();
				serializer.Formatting = Formatting.Indented;
				using ( StreamWriter writer = File.CreateText( dashboardSettingsPath ) )
				{
					serializer.Serialize( writer, new RootObject() );
				}
			}
            
            // Opened eagerly with the configured timeout and media folder. The Successful flag of
            // the open result is captured by the ReactiveDeviceMonitor factory further down.
            var deviceDataService = new DeviceDataService(this.dashboardSettings.Test.TimeoutSeconds);
            var defaultMediaResult = deviceDataService.Open(this.dashboardSettings.MediaFolder);

            Locator.CurrentMutable.RegisterConstant(deviceDataService, typeof(IDeviceDataService));
            
			var selbeVioService = new SelbeVioService( new Helpers.SelbeVioFocus() );
			// The callback tells the DFU service how many slaves a device has by counting the
			// sensor bars in its stored configuration. For example, a configuration with 3 sensor
			// bars gives a result of 3. Null Data or SensorBars gives 0. A failed lookup is logged
			// and returns the parameterless result.
			var selbeVioDeviceDfu = new SelbeVioDeviceDFU(selbeVioService, async device =>
			{
                var configurationResult = await deviceDataService.GetDeviceConfigurationAsync(device, new SelbeVioVersion(999.99));

                if (configurationResult.Successful)
                {
                    return new GetNumberOfSlavesFromMediaAsyncResult(configurationResult.Data?.SensorBars?.Count ?? 0);
                }

                LogHost.Log(this).Error($"Could not load device configuration for {device} [State={configurationResult.State}]");

                return new GetNumberOfSlavesFromMediaAsyncResult();
            });

            // Unlike the lazy registrations, these instances already exist, so every later
            // resolution returns exactly these objects.
            Locator.CurrentMutable.RegisterConstant(selbeVioService, typeof( ISelbeVioService ));
            Locator.CurrentMutable.RegisterConstant(selbeVioDeviceDfu, typeof( ISelbeVioDeviceDFU ));

			Locator.CurrentMutable.RegisterConstant(new SelbeVioSettings(), typeof(SelbeVioSettings));
			Locator.CurrentMutable.RegisterConstant(new CommonDialogService(), typeof( ICommonDialogService ) );
            Locator.CurrentMutable.RegisterConstant(new HostWindowService(), typeof(IHostWindowService) );
			Locator.CurrentMutable.RegisterConstant(new SelbeVio.Dashboard.Upgrade.Services.UpgradeSelectDevicesService(), typeof( SelbeVio.Dashboard.Upgrade.Services.IUpgradeSelectDevicesService ) );
            Locator.CurrentMutable.RegisterConstant( this, typeof( IScreen ) );

			// Register (not a lazy singleton) calls the factory on every resolution, so each
			// navigation gets a fresh view. The lazy-singleton views in this block keep one
			// instance and its state.
			Locator.CurrentMutable.Register( () => new ConfigurationProfilesView(), typeof( IViewFor<ConfigurationProfilesViewModel> ) );
			Locator.CurrentMutable.Register( () => new DeviceSettingsView(), typeof( IViewFor<DeviceSettingsViewModel> ) );
			Locator.CurrentMutable.Register( () => new FileSettingsView(), typeof( IViewFor<FileSettingsViewModel> ) );
			Locator.CurrentMutable.Register( () => new UISettingsView(), typeof( IViewFor<UISettingsViewModel> ) );
			Locator.CurrentMutable.Register( () => new XMLConverterView(), typeof( IViewFor<XMLConverterViewModel> ) );
			Locator.CurrentMutable.Register( () => new VisualizerView(), typeof( IViewFor<VisualizerViewModel> ) );
			Locator.CurrentMutable.RegisterLazySingleton( () => new VisualizationView(), typeof( IViewFor<VisualizationViewModel> ) );
            Locator.CurrentMutable.RegisterLazySingleton(() => new GraphicsView(), typeof(IViewFor<GraphicsViewModel>));
			Locator.CurrentMutable.Register( () => new CalibrateStylusView(), typeof( IViewFor<CalibrateStylusViewModel> ) );
			Locator.CurrentMutable.Register( () => new CalibrateView(), typeof( IViewFor<CalibrateViewModel> ) );
			Locator.CurrentMutable.Register( () => new GeometryView(), typeof( IViewFor<GeometryViewModel> ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new DataInjectionTestView(), typeof( IViewFor<DataInjectionTestViewModel> ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new BlobDiagnosticsToolView(), typeof( IViewFor<BlobDiagnosticsToolViewModel> ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new BITControlPanelView(), typeof( IViewFor<BITControlPanelViewModel> ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new BurnInTestView(), typeof( IViewFor<BurnInTestViewModel> ) );

			// The factory calls run on first request, not here. A dependency only has to be
			// registered before the first time one of these types is resolved, not before this
			// line.
			Locator.CurrentMutable.RegisterLazySingleton(() => new AppSettingsViewModel(Locator.Current.GetService<DashboardSettings>()), typeof(AppSettingsViewModel));
			Locator.CurrentMutable.RegisterLazySingleton(() => new HomeViewModel(Locator.Current.GetService<ISelbeVioService>(), Locator.Current.GetService<DashboardSettings>()), typeof( HomeViewModel ) );
			// Not a singleton registration itself: each lookup of ISelbeVioSelection returns the
			// HomeViewModel singleton.
			Locator.CurrentMutable.Register(() => Locator.Current.GetService<HomeViewModel>(), typeof( ISelbeVioSelection ) );
            Locator.CurrentMutable.RegisterLazySingleton(() => new ScreenUnitConverter(), typeof( IScreenUnitConverter ));
			// defaultMediaResult.Successful is the value from opening the media folder earlier in
			// Register. It is fixed for the monitor's lifetime.
			Locator.CurrentMutable.RegisterLazySingleton(() => new ReactiveDeviceMonitor(Locator.Current.GetService<HomeViewModel>(), Locator.Current.GetService<IDeviceDataService>(), Locator.Current.GetService<IScreenUnitConverter>(), defaultMediaResult.Successful), typeof( IReactiveDeviceMonitor ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new VisualizerViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<DashboardSettings>()), typeof(VisualizerViewModel));
			Locator.CurrentMutable.RegisterLazySingleton(() => new ConfigurationViewModel(Locator.Current.GetService<ISelbeVioService>(), Locator.Current.GetService<ISelbeVioDeviceDFU>(), Locator.Current.GetService<HomeViewModel>(), Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IScreenUnitConverter>(), Locator.Current.GetService<SelbeVioSettings>(), Locator.Current.GetService<DashboardSettings>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<ICommonDialogService>()), typeof( ConfigurationViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new VisualizationViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IHostWindowService>()), typeof( VisualizationViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new DiagnosticsViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<VisualizerViewModel>()), typeof( DiagnosticsViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new VersionTestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<ICommonDialogService>()), typeof( VersionTestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new ConfigurationTestViewModel(Locator.Current.GetService<ISelbeVioService>(), Locator.Current.GetService<HomeViewModel>(), Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<SelbeVioSettings>(), Locator.Current.GetService<ICommonDialogService>()), typeof( ConfigurationTestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new VisibilityTestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<DashboardSettings>(), Locator.Current.GetService<ICommonDialogService>()), typeof( VisibilityTestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new TapTestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<ICommonDialogService>()), typeof( TapTestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new DrawTestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<ICommonDialogService>()), typeof( DrawTestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new TestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<ICommonDialogService>()), typeof( TestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new UpgradeViewModel(Locator.Current.GetService<ISelbeVioService>(), Locator.Current.GetService<ISelbeVioDeviceDFU>(), Locator.Current.GetService<HomeViewModel>(), Locator.Current.GetService<ICommonDialogService>(), Locator.Current.GetService<Upgrade.Services.IUpgradeSelectDevicesService>()), typeof( UpgradeViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new ShellViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<SelbeVioSettings>(), Locator.Current.GetService<AppSettingsViewModel>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<DashboardSettings>()), typeof( ShellViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new VisualizationBufferService(Locator.Current.GetService<IReactiveDeviceMonitor>()), typeof( VisualizationBufferService ) );
			// Uses the generic overload, so the contract type is the lambda's return type
			// (StencilPopupViewModel, and CalibrateStylusViewModel on the next line).
			Locator.CurrentMutable.RegisterLazySingleton( () => new StencilPopupViewModel() );
			Locator.CurrentMutable.RegisterLazySingleton( () => new CalibrateStylusViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<IScreenUnitConverter>(), Locator.Current.GetService<IHostWindowService>(), Locator.Current.GetService<ICommonDialogService>()) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new DataInjectionTestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<ICommonDialogService>()), typeof( DataInjectionTestViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new BlobDiagnosticsToolViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>()), typeof( BlobDiagnosticsToolViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new BITControlPanelViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<VisualizationBufferService>(), Locator.Current.GetService<SelbeVioSettings>()), typeof( BITControlPanelViewModel ) );
			Locator.CurrentMutable.RegisterLazySingleton(() => new BurnInTestViewModel(Locator.Current.GetService<IReactiveDeviceMonitor>(), Locator.Current.GetService<ISelbeVioService>(), Locator.Current.GetService<HomeViewModel>(), Locator.Current.GetService<DashboardSettings>()), typeof( BurnInTestViewModel ) );
		}

		/// <summary>
		/// Creates a new CommandLineSettings and parses the arguments into it. Called only by the
		/// lazy factory in Initialize.
		/// </summary>
		private static CommandLineSettings CreateCommandLineSettings(IList<string> commandLineArgs)
		{
			var commandLine = new CommandLineSettings();
			commandLine.ParseArguments( commandLineArgs );

			return commandLine;
		}

		/// <summary>
		/// Directory of the executing assembly's file location.
		/// </summary>
		private static string GetApplicationPath()
		{
			return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
		}

		/// <summary>
		/// Replaces the whole NLog configuration with a single file target. The rule "*" sends Info
		/// and above from every logger to that file.
		/// </summary>
		private void ConfigureLogging()
		{
		    var loggingConfiguration = new NLog.Config.LoggingConfiguration();

            var fileTarget = new FileTarget
            {
                FileName = AppInfo.LogFilePath,
                Layout = "${longdate}|${level}|${message} ${exception:format=ToString,StackTrace}",
                ArchiveAboveSize = 2*1024*1024,
                ArchiveNumbering = ArchiveNumberingMode.Sequence
            };

			loggingConfiguration.LoggingRules.Add( new NLog.Config.LoggingRule("*", NLog.LogLevel.Info, fileTarget) );

			LogManager.Configuration = loggingConfiguration;

			// Makes Splat's LogHost.Log calls write through NLog, and so into the file configured
			// above.
			Locator.CurrentMutable.RegisterConstant( new NLogLogger( LogManager.GetCurrentClassLogger() ), typeof(Splat.ILogger) );
		}

		/// <summary>
		/// Needs Application.Current and a completed Register, because the handlers hooked here
		/// resolve the crash report service and the logger.
		/// </summary>
		public async void OnStartup()
		{
			LogHost.Log(this).Info("SelbeVio Dashboard is starting...");
			LogHost.Log(this).Info("******************************");
			LogHost.Log(this).Info("**         Dashboard        **");
			LogHost.Log(this).Info("******************************");
			LogHost.Log(this).Info($"Application version: {Assembly.GetExecutingAssembly().GetName().Version}");
			LogHost.Log(this).Info($"OS Version: {Environment.OSVersion.VersionString}");
			LogHost.Log(this).Info($"Current culture: {CultureInfo.InstalledUICulture.Name}");

			// Errors from ReactiveUI pipelines that have no error handler go to the crash report
			// path through DisplayException2.
			RxApp.DefaultExceptionHandler = Observer.Create<Exception>(e => DisplayException2(e));
			// Three separate hooks cover dispatcher-thread exceptions, exceptions on any thread
			// that reach the AppDomain, and faulted tasks whose exceptions were never observed.
			Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
			SplashScreenService.ShowText(LocalizationProviderHelper.GetLocalizedValue<string>( "LoadingSettings" ));
			LogHost.Log(this).Info("Init browser settings");
            await Task.Delay( TimeSpan.Zero );
		}

		/// <summary>
		/// Copies an embedded manifest resource to a file. When the resource name is not found,
		/// nothing is created. FileMode.Create overwrites an existing file.
		/// </summary>
		private void WriteResourceToFile( string resourceName, string fileName )
		{
			using ( var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName ) )
			{
				if ( resource != null )
				{
					using ( var file = new FileStream( fileName, FileMode.Create, FileAccess.Write ) )
					{
						if ( file != null )
						{
							resource.CopyTo( file );
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters: the device data service is closed while the locator is still intact (the
		/// null-conditional covers it being unregistered). Logging stops before the handlers are
		/// removed. Kill ends the process, so nothing after it runs and no remaining shutdown code
		/// gets a chance to run.
		/// </summary>
		public void OnExit()
		{
            var deviceDataService = Locator.Current.GetService<IDeviceDataService>();
            deviceDataService?.Close();

			LogHost.Log(this).Info("Starting SelbeVio Dashboard shutdown");

            // Any exception from stopping NLog is swallowed, so the handlers are still unhooked
            // and the process is still killed.
            try
            {
                LogManager.Shutdown();
                LogHost.Log(this).Info("Shutdown finished");
            }
            catch
            {
                
            }

			Application.Current.DispatcherUnhandledException -= OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
			TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;

            Process.GetCurrentProcess().Kill();
		}

		/// <summary>
		/// SetObserved marks the task exception as observed, so the runtime does not escalate it;
		/// the crash report is then shown.
		/// </summary>
		private async void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			e.SetObserved();
            await DisplayException(e.Exception);
		}

		private async void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking it handled stops WPF's default handling, which would end the application, so
			// the crash report dialog can be shown first.
			e.Handled = true;
		    await DisplayException(e.Exception);
        }

		/// <summary>
		/// ExceptionObject is typed as object, so it is cast with as. A non-Exception object
		/// arrives here as null.
		/// </summary>
		public async void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
            await DisplayException(e.ExceptionObject as Exception);
        }

		/// <summary>
		/// Runs on the UI thread through UIThreadHelper, because it hides the main window and
		/// closes the splash screen. The fatal entry is logged only when no debugger is attached.
		/// The crash report is then awaited with CrashReportCloseType.Application.
		/// </summary>
		public async Task DisplayException(Exception e)
		{
            await UIThreadHelper.RunAsync( async () =>
            {
                LogHost.Log(this).Error("DefaultExceptionHandler: " + e.Message);
                LogHost.Log(this).Error("DefaultExceptionHandler: " + e.StackTrace);

                if (!Debugger.IsAttached)
                {
                    LogHost.Log(this).FatalException("An unhandled exception occurred, opening the crash report", e);
                }

                Application.Current.MainWindow?.Hide();
                SplashScreenService.Close();
                await Locator.Current.GetService<ICrashReportService>().ShowExceptionAsync(e, CrashReportCloseType.Application);
            });
        }

	    /// <summary>
	    /// Adapter for Observer.Create, which takes an Action&lt;Exception&gt;; it starts
	    /// DisplayException and does not return its Task.
	    /// </summary>
	    private async void DisplayException2(Exception e)
	    {
	        await DisplayException(e);
	    }
    }
}
