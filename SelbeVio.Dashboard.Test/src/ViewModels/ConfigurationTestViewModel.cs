/*
 * Runs a single settings-comparison test (Id 2) for a test runner UI. Its Status moves between
 * Idle, Running, Passed and Failed, and the Complete stream reports the outcome. Start reads
 * device and media settings from the monitor, runs SelbeVioSettingsTest against the selected
 * device, and maps the result to a status and a localized message. Abort can settle a run while
 * Start is still awaiting. Reset and Start are enabled only in idle-like states, and PauseResume
 * and Abort only while running or paused. The subject, the test and all commands are released
 * together through one composite disposable.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using ReactiveUI;

using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class ConfigurationTestViewModel : ReactiveObject, ITestable, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Passes null for every dependency. Only the monitor is reached with null-conditional
        /// access in Start.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public ConfigurationTestViewModel() : this(null, null, null, null, null) { }

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Emits true when a run passes and false when it fails, is aborted or lacks settings.
        /// Start emits at most once per run, because an aborted run returns without emitting.
        /// </summary>
        private readonly Subject<bool> completeObs;
        private readonly SelbeVioSettingsTest test;

        public ConfigurationTestViewModel(ISelbeVioService service, ISelbeVioSelection selection, IReactiveDeviceMonitor monitor,
                                          SelbeVioSettings settings, ICommonDialogService commonDlg)
        {
            Id = 2;
            Name = LocalizationProviderHelper.GetText("ConfigurationTest");

            completeObs = new Subject<bool>()
                .DisposeWith(disposables);

            test = new SelbeVioSettingsTest(service, selection, commonDlg)
                .DisposeWith(disposables);

            // Passed and Failed count as idle, so a finished test can be started again without a
            // Reset first.
            var idle = this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Idle || s == TestStatus.Passed || s == TestStatus.Failed)
                           .ObserveOn(RxApp.MainThreadScheduler);

            var working = this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running || s == TestStatus.Paused)
                              .ObserveOn(RxApp.MainThreadScheduler);

            // The boolean argument is ignored. Status and Message are assigned inside Task.Run, so
            // their change notifications are raised on a thread-pool thread.
            ResetCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async args =>
            {
                return await Task.Run(() =>
                {
                    Status = TestStatus.Idle;
                    Message = LocalizationProviderHelper.GetText("Waiting");
                    return Unit.Default;
                });
            }, idle).DisposeWith(disposables);

            StartCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async args =>
            {
                // Setting Running before any await immediately disables Start and Reset through
                // the idle observable and enables Abort through working.
                Status = TestStatus.Running;

                var deviceSettings = monitor?.DeviceSettings;
                if (deviceSettings == null)
                {
                    Status = TestStatus.Failed;
                    Message = LocalizationProviderHelper.GetText("MissingDeviceSettings");
                    completeObs.OnNext(false);
                    return Unit.Default;
                }

                // A missing media configuration produces the same MissingDeviceSettings message as
                // missing device settings.
                var mediaSettings = monitor?.MediaSettings;
                if (mediaSettings == null)
                {
                    Status = TestStatus.Failed;
                    Message = LocalizationProviderHelper.GetText("MissingDeviceSettings");
                    completeObs.OnNext(false);
                    return Unit.Default;
                }

                // The settings captured before the await are the ones compared and later used to
                // build the warning message.
                var result = await test.Run(selection.CurrentDevice, settings, deviceSettings, mediaSettings);
                // An abort during the await has already set the outcome for this run.
                if (Status != TestStatus.Running)
                {
                    return Unit.Default;
                }
                if (result.Successful)
                {
                    Status = TestStatus.Passed;
                    Message = LocalizationProviderHelper.GetText("Passed");
                    completeObs.OnNext(true);
                }
                else
                {
                    Status = TestStatus.Failed;
                    // The compiler-options warning is chosen only when the error text equals the
                    // localized calibration-compare failure text and the two
                    // CompilerOptionsInteger values differ. For example, with that error, device 3
                    // and media 5 produce the warning formatted with 3, while equal values produce
                    // NotMatchingDefaults.
                    if (result.ErrorMsg == LocalizationProviderHelper.GetText("Config_CompareCalibrationDataFailed") &&
                        deviceSettings.CompilerOptionsInteger != mediaSettings.CompilerOptionsInteger)
                    {
                        Message = LocalizationProviderHelper.GetFormattedText("Test2CompilerOptionsWarning",
                            deviceSettings.CompilerOptionsInteger);
                    }
                    else
                    {
                        Message = LocalizationProviderHelper.GetText("NotMatchingDefaults");
                    }
                    completeObs.OnNext(false);
                }
                return Unit.Default;
            }, idle).DisposeWith(disposables);

            // Enabled only while running or paused. The handler returns Unit without changing
            // Status or Message.
            PauseResumeCommand = ReactiveCommand.Create<bool, Unit>(args =>
            {
                return Unit.Default;
            }, working).DisposeWith(disposables);

            // Sets the outcome synchronously and does not call into the test object. A Start still
            // awaiting test.Run then sees Status is no longer Running and returns without
            // overwriting this result or emitting again.
            AbortCommand = ReactiveCommand.Create<bool, Unit>(args =>
            {
                Status = TestStatus.Failed;
                Message = LocalizationProviderHelper.GetText("TestCancelled");
                completeObs.OnNext(false);
                return Unit.Default;
            }, working).DisposeWith(disposables);
        }

        public int Id { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// New tests start selected.
        /// </summary>
        private bool isChecked = true;
        public bool IsChecked
        {
            get { return isChecked; }
            set { this.RaiseAndSetIfChanged(ref isChecked, value); }
        }

        private TestStatus status;
        public TestStatus Status
        {
            get { return status; }
            set { this.RaiseAndSetIfChanged(ref status, value); }
        }

        /// <summary>
        /// Starts with the same Waiting text that Reset restores.
        /// </summary>
        private string message = LocalizationProviderHelper.GetText("Waiting");
        public string Message
        {
            get { return message; }
            set { this.RaiseAndSetIfChanged(ref message, value); }
        }

        public ReactiveCommand<bool, Unit> ResetCommand { get; private set; }
        public ReactiveCommand<bool, Unit> StartCommand { get; private set; }
        public ReactiveCommand<bool, Unit> PauseResumeCommand { get; private set; }
        public ReactiveCommand<bool, Unit> AbortCommand { get; private set; }

        /// <summary>
        /// Exposes the subject directly, so a subscriber receives only outcomes emitted after it
        /// subscribes.
        /// </summary>
        public IObservable<bool> Complete => completeObs;

        #region IDisposable

        private bool disposed;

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

        ~ConfigurationTestViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
