using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Services;
using Splat;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// Test with Id 6 that reboots the current device again and again. A cycle passes when the
    /// device leaves, is selected again within Test.TimeoutSeconds and reports the revision it
    /// had before the first cycle. While it runs, RunningBurnInTest is set, which keeps the shell
    /// from loading the configuration of the device each time it comes back.
    /// </summary>
    public class BurnInTestViewModel : ReactiveObject, ITestable, INotifyPropertyChanged, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly Subject<bool> completeObs;
        private CancellationTokenSource cancel;

        [Obsolete("Only use for design mode support")]
        public BurnInTestViewModel() : this(null, null, null, null)
        {
        }

        public BurnInTestViewModel(IReactiveDeviceMonitor monitor, ISelbeVioService service, ISelbeVioSelection selection, DashboardSettings settings)
        {
            // Null arguments are resolved from the Splat Locator, like the other tests.
            monitor = monitor ?? Locator.Current.GetService<IReactiveDeviceMonitor>();
            service = service ?? Locator.Current.GetService<ISelbeVioService>();
            settings = settings ?? Locator.Current.GetService<DashboardSettings>();

            Id = 6;
            Name = LocalizationProviderHelper.GetText("BurnInTest");

            completeObs = new Subject<bool>().DisposeWith(disposables);

            // Start and Reset are allowed only when no run is in progress. Pause and Abort need a
            // Running or Paused run.
            var idle = this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Idle || s == TestStatus.Passed || s == TestStatus.Failed)
                           .ObserveOn(RxApp.MainThreadScheduler);
            var working = this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running || s == TestStatus.Paused)
                              .ObserveOn(RxApp.MainThreadScheduler);

            ResetCommand = ReactiveCommand.Create<bool, Unit>(args =>
            {
                Status = TestStatus.Idle;
                Message = LocalizationProviderHelper.GetText("Waiting");
                CurrentCycle = 0;
                PassedCycles = 0;
                FailedCycles = 0;
                return Unit.Default;
            }, idle).DisposeWith(disposables);

            StartCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async args =>
            {
                cancel?.Dispose();
                cancel = new CancellationTokenSource();

                CurrentCycle = 0;
                PassedCycles = 0;
                FailedCycles = 0;
                Status = TestStatus.Running;
                RunningBurnInTest = true;
                try
                {
                    await Process(monitor, service, selection, settings, cancel.Token);
                }
                catch (OperationCanceledException)
                {
                    // Abort has already set the status and reported on Complete.
                }
                finally
                {
                    RunningBurnInTest = false;
                }
                return Unit.Default;
            }, idle).DisposeWith(disposables);

            // A pause takes effect between cycles; the cycle under way is finished first.
            PauseResumeCommand = ReactiveCommand.Create<bool, Unit>(args =>
            {
                Status = Status == TestStatus.Running ? TestStatus.Paused : TestStatus.Running;
                return Unit.Default;
            }, working).DisposeWith(disposables);

            AbortCommand = ReactiveCommand.Create<bool, Unit>(args =>
            {
                cancel?.Cancel();
                Status = TestStatus.Failed;
                Message = LocalizationProviderHelper.GetText("TestCancelled");
                completeObs.OnNext(false);
                return Unit.Default;
            }, working).DisposeWith(disposables);
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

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
            private set { this.RaiseAndSetIfChanged(ref status, value); }
        }

        private string message = LocalizationProviderHelper.GetText("Waiting");
        public string Message
        {
            get { return message; }
            private set { this.RaiseAndSetIfChanged(ref message, value); }
        }

        /// <summary>
        /// Number of reboot cycles a run makes.
        /// </summary>
        private int cycles = 100;
        public int Cycles
        {
            get { return cycles; }
            set { this.RaiseAndSetIfChanged(ref cycles, value); }
        }

        private int currentCycle;
        public int CurrentCycle
        {
            get { return currentCycle; }
            private set { this.RaiseAndSetIfChanged(ref currentCycle, value); }
        }

        private int passedCycles;
        public int PassedCycles
        {
            get { return passedCycles; }
            private set { this.RaiseAndSetIfChanged(ref passedCycles, value); }
        }

        private int failedCycles;
        public int FailedCycles
        {
            get { return failedCycles; }
            private set { this.RaiseAndSetIfChanged(ref failedCycles, value); }
        }

        private bool runningBurnInTest;
        public bool RunningBurnInTest
        {
            get { return runningBurnInTest; }
            private set { this.RaiseAndSetIfChanged(ref runningBurnInTest, value); }
        }

        public ReactiveCommand<bool, Unit> ResetCommand { get; private set; }
        public ReactiveCommand<bool, Unit> StartCommand { get; private set; }
        public ReactiveCommand<bool, Unit> PauseResumeCommand { get; private set; }
        public ReactiveCommand<bool, Unit> AbortCommand { get; private set; }

        public IObservable<bool> Complete => completeObs;

        /// <summary>
        /// Reads the revision of the current device once, then runs the cycles. The run passes
        /// only when every cycle passed.
        /// </summary>
        private async Task Process(IReactiveDeviceMonitor monitor, ISelbeVioService service, ISelbeVioSelection selection,
                                   DashboardSettings settings, CancellationToken token)
        {
            var device = monitor?.Device;
            var info = selection?.CurrentInfo;
            var revision = device != null && info != null ? await device.ReadRevisionNumberDataAsync(RequestTimeout, token) : null;
            if (revision?.Successful != true)
            {
                Status = TestStatus.Failed;
                Message = LocalizationProviderHelper.GetText("NoSelbeVioDeviceDetected");
                completeObs.OnNext(false);
                return;
            }

            var returnTimeout = TimeSpan.FromSeconds(settings.Test.TimeoutSeconds);
            for (int cycle = 1; cycle <= Cycles; cycle++)
            {
                token.ThrowIfCancellationRequested();
                while (Status == TestStatus.Paused)
                {
                    await Task.Delay(100, token);
                }

                CurrentCycle = cycle;
                Message = LocalizationProviderHelper.GetFormattedText("BurnInCycle", cycle, Cycles);

                device = await RunCycle(device, info, revision.Data, service, selection, returnTimeout, token);
                if (device != null)
                {
                    PassedCycles++;
                }
                else
                {
                    FailedCycles++;
                    // The device may still come back later; the next cycle starts from the
                    // device selected by then.
                    device = selection.CurrentDevice;
                    if (device == null)
                    {
                        break;
                    }
                }
            }

            token.ThrowIfCancellationRequested();
            if (FailedCycles == 0)
            {
                Status = TestStatus.Passed;
                Message = LocalizationProviderHelper.GetText("Passed");
                completeObs.OnNext(true);
            }
            else
            {
                Status = TestStatus.Failed;
                Message = LocalizationProviderHelper.GetFormattedText("BurnInCyclesFailed", FailedCycles, CurrentCycle);
                completeObs.OnNext(false);
            }
        }

        /// <summary>
        /// Reboots the device and waits until the selection drops it and picks its path up again.
        /// Returns the device that came back when it reports the same revision, else null.
        /// </summary>
        private static async Task<ISelbeVioDevice> RunCycle(ISelbeVioDevice device, SelbeVioDeviceInfo info, RevisionNumberData revision,
                                                            ISelbeVioService service, ISelbeVioSelection selection, TimeSpan returnTimeout,
                                                            CancellationToken token)
        {
            // Subscribed before the reboot, so a device that is back quickly is not missed. The
            // current selection is skipped until it goes away.
            var back = selection.CurrentInfoObservable
                .SkipWhile(i => i != null)
                .FirstAsync(i => i != null && string.Equals(i.DevicePath, info.DevicePath, StringComparison.OrdinalIgnoreCase))
                .Timeout(returnTimeout)
                .ToTask(token);

            var ack = await device.RebootAsync(RequestTimeout, token);
            if (!ack.Successful)
            {
                return null;
            }

            try
            {
                await back;
            }
            catch (TimeoutException)
            {
                return null;
            }

            var returned = service.GetDevice(info.DevicePath, true, info.ConnectionType);
            if (returned == null)
            {
                return null;
            }

            var ackRevision = await returned.ReadRevisionNumberDataAsync(RequestTimeout, token);
            if (!ackRevision.Successful ||
                ackRevision.Data.MajorRevision != revision.MajorRevision ||
                ackRevision.Data.MinorRevision != revision.MinorRevision)
            {
                return null;
            }

            return returned;
        }

        /// <summary>
        /// Milliseconds a single request to the device may take.
        /// </summary>
        private const int RequestTimeout = 2500;

        #region IDisposable

        private bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    cancel?.Cancel();
                    cancel?.Dispose();
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        ~BurnInTestViewModel()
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
