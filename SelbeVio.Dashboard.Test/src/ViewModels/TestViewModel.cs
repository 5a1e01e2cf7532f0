/*
 * Drives a tab for checking a connected device by running a fixed set of child test view models in
 * order, tracking the device's sensor-bar optimization stage and building a report popup from the
 * results. The constructor resolves missing services and the child tests from the Splat locator,
 * then wires reactive commands to the Running flag and the tests' IsChecked values. Start resets
 * every test and then runs the checked ones one after another, setting Running around the whole
 * run. Device changes from the monitor reset the tests when idle and re-subscribe to that device's
 * sensor status. Dispose releases the child tests and the monitor and command subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Splat;
using MaterialDesignThemes.Wpf;
using SelbeVio.Models;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class TestViewModel : ReactiveObject, IDisposable, IEnableLogger
    {
        /// <summary>
        /// Backs Running; setting it through the property raises change notifications that enable
        /// or disable all three commands.
        /// </summary>
        private bool running;
        private bool disposed;

        /// <summary>
        /// Starts empty so bindings show nothing until a sensor bar reports a stage between Start
        /// and Valid.
        /// </summary>
        private string currentOptimizationStage = string.Empty;
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Holds only the subscription to the current device's sensor status, so it can be cleared
        /// on each device change without touching the subscriptions in disposables.
        /// </summary>
        private readonly CompositeDisposable deviceDisposables = new CompositeDisposable();

        /// <summary>
        /// Passing nulls makes the main constructor fetch every service from Locator.Current.
        /// </summary>
        public TestViewModel()
            : this(null, null, null)
        {
        }

        public TestViewModel(IReactiveDeviceMonitor monitor, IHostWindowService hostWnd, ICommonDialogService commonDlg)
        {
            Monitor = monitor ?? Locator.Current.GetService<IReactiveDeviceMonitor>();
            hostWnd = hostWnd ?? Locator.Current.GetService<IHostWindowService>();
            commonDlg = commonDlg ?? Locator.Current.GetService<ICommonDialogService>();

            DisplayName = LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.Test));
            Icon = new PackIcon() { Kind = PackIconKind.TestTube };
            VersionTest = Locator.Current.GetService<VersionTestViewModel>();
            ConfigurationTest = Locator.Current.GetService<ConfigurationTestViewModel>();
            VisibilityTest = Locator.Current.GetService<VisibilityTestViewModel>();
            TapTest = Locator.Current.GetService<TapTestViewModel>();
            DrawTest = Locator.Current.GetService<DrawTestViewModel>();
            DashboardConfig = Locator.Current.GetService<DashboardSettings>();
            BurnInTestVM = Locator.Current.GetService<BurnInTestViewModel>();

            Tests = new ReactiveList<ITestable>()
            {
                VersionTest,
                ConfigurationTest,
                VisibilityTest,
                TapTest,
                DrawTest,
            };

            // CombineLatest waits for every source, and WhenAnyValue emits the current value at
            // once, so this is defined from the start. For example, Running false with only the
            // draw test checked yields true; any run in progress yields false.
            var canStartOrResetAll = Observable.CombineLatest(
                this.WhenAnyValue(x => x.Running),
                VersionTest.WhenAnyValue(x => x.IsChecked),
                ConfigurationTest.WhenAnyValue(x => x.IsChecked),
                VisibilityTest.WhenAnyValue(x => x.IsChecked),
                TapTest.WhenAnyValue(x => x.IsChecked),
                DrawTest.WhenAnyValue(x => x.IsChecked),
                (running, c1, c2, c3, c4, c5) => !running && (c1 || c2 || c3 || c4 || c5))
                .ObserveOn(RxApp.MainThreadScheduler);

            var canReport = this.WhenAnyValue(vm => vm.Running, running => !running)
                .ObserveOn(RxApp.MainThreadScheduler);

            var canStop = this.WhenAnyValue(vm => vm.Running)
                .ObserveOn(RxApp.MainThreadScheduler);

            // Both Device subscriptions fire immediately with the current device, so tests are
            // reset and sensor status is watched as soon as the view model is built.
            Monitor.WhenAnyValue(x => x.Device).Subscribe(HandleNewDevice).DisposeWith(disposables);
            Monitor.WhenAnyValue(x => x.Device).Subscribe(HandleSensorBarStatus).DisposeWith(disposables);

            // Running is set before the reset, so HandleNewDevice skips its own reset while a run
            // is in progress.
            StartCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async args =>
            {
                Running = true;
                await ResetAllTests();
                // A lazy query, so each Contains below enumerates Tests again and filters on
                // IsChecked at that moment.
                var itmes = Tests.Where(t => t.IsChecked);
                var quit = false;
                foreach (ITestable test in itmes)
                {
                    // Once a test with Id 3 or lower has failed, the loop stops at the first later
                    // test with Id above 3, but only if Tests[3] or Tests[4] is checked. For
                    // example, if a checked test with Id 2 ends Failed, a checked test with Id 4
                    // is never started.
                    if (test.Id > 3 && quit)
                    {
                        if (itmes.Contains(Tests[3]) || itmes.Contains(Tests[4]))
                        {
                            break;
                        }
                    }
                    // Awaiting each Execute runs the tests strictly one at a time, in list order.
                    await test.StartCommand.Execute();
                    // Only tests with Id 3 or lower can set quit; a failure in a higher-Id test
                    // does not stop the run.
                    if (test.Id <= 3)
                    {
                        if (test.Status == TestStatus.Failed)
                        {
                            quit = true;
                        }
                    }
                }
                Running = false;
                return Unit.Default;
            }, canStartOrResetAll).DisposeWith(disposables);

            StopCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async args =>
            {
                await Task.Delay(1000);

                return Unit.Default;
            }, canStop).DisposeWith(disposables);

            // Report is enabled only while no run is in progress, so it reads statuses after Start
            // has finished.
            ReportCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(args => ProcessReportCommand(Monitor, hostWnd, commonDlg), canReport).DisposeWith(disposables);
        }

        /// <summary>
        /// Is async void because it is a Subscribe callback. It resets every test on each device
        /// change, including a change to null, unless a run is in progress.
        /// </summary>
        private async void HandleNewDevice(ISelbeVioDevice device)
        {
            if (!Running)
            {
                await ResetAllTests();
            }
        }

        /// <summary>
        /// Clears the previous device's subscription first, so at most one sensor status stream is
        /// watched at a time.
        /// </summary>
        private void HandleSensorBarStatus(ISelbeVioDevice device)
        {
            deviceDisposables.Clear();
            if (device != null)
            {
                device.SensorStatusObservable.Subscribe(status =>
                {
                    // Each bar in range overwrites the stage, so with several bars the last one in
                    // the list sets the displayed text.
                    foreach (SensorBar sensorBar in status.SensorBars)
                    {
                        // Only statuses strictly between Start and Valid change the text. Statuses
                        // outside that range leave the last stage text in place.
                        if (sensorBar.Status > (int)SensorBarStatus.Start)
                        {
                            if (sensorBar.Status < (int)SensorBarStatus.Valid)
                            {
                                switch ((SensorBarStatus)sensorBar.Status)
                                {
                                    case SensorBarStatus.TanCalculate:
                                        CurrentOptimizationStage = Resources.Translations.SensorBarStatus_TanCalculate;
                                        break;
                                    case SensorBarStatus.CalibrationInit:
                                        CurrentOptimizationStage = Resources.Translations.SensorBarStatus_CalibrationInit;
                                        break;
                                    case SensorBarStatus.CalibrationStart:
                                        CurrentOptimizationStage = Resources.Translations.SensorBarStatus_CalibrationStart;
                                        break;
                                    case SensorBarStatus.CalibrationPost:
                                        CurrentOptimizationStage = Resources.Translations.SensorBarStatus_CalibrationPost;
                                        break;
                                    // Any in-range status other than the four named stages is
                                    // shown as calibration done.
                                    default:
                                        CurrentOptimizationStage = Resources.Translations.SensorBarStatus_CalibrationDone;
                                        break;
                                }
                            }
                        }
                    }
                }).DisposeWith(deviceDisposables);
            }
        }

        public string DisplayName { get; private set; }

        public PackIcon Icon { get; private set; }

        public IReactiveDeviceMonitor Monitor { get; private set; }

        /// <summary>
        /// Holds the five child tests in run order; Start and the quit logic index it by position,
        /// while BurnInTestVM is not part of it.
        /// </summary>
        public ReactiveList<ITestable> Tests { get; private set; }

        public VersionTestViewModel VersionTest { get; private set; }
        public ConfigurationTestViewModel ConfigurationTest { get; private set; }
        public VisibilityTestViewModel VisibilityTest { get; private set; }
        public TapTestViewModel TapTest { get; private set; }
        public DrawTestViewModel DrawTest { get; private set; }
        public DashboardSettings DashboardConfig { get; private set; }
        public BurnInTestViewModel BurnInTestVM { get; private set; }

        public ReactiveCommand<Unit, Unit> StartCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> StopCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> ReportCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> DataInjection { get; protected set; }

        public bool Running
        {
            get => running;
            private set => this.RaiseAndSetIfChanged(ref running, value);
        }

        public string CurrentOptimizationStage
        {
            get => currentOptimizationStage;
            private set => this.RaiseAndSetIfChanged(ref currentOptimizationStage, value);
        }

        /// <summary>
        /// Resets the tests one after another in list order, awaiting each ResetCommand before the
        /// next.
        /// </summary>
        private async Task ResetAllTests()
        {
            foreach (ITestable test in Tests)
            {
                await test.ResetCommand.Execute();
            }
        }

        /// <summary>
        /// Builds the report from the monitor's device name and version plus one result per child
        /// test in run order, then awaits the popup dialog, so the command stays busy until the
        /// dialog closes.
        /// </summary>
        private async Task<Unit> ProcessReportCommand(IReactiveDeviceMonitor monitor, IHostWindowService hostWnd, ICommonDialogService commonDlg)
        {
            var report = new TestReportViewModel
            {
                DeviceName = monitor.DeviceName,
                DeviceVersion = monitor.DeviceVersion.Clone(),
            };

            report.TestResults.Add(new GeneralTestResult
            {
                Number = VersionTest.Id,
                Name = VersionTest.Name,
                Status = VersionTest.Status,
                Message = VersionTest.Message,
            });

            report.TestResults.Add(new GeneralTestResult
            {
                Number = ConfigurationTest.Id,
                Name = ConfigurationTest.Name,
                Status = ConfigurationTest.Status,
                Message = ConfigurationTest.Message,
            });

            // The visibility result is the only one that carries extra data, the visibility info,
            // beyond Id, name, status and message.
            report.TestResults.Add(new VisibilityTestResult
            {
                Number = VisibilityTest.Id,
                Name = VisibilityTest.Name,
                Status = VisibilityTest.Status,
                Message = VisibilityTest.Message,
                Visiblity = VisibilityTest.VisiblityInfo,
            });

            report.TestResults.Add(new GeneralTestResult
            {
                Number = TapTest.Id,
                Name = TapTest.Name,
                Status = TapTest.Status,
                Message = TapTest.Message,
            });

            report.TestResults.Add(new GeneralTestResult
            {
                Number = DrawTest.Id,
                Name = DrawTest.Name,
                Status = DrawTest.Status,
                Message = DrawTest.Message,
            });

            // The popup gets the dialog service so it can open common dialogs from the report
            // view.
            var vm = new TestReportPopupViewModel(commonDlg);
            vm.Report = report;
            await hostWnd.ShowDialogAsync(new HostWindowSettings()
            {
                ShowTitleBar = false,
                ShowCloseButton = true,
                ShowMinButton = false,
                ShowMaxRestoreButton = false,
                Topmost = true,
                Height = 350,
                MinWidth = 275,
            }, vm);

            return Unit.Default;
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Only the disposing path releases
        /// managed objects; the finalizer path just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Clears the list before disposing the children, so Tests no longer refers to
                    // the child tests once they are disposed and their properties are null.
                    Tests.Clear();
                    VersionTest?.Dispose();
                    VersionTest = null;
                    ConfigurationTest?.Dispose();
                    ConfigurationTest = null;
                    VisibilityTest?.Dispose();
                    VisibilityTest = null;
                    TapTest?.Dispose();
                    TapTest = null;
                    DrawTest?.Dispose();
                    DrawTest = null;

                    // Disposing this composite ends the monitor subscriptions and the three
                    // commands.
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~TestViewModel()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Dispose(true) has already released the managed resources, so the finalizer call is
            // skipped.
            GC.SuppressFinalize(this);
        }
    }
}
