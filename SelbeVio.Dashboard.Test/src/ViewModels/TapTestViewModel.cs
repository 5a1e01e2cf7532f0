/*
 * View model for a timed tap test, in which the user must tap configured dots in ascending id
 * order before a countdown runs out. StartCommand builds the dots from the monitor's tap test
 * settings, starts the countdown and shows this view model in a maximized, borderless, topmost
 * popup. Taps either advance CurrentId or end in ProcessError. Status drives which commands can
 * execute. Every final outcome sets Status, pushes true or false through Complete and closes the
 * popup, except a missing configuration, which fails before the popup opens.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;

using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.AttachedProperties;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class TapTestViewModel : HostWindowViewModel, ITestable, INotifyPropertyChanged
    {
        private ICommonDialogService cmnDlg;

        /// <summary>
        /// Subscription of the running one-second countdown. It is null whenever the test is not
        /// running, and it is replaced or disposed by each of TestResume, TestPause and TestStop.
        /// </summary>
        private IDisposable timerObs = null;
        /// <summary>
        /// Source of the Complete stream, emitting true on pass and false on failure. It is
        /// disposed together with the commands.
        /// </summary>
        private Subject<bool> completeObs = null;


        private TestStatus status = TestStatus.Idle;
        private double physicalWidth;
        private double physicalHeight;
        private bool mouseDownProcessed;

        private bool isChecked = true;
        private string message = LocalizationProviderHelper.GetText("Waiting");
        private int remainingTime = 0;
        private int testTimeout = 60;

        private ReactiveList<TapTestDotViewModel> panels = new ReactiveList<TapTestDotViewModel>();
        /// <summary>
        /// Id of the dot that must be tapped next. Dot ids start at 1, so a value past the last id
        /// means every dot was tapped.
        /// </summary>
        private int currentId = 0;

        private double actualWidth;
        private double actualHeight;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        [Obsolete("Only use for design mode support")]
        public TapTestViewModel() : this(null, null, null)
        {

        }

        public TapTestViewModel(IReactiveDeviceMonitor monitor, IHostWindowService hostWnd, ICommonDialogService cmnDlgSvc)
        {
            Monitor = monitor;
            this.cmnDlg = cmnDlgSvc;
            Id = 4;
            Name = LocalizationProviderHelper.GetText("TapTest");

            completeObs = new Subject<bool>().DisposeWith(disposables);

            Dots = new ReactiveList<TapTestDotViewModel>();

            // Reset and Start are only enabled when no run is in progress (Idle, Passed or
            // Failed), while Pause/Resume and Abort need an active run (Running or Paused).
            var canExecuteCheck = this.WhenAnyValue(vm => vm.Status, (s) => s == TestStatus.Idle || s == TestStatus.Passed || s == TestStatus.Failed).ObserveOn(RxApp.MainThreadScheduler);
            var canExecutePause = this.WhenAnyValue(vm => vm.Status, (s) => s == TestStatus.Running || s == TestStatus.Paused).ObserveOn(RxApp.MainThreadScheduler);
            // Taps on the background count only while the countdown is running, so taps while
            // paused are ignored rather than failing the test.
            var canExecuteTap = this.WhenAnyValue(vm => vm.Status, (s) => s == TestStatus.Running).ObserveOn(RxApp.MainThreadScheduler);

            ResetCommand = ReactiveCommand.CreateFromTask<bool, Unit>(args => Task.Run(() => {
                Status = TestStatus.Idle;
                Message = LocalizationProviderHelper.GetText("Waiting");

                return Unit.Default;
            }), canExecuteCheck).DisposeWith(disposables);

            StartCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async args => {
                // ParseMedia rebuilds Dots and TestTimeout before TestStart reads TestTimeout, so
                // the countdown uses the freshly loaded value.
                var success = ParseMedia(monitor);
                if (success)
                {
                    TestStart();

                    // show popup window
                    await hostWnd.ShowDialogAsync(new HostWindowSettings()
                    {
                        WindowState = WindowState.Maximized,
                        UseNoneWindowStyle = true,
                        Topmost = true,
                        ShowCloseButton = false,
                        ShowIconOnTitleBar = false,
                        ShowTitleBar = false,
                        ShowMinButton = false,
                        ShowMaxRestoreButton = false,
                        IgnoreTaskbarOnMaximize = true
                    }, this);
                }
                else
                {
                    var text = LocalizationProviderHelper.GetText("TestConfigMissing");
                    await cmnDlg.ShowMessageBoxAsync(text, LocalizationProviderHelper.GetText("TestFailed"), WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning);
                    Status = TestStatus.Failed;
                    Message = text;
                    // The configuration is missing, so the test fails immediately and reports
                    // false without ever opening the popup.
                    completeObs.OnNext(false);
                }
                return Unit.Default;
            }, canExecuteCheck).DisposeWith(disposables);

            PauseResumeCommand = ReactiveCommand.CreateFromTask<bool, Unit>(args => Task.Run(() => {
                if (Status == TestStatus.Running)
                {
                    TestPause();
                }
                else
                {
                    TestResume();
                }
                return Unit.Default;
            }), canExecutePause).DisposeWith(disposables);

            AbortCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async arg => {
                // The command argument becomes askUser: true offers a retry dialog, false fails
                // the test at once.
                await ProcessError("TestCancelled", arg);
                return Unit.Default;
            }, canExecutePause).DisposeWith(disposables);

            MouseLeftButtonUpCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args => {
                // A tap on the background is reported with id -1, which never matches CurrentId
                // and therefore always fails with "ClickedBackground".
                await ProcessMouseLeftButtonUp(args.Point, -1);
                return Unit.Default;
            }, canExecuteTap).DisposeWith(disposables);
        }

        public IReactiveDeviceMonitor Monitor { get; private set; }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public bool IsChecked { get => isChecked; set => this.RaiseAndSetIfChanged(ref isChecked, value); }

        public TestStatus Status { get => status; set => this.RaiseAndSetIfChanged(ref status, value); }

        public string Message { get => message; set => this.RaiseAndSetIfChanged(ref message, value); }

        public double ScreenWidth { get => physicalWidth; set => this.RaiseAndSetIfChanged(ref physicalWidth, value); }

        public double ScreenHeight { get => physicalHeight; set => this.RaiseAndSetIfChanged(ref physicalHeight, value); }

        public bool MouseDownProcessed { get => mouseDownProcessed; private set => this.RaiseAndSetIfChanged(ref mouseDownProcessed, value); }

        public int TestTimeout { get => testTimeout; private set => this.RaiseAndSetIfChanged(ref testTimeout, value); }

        public int RemainingTime { get => remainingTime; private set => this.RaiseAndSetIfChanged(ref remainingTime, value); }

        private static object pointsGuard = new object();

        public ReactiveList<TapTestDotViewModel> Dots { get => panels; set => this.RaiseAndSetIfChanged(ref panels, value); }

        public int CurrentId { get => currentId; set => this.RaiseAndSetIfChanged(ref currentId, value); }

        public double ActualWidth { get => actualWidth; set => this.RaiseAndSetIfChanged(ref actualWidth, value); }

        public double ActualHeight { get => actualHeight; set => this.RaiseAndSetIfChanged(ref actualHeight, value); }

        public ReactiveCommand<bool, Unit> ResetCommand { get; private set; }

        public ReactiveCommand<bool, Unit> StartCommand { get; private set; }

        public ReactiveCommand<bool, Unit> PauseResumeCommand { get; private set; }

        public ReactiveCommand<bool, Unit> AbortCommand { get; private set; }

        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseLeftButtonUpCommand { get; private set; }

        public IObservable<bool> Complete { get { return completeObs; } }

        /// <summary>
        /// A tap whose id differs from CurrentId is an error. A matching tap advances CurrentId,
        /// and the last dot passes the test. Example with 3 dots: tapping 3 while CurrentId is 3
        /// sets CurrentId to 4, and since 3 &gt;= 3 the test passes.
        /// </summary>
        internal async Task<Unit> ProcessMouseLeftButtonUp(Point point, int clickedId)
        {
            if (clickedId != CurrentId)
            {
                await ProcessError(clickedId == -1 ? "ClickedBackground" : "SequenceOutOfOrder");
            }
            else
            {
                CurrentId++;
                // pass test if last point got clicked
                if (clickedId >= Dots.Count)
                {
                    await ProcessPassed();
                }
            }
            return Unit.Default;
        }

        /// <summary>
        /// Stops the countdown, then asks whether to retry (when askUser is true). Yes restarts
        /// from dot 1 with the full timeout. No, or askUser false, marks the test Failed with the
        /// message without the retry prompt, emits false and closes the popup.
        /// </summary>
        internal async Task<Unit> ProcessError(string msgRes, bool askUser = true)
        {
            TestStop();
            var message = LocalizationProviderHelper.GetText(msgRes);
            // The dialog text is the error message, a blank line, then the "TryAgain" prompt.
            // Message keeps only the error itself.
            var text = message + Environment.NewLine + Environment.NewLine + LocalizationProviderHelper.GetText("TryAgain");
            if (askUser)
            {
                askUser = (await cmnDlg.ShowMessageBoxAsync(text, LocalizationProviderHelper.GetText("TestFailed"), WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Warning)) == WpfMessageBoxResult.Yes;
            }
            if (askUser)
            {
                TestStart();
            }
            else
            {
                Status = TestStatus.Failed;
                Message = message;
                completeObs.OnNext(false);

                ClosePopupWindow();
            }
            return Unit.Default;
        }

        internal async Task ProcessPassed()
        {
            // Stops the countdown, marks the test Passed, emits true and closes the popup. This
            // work runs on a thread-pool thread.
            await Task.Run(() =>
            {
                TestStop();
                Status = TestStatus.Passed;
                Message = LocalizationProviderHelper.GetText("Passed");
                completeObs.OnNext(true);

                ClosePopupWindow();
            });
        }

        private void ClosePopupWindow()
        {
            // close popup window
            RaiseCloseRequest();
        }

        /// <summary>
        /// Each dot is disposed before the list is cleared, so rebuilding the dots does not leave
        /// the old ones undisposed.
        /// </summary>
        private void ReleaseDots()
        {
            foreach (var panel in Dots)
            {
                panel.Dispose();
            }
            Dots.Clear();
        }

        /// <summary>
        /// Returns false, leaving Dots untouched, when there are no settings or they contain no
        /// dots. Otherwise it replaces all dots, numbering them 1, 2, 3 in configuration order, and
        /// takes the timeout from the settings.
        /// </summary>
        private bool ParseMedia(IReactiveDeviceMonitor monitor)
        {
            var config = monitor.TapTestSettings;
            if (config?.Dots.Count > 0)
            {
                ReleaseDots();
                var id = 1;
                foreach (var dotConfig in config.Dots)
                {
                    TapTestDotViewModel dot = new TapTestDotViewModel(this)
                    {
                        Id = id++,
                    };
                    // Dots with a physical size get their position as a fraction of the device
                    // size in millimetres. For example, PhysicalX 100 on a 400 mm wide device
                    // gives an XFactor of 0.25. Other dots use X, Y, Width and Height as given and
                    // are flagged UseRadius.
                    if (dotConfig.PhysicalWidth > 0 && dotConfig.PhysicalHeight > 0)
                    {
                        dot.XFactor = dotConfig.PhysicalX / Monitor.DeviceWidthMM;
                        dot.YFactor = dotConfig.PhysicalY / Monitor.DeviceHeightMM;
                        dot.Width = dotConfig.PhysicalWidth;
                        dot.Height = dotConfig.PhysicalHeight;
                        dot.UseRadius = false;
                    }
                    else
                    {
                        dot.XFactor = dotConfig.X;
                        dot.YFactor = dotConfig.Y;
                        dot.Width = dotConfig.Width;
                        dot.Height = dotConfig.Height;
                        dot.UseRadius = true;
                    }
                    Dots.Add(dot);
                }
                TestTimeout = config.TestTimeout;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every start or retry begins again at dot 1 with the full configured timeout.
        /// </summary>
        private void TestStart()
        {
            CurrentId = 1;
            RemainingTime = TestTimeout;

            TestResume();
        }

        /// <summary>
        /// Continues from the current RemainingTime, so a resume after a pause does not reset the
        /// countdown. Any previous subscription is disposed first, so only one timer ticks at a
        /// time.
        /// </summary>
        private void TestResume()
        {
            timerObs?.Dispose();
            timerObs = null;

            Status = TestStatus.Running;
            // Each tick decrements RemainingTime on the main thread. Once RemainingTime reaches 0,
            // the next tick fails TakeWhile and the sequence completes. For example, a timeout of
            // 60 completes after about 61 seconds. Disposing the subscription on pause or stop
            // does not run the completion handler.
            timerObs = Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(_ => RemainingTime > 0).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                RemainingTime--;
            }, async () => {
                // time expired
                if (RemainingTime == 0)
                {
                    await ProcessError("TimeExpired");
                }
            });
        }

        /// <summary>
        /// Keeps RemainingTime and CurrentId, so TestResume picks up where the run left off.
        /// </summary>
        private void TestPause()
        {
            Status = TestStatus.Paused;
            timerObs?.Dispose();
            timerObs = null;
        }

        /// <summary>
        /// Idle re-enables Reset and Start and disables taps, Pause/Resume and Abort.
        /// </summary>
        private void TestStop()
        {
            Status = TestStatus.Idle;
            timerObs?.Dispose();
            timerObs = null;
        }

        private bool disposed = false;
        /// <summary>
        /// Runs the cleanup only once. It stops the countdown and disposes the commands and the
        /// Complete subject, and it always forwards to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    timerObs?.Dispose();
                    timerObs = null;

                    disposables.Dispose();
                }

                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
