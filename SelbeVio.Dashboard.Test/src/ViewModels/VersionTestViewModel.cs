/*
 * Runs a version check for a connected device and publishes a pass or fail result, both through
 * bindable properties and through the Complete stream. The constructor resolves its services,
 * falling back to Splat's Locator when none are passed. It builds four reactive commands whose
 * availability follows Status. StartCommand runs Process on a thread-pool task. Process gets the
 * expected configuration, checks the device's main version and then each sensor bar's version, and
 * ends by setting Status and Message and emitting one value on Complete. AbortCommand and
 * ResetCommand move Status to Failed or Idle, and Dispose releases the subject and the commands
 * together through one CompositeDisposable.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Models;
using Splat;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class VersionTestViewModel : ReactiveObject, ITestable
    {
        #region Fields
        /// <summary>
        /// Backs Complete. Every exit of Process and every abort emits a single value on it: true
        /// for a pass, false otherwise.
        /// </summary>
        private Subject<bool> completeObs;
        private bool isChecked = true;
        private TestStatus status;
        private string message = LocalizationProviderHelper.GetText("Waiting");
        /// <summary>
        /// Stops Dispose(bool) from disposing the composite a second time.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Owns the subject and all four commands, so disposing it ends them together.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        #endregion

        #region Constructors

        /// <summary>
        /// Passes nulls so both services are resolved from Locator.Current.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public VersionTestViewModel()
            : this(null, null)
        {

        }

        public VersionTestViewModel(IReactiveDeviceMonitor monitor, ICommonDialogService cmnDlg)
        {
            // If Locator also returns null, Process still runs, because it uses null-conditional
            // access, and the test fails with TestConfigMissing.
            monitor = monitor ?? Locator.Current.GetService<IReactiveDeviceMonitor>();
            cmnDlg = cmnDlg ?? Locator.Current.GetService<ICommonDialogService>();

            Id = 1;
            Name = LocalizationProviderHelper.GetText("VersionTest");

            completeObs = new Subject<bool>().DisposeWith(disposables);
            // Start and Reset can execute only while the status is Idle, Passed or Failed.
            var commandCanExecute = this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Idle || s == TestStatus.Passed || s == TestStatus.Failed).ObserveOn(RxApp.MainThreadScheduler);
            // Pause/Resume and Abort are enabled only while a run is Running or Paused, which is
            // the complement of commandCanExecute for those two states.
            var pauseResumeCanExecute = this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running || s == TestStatus.Paused).ObserveOn(RxApp.MainThreadScheduler);

            ResetCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async(args) =>
            {
                // The property setters run on a thread-pool thread. Only the canExecute
                // observables are moved back to the main thread scheduler.
                return await Task.Run(() =>
                {
                    Status = TestStatus.Idle;
                    Message = LocalizationProviderHelper.GetText("Waiting");
                    return Unit.Default;
                });
            }, commandCanExecute).DisposeWith(disposables);
            StartCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async(args) =>
            {
                return await Process(monitor);
            }, commandCanExecute).DisposeWith(disposables);
            PauseResumeCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async(args) =>
            {
                await Task.Delay(0);
                return Unit.Default;
            }, pauseResumeCanExecute).DisposeWith(disposables);
            // Setting Failed enables Start and Reset again and disables Abort through the two
            // canExecute observables.
            AbortCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async(args) =>
            {
                await Task.Delay(0);
                Status = TestStatus.Failed;
                Message = LocalizationProviderHelper.GetText("TestCancelled");
                completeObs.OnNext(false);
                return Unit.Default;
            }, pauseResumeCanExecute).DisposeWith(disposables);
        }

        #endregion

        #region Properties
        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool IsChecked { get { return isChecked; } set { this.RaiseAndSetIfChanged(ref isChecked, value); } }
        public TestStatus Status { get { return status; } private set { this.RaiseAndSetIfChanged(ref status, value); } }
        public string Message { get { return message; } private set { this.RaiseAndSetIfChanged(ref message, value); } }
        public ReactiveCommand<bool, Unit> ResetCommand { get; private set; }
        public ReactiveCommand<bool, Unit> StartCommand { get; private set; }
        public ReactiveCommand<bool, Unit> PauseResumeCommand { get; private set; }
        public ReactiveCommand<bool, Unit> AbortCommand { get; private set; }
        public IObservable<bool> Complete { get { return completeObs; } }

        #endregion

        #region Methods
        /// <summary>
        /// The checks run in a fixed order and stop at the first failure: the expected
        /// configuration must exist, then the device configuration, then the main version, then the
        /// per-bar versions.
        /// </summary>
        private Task<Unit> Process(IReactiveDeviceMonitor monitor)
        {
            return Task.Run(() =>
            {
                DeviceMediaConfiguration deviceMediaConfiguration = null;

                // A complete MediaConfiguration is used when there is one. Otherwise an expected
                // configuration is built from MediaSettings.
                if (monitor?.MediaConfiguration != null)
                {
                    deviceMediaConfiguration = monitor?.MediaConfiguration;
                }
                else if (monitor?.MediaSettings != null)
                {
                    deviceMediaConfiguration = new DeviceMediaConfiguration();
                    deviceMediaConfiguration.Version = new SelbeVioVersion(monitor.MediaSettings.VersionNumber);
                    // Every generated bar shares this one version object. It falls back to a new
                    // SelbeVioVersion when Slaves or its VersionNumber is null.
                    var slaveVersion = monitor?.MediaSettings.Slaves?.VersionNumber != null ? monitor?.MediaSettings.Slaves.VersionNumber.Clone() : new SelbeVioVersion();
                    deviceMediaConfiguration.SensorBars = new System.Collections.Generic.List<SensorBar>();

                    // With Slaves null the comparison is against a null int?, which is false, so
                    // no bars are added. With SlavesNumber 3, bars with Id 0, 1 and 2 are created.
                    for (int i = 0; i < monitor?.MediaSettings.Slaves?.SlavesNumber; i++)
                    {
                        deviceMediaConfiguration.SensorBars.Add(new SensorBar { Id = i, Version = slaveVersion });
                    }
                }

                // Reached when neither MediaConfiguration nor MediaSettings was available.
                if (deviceMediaConfiguration == null)
                {
                    Status = TestStatus.Failed;
                    Message = LocalizationProviderHelper.GetText("TestConfigMissing");
                    completeObs.OnNext(false);
                    return Unit.Default;
                }

                var deviceConfiguration = monitor?.DeviceConfiguration;

                if (deviceConfiguration == null)
                {
                    Status = TestStatus.Failed;
                    Message = LocalizationProviderHelper.GetText("TestConfigMissing");
                    completeObs.OnNext(false);
                    return Unit.Default;
                }

                // A mismatch puts the expected version, not the device's version, into the
                // message.
                if (deviceConfiguration.DeviceVersion != deviceMediaConfiguration.Version)
                {
                    Status = TestStatus.Failed;
                    Message = LocalizationProviderHelper.GetFormattedText("TestDeviceVersionFailed", deviceMediaConfiguration.Version);
                    completeObs.OnNext(false);
                    return Unit.Default;
                }

                // Bars are compared only when more than one is expected. With SlavesNumber 1, only
                // the main version decides the result.
                if (deviceMediaConfiguration.SensorBars != null && deviceMediaConfiguration.SensorBars.Count > 1)
                {
                    foreach (var sensorBar in deviceConfiguration.SensorBarList)
                    {
                        // Each device bar is matched to an expected bar by Id. A device bar with
                        // no match, or whose expected version IsUndefined, is skipped. The first
                        // mismatching Number fails the run.
                        var sensorBarSettings = deviceMediaConfiguration.SensorBars.Where(s => s.Id == sensorBar.Id).FirstOrDefault();

                        if (sensorBarSettings != null && !sensorBarSettings.Version.IsUndefined && sensorBarSettings.Version.Number != sensorBar.Version.Number)
                        {
                            Status = TestStatus.Failed;
                            Message = LocalizationProviderHelper.GetFormattedText("TestSlaveVersionFailed", sensorBarSettings.Version);
                            completeObs.OnNext(false);
                            return Unit.Default;
                        }
                    }
                }

                // Reached only after every check above has passed.
                Status = TestStatus.Passed;
                Message = LocalizationProviderHelper.GetText("Passed");
                completeObs.OnNext(true);

                return Unit.Default;
            });
        }

        /// <summary>
        /// When called from the finalizer, disposing is false, so the managed disposables are left
        /// alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here. 
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~VersionTestViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is no longer needed once managed resources have been released.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
