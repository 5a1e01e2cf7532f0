/*
 * Runs a four-point touch calibration: the user presses and holds on each corner target in turn,
 * and the captured touch positions are normalized to the screen size once all four are in.
 * StartCommand opens a maximized, topmost dialog bound to this view model and starts a 60-second
 * countdown for the current target. ProcessDown, ProcessMove and ProcessUp receive pointer
 * positions; a hold that survives a move event arms a 2-second hold timer, which accepts the point
 * and advances CurrentId. A countdown expiry or AbortCommand goes through ProcessError, which
 * either closes the dialog or resets to the first target for a retry. CurrentId is 1-based and
 * indexes Results as CurrentId - 1, and Processing marks an active press on the current target.
 */
namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using ReactiveUI;
    using Splat;

    using SelbeVio.Dashboard.Core.Helpers;
    using SelbeVio.Dashboard.Resources.Services;

    public class CalibrateViewModel : HostWindowViewModel
    {
        /// <summary>
        /// State names assigned to result view models: Stopped while idle or moving, Playing while
        /// the hold timer is counting down.
        /// </summary>
        public static class VisualState
        {
            public static readonly string Stopped = nameof(Stopped);
            public static readonly string Playing = nameof(Playing);
        }

        /// <summary>
        /// Resolved from the Splat locator when no service is passed in, and used only by
        /// ProcessError to ask whether to retry.
        /// </summary>
        private ICommonDialogService cmnDlg;

        private double targetSize = 70;
        public double TargetSize { get => this.targetSize; private set => this.RaiseAndSetIfChanged(ref this.targetSize, value); }

        private double targetOffset = 0.15;
        public double TargetOffset { get => this.targetOffset; private set => this.RaiseAndSetIfChanged(ref this.targetOffset, value); }

        /// <summary>
        /// Each timer subscription is disposed before it is replaced, so at most one hold timer and
        /// one countdown run at a time.
        /// </summary>
        private IDisposable holdTimerObs;
        private IDisposable countDownTimerObs;

        ReactiveList<CalibrateTargetViewModel> targets = new ReactiveList<CalibrateTargetViewModel>();
        public ReactiveList<CalibrateTargetViewModel> Targets { get => this.targets; private set => this.RaiseAndSetIfChanged(ref this.targets, value); }

        private ReactiveList<CalibrateResultViewModel> results = new ReactiveList<CalibrateResultViewModel>();
        public ReactiveList<CalibrateResultViewModel> Results { get => this.results; private set => this.RaiseAndSetIfChanged(ref this.results, value); }

        /// <summary>
        /// Filled only when all four points succeed; each entry is a result position divided by
        /// ScreenWidth and ScreenHeight, so a touch inside the screen gives fractions between 0 and
        /// 1.
        /// </summary>
        private ReactiveList<Point> normalizedResults = new ReactiveList<Point>();
        public ReactiveList<Point> NormalizedResults { get => this.normalizedResults; private set => this.RaiseAndSetIfChanged(ref this.normalizedResults, value); }

        private bool running;
        public bool Running { get => this.running; private set => this.RaiseAndSetIfChanged(ref this.running, value); }

        private bool successful;
        public bool Successful { get => this.successful; private set => this.RaiseAndSetIfChanged(ref this.successful, value); }

        /// <summary>
        /// Must be set to a non-zero size before the last point is accepted; otherwise the double
        /// division in normalization yields infinity or NaN.
        /// </summary>
        private double screenWidth;
        public double ScreenWidth { get => this.screenWidth; set => this.RaiseAndSetIfChanged(ref this.screenWidth, value); }

        private double screenHeight;
        public double ScreenHeight { get => this.screenHeight; set => this.RaiseAndSetIfChanged(ref this.screenHeight, value); }

        private int remainingTime;
        public int RemainingTime { get => this.remainingTime; private set => this.RaiseAndSetIfChanged(ref this.remainingTime, value); }

        private bool processing;
        public bool Processing { get => this.processing; private set => this.RaiseAndSetIfChanged(ref this.processing, value); }

        /// <summary>
        /// 1-based index of the target being captured, kept between 1 and Results.Count by the step
        /// logic below.
        /// </summary>
        private int currentId;
        public int CurrentId { get => this.currentId; private set => this.RaiseAndSetIfChanged(ref this.currentId, value); }

        /// <summary>
        /// Start of the current still hold; reset on a press and whenever a single move exceeds 3
        /// units, so hold duration is measured from the last jump.
        /// </summary>
        DateTime timeOfDown;
        public DateTime TimeofDown { get => this.timeOfDown; private set => this.RaiseAndSetIfChanged(ref this.timeOfDown, value); }

        DateTime timeOfLastMove;
        public DateTime TimeofLastMove { get => this.timeOfLastMove; private set => this.RaiseAndSetIfChanged(ref this.timeOfLastMove, value); }

        bool holdTimerRunning;
        public bool HoldTimerRunning { get => this.holdTimerRunning; private set => this.RaiseAndSetIfChanged(ref this.holdTimerRunning, value); }

        public ReactiveCommand<Unit, Unit> StartCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> BackCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> AbortCommand { get; private set; }

        private CompositeDisposable disposables = new CompositeDisposable();

        public CalibrateViewModel()
            : this(null, null)
        {
        }

        public CalibrateViewModel(IHostWindowService hostWnd, ICommonDialogService cmnDlgSvc)
        {
            // The host window service is captured by the StartCommand lambda rather than stored in
            // a field.
            hostWnd = hostWnd ?? Splat.Locator.Current.GetService<IHostWindowService>();
            cmnDlg = cmnDlgSvc ?? Splat.Locator.Current.GetService<ICommonDialogService>();

            // initialize
            Targets = new ReactiveList<CalibrateTargetViewModel>();
            // Targets run clockwise from top-left to bottom-left, each centred on a point inset by
            // offset of the screen; subtracting size / 2 turns the centre into a top-left corner.
            // With width 1920, height 1080, size 70 and offset 0.15, target 1 sits at 1920 * 0.15
            // - 35 = 253 and 1080 * 0.15 - 35 = 127.
            Targets.AddRange(new[]
            {
                new CalibrateTargetViewModel(this, 1,
                    (width, size, offset) => width * offset - size / 2.0,
                    (height, size, offset) => height * offset - size / 2.0),
                new CalibrateTargetViewModel(this, 2,
                    (width, size, offset) => width * (1.0 - offset) - size / 2.0,
                    (height, size, offset) => height * offset - size / 2.0),
                new CalibrateTargetViewModel(this, 3,
                    (width, size, offset) => width * (1.0 - offset) - size / 2.0,
                    (height, size, offset) => height * (1.0 - offset) - size / 2.0),
                new CalibrateTargetViewModel(this, 4,
                    (width, size, offset) => width * offset - size / 2.0,
                    (height, size, offset) => height * (1.0 - offset) - size / 2.0)
            });

            // One result slot per target, with matching ids, holding the last touch position
            // recorded for that target.
            Results = new ReactiveList<CalibrateResultViewModel>();
            Results.AddRange(new[]
            {
                new CalibrateResultViewModel(this, 1) { VisualState = VisualState.Stopped },
                new CalibrateResultViewModel(this, 2) { VisualState = VisualState.Stopped },
                new CalibrateResultViewModel(this, 3) { VisualState = VisualState.Stopped },
                new CalibrateResultViewModel(this, 4) { VisualState = VisualState.Stopped },
            });

            // commands
            var canStart = this.WhenAnyValue(vm => vm.Running)
                .Select(running => !running)
                .ObserveOn(RxApp.MainThreadScheduler);

            // Going back is allowed only while a run is active and past the first target.
            var canGoBack = this.WhenAnyValue(vm => vm.Running, vm => vm.CurrentId, (r, c) => r && c > 1)
                .ObserveOn(RxApp.MainThreadScheduler);

            var canAbort = this.WhenAnyValue(vm => vm.Running)
                .ObserveOn(RxApp.MainThreadScheduler);

            StartCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async args =>
            {
                // State is reset before the dialog is shown so the first target is active and its
                // countdown is ticking when the dialog appears.
                Running = true;
                Successful = false;
                CurrentId = 1;
                CountDownTimerStart();

                await hostWnd?.ShowDialogAsync(new HostWindowSettings()
                {
                    IgnoreTaskbarOnMaximize = true,
                    ShowIconOnTitleBar = false,
                    ShowTitleBar = false,
                    ShowCloseButton = false,
                    ShowMinButton = false,
                    ShowMaxRestoreButton = false,
                    Topmost = true,
                    WindowState = WindowState.Maximized,
                    IsWindowDraggable = false,
                    TitlebarHeight = 0
                }, this);

                return Unit.Default;
            }, canStart).DisposeWith(disposables);

            // Runs on the main thread scheduler, like the timer callbacks that also change
            // CurrentId.
            BackCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async args =>
            {
                return await ProcessBack();
            }, canGoBack, RxApp.MainThreadScheduler).DisposeWith(disposables);

            AbortCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async args =>
            {
                // Abort shares the failure path, so the user is still offered a retry after
                // cancelling.
                return await ProcessError("TestCancelled");
            }, canAbort).DisposeWith(disposables);
        }

        public async Task<Unit> ProcessDown(Point currPoint)
        {
            return await Task.Run(() =>
            {
                // A press is ignored while another press is active or once CurrentId has passed
                // the last target.
                if (CurrentId <= Results.Count && !Processing)
                {
                    Processing = true;

                    Results[CurrentId - 1].Left = currPoint.X;
                    Results[CurrentId - 1].Top = currPoint.Y;

                    // Refills the running countdown for the current target without restarting its
                    // subscription.
                    RemainingTime = 60;

                    TimeofDown = DateTime.Now;
                    TimeofLastMove = DateTime.Now;
                }

                return Unit.Default;
            });
        }

        public async Task<Unit> ProcessMove(Point currPoint)
        {
            return await Task.Run(() =>
            {
                // Updated on every move, even with no active press, because the hold check below
                // compares it with TimeofDown.
                TimeofLastMove = DateTime.Now;

                if (Processing && CurrentId <= Results.Count)
                {
                    var oldPoint = new Point(Results[CurrentId - 1].Left, Results[CurrentId - 1].Top);

                    Results[CurrentId - 1].Left = currPoint.X;
                    Results[CurrentId - 1].Top = currPoint.Y;

                    // The hold timer is armed only by a move event; for example, a press at 0 s
                    // and a small move at 1.2 s switch the target to Playing. A press with no
                    // later move events never arms it.
                    if ((TimeofLastMove - TimeofDown).TotalMilliseconds > 999 && Results[CurrentId - 1].VisualState != VisualState.Playing)
                    {
                        HoldTimerStart();

                        Results[CurrentId - 1].VisualState = VisualState.Playing;
                    }

                    // Distance is measured from the previous recorded position, not the original
                    // press point, so drift of 3 units or less per event never resets the hold. A
                    // larger jump cancels the pending hold and restarts the hold clock.
                    if (GetDistanceBetweenPoints(oldPoint, currPoint) > 3)
                    {
                        Results[CurrentId - 1].VisualState = VisualState.Stopped;

                        TimeofDown = DateTime.Now;

                        HoldTimerStop();
                    }
                }

                return Unit.Default;
            });
        }

        public async Task<Unit> ProcessUp(Point point)
        {
            return await Task.Run(() =>
            {
                // Lifting before the 2-second hold timer fires cancels it, so the point is not
                // accepted and the same target stays current.
                if (Processing && CurrentId <= Results.Count)
                {
                    Results[CurrentId - 1].Left = point.X;
                    Results[CurrentId - 1].Top = point.Y;

                    Results[CurrentId - 1].VisualState = VisualState.Stopped;

                    HoldTimerStop();
                }

                // Cleared unconditionally so the next press on the current target is accepted.
                Processing = false;

                return Unit.Default;
            });
        }

        /// <summary>
        /// msgRes is a localization key for the reason text. With askUser false no dialog is shown
        /// and the run ends as failed.
        /// </summary>
        internal async Task<Unit> ProcessError(string msgRes, bool askUser = true)
        {
            CountDownTimerStop();

            Processing = false;

            string msg = LocalizationProviderHelper.GetText(msgRes);
            msg += Environment.NewLine;
            msg += Environment.NewLine;
            msg += LocalizationProviderHelper.GetText("TryAgain");

            bool retry = askUser;
            if (retry)
            {
                // Only an explicit Yes counts as retry; No, the default button, ends the run.
                retry = await cmnDlg?.ShowMessageBoxAsync(
                    msg,
                    LocalizationProviderHelper.GetText("TestFailed"),
                    WpfMessageBoxButton.YesNo,
                    WpfMessageBoxImage.Error,
                    WpfMessageBoxResult.No) == WpfMessageBoxResult.Yes;
            }

            if (!retry)
            {
                Running = false;
                Successful = false;

                ClosePopupWindow();
            }
            else
            {
                // A retry discards every recorded position and restarts the capture from target 1
                // with a fresh countdown.
                CurrentId = 1;

                foreach (CalibrateResultViewModel result in Results)
                {
                    result.Left = 0;
                    result.Top = 0;
                    result.VisualState = VisualState.Stopped;
                }

                CountDownTimerStart();
            }

            return Unit.Default;
        }

        public async Task<Unit> ProcessBack()
        {
            return await Task.Run(() =>
            {
                // Steps back one target and restarts its countdown; the earlier target's recorded
                // position stays until a new press overwrites it.
                if (CurrentId > 1)
                {
                    if (Processing)
                    {
                        Processing = false;
                        Results[CurrentId - 1].VisualState = VisualState.Stopped;
                    }

                    CurrentId = CurrentId - 1;
                    CountDownTimerStart();
                }

                return Unit.Default;
            });
        }

        private void ClosePopupWindow()
        {
            this.RaiseCloseRequest();
        }

        /// <summary>
        /// Ticks every second and decrements RemainingTime on the main thread. After 60 ticks it
        /// reaches 0, and the next tick fails TakeWhile and completes the sequence. Disposing the
        /// subscription does not trigger completion.
        /// </summary>
        private void CountDownTimerStart()
        {
            countDownTimerObs?.Dispose();
            countDownTimerObs = null;

            RemainingTime = 60;

            countDownTimerObs = Observable
                 .Interval(TimeSpan.FromSeconds(1))
                 .TakeWhile(_ => RemainingTime > 0)
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Subscribe(x =>
                    {
                        RemainingTime--;
                    },
                    async () =>
                    {
                        // Completion is posted to the main thread, so this check skips the error
                        // if a press refilled RemainingTime in the meantime.
                        if (RemainingTime == 0)
                        {
                            await ProcessError("TimeExpired");
                        }
                    });
        }

        private void CountDownTimerStop()
        {
            countDownTimerObs?.Dispose();
            countDownTimerObs = null;
        }

        /// <summary>
        /// Interval with FirstAsync fires a single time, 2 seconds after arming, so this acts as a
        /// one-shot delay that can be cancelled by disposal.
        /// </summary>
        private void HoldTimerStart()
        {
            HoldTimerRunning = true;

            holdTimerObs?.Dispose();
            holdTimerObs = null;

            holdTimerObs = Observable
                 .Interval(TimeSpan.FromSeconds(2))
                 .FirstAsync()
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Subscribe(x =>
                    {
                        // The point is accepted only if the press is still active; ProcessUp or
                        // ProcessBack clearing Processing turns a late tick into a no-op.
                        if (Processing)
                        {
                            Processing = false;

                            Results[CurrentId - 1].VisualState = VisualState.Stopped;

                            // Advances to the next target with a fresh countdown, or, after the
                            // last target, stops the countdown, normalizes and closes the dialog
                            // as successful.
                            if (CurrentId < Results.Count)
                            {
                                CurrentId = CurrentId + 1;
                                CountDownTimerStart();
                            }
                            else
                            {
                                // Got all 4 points
                                CountDownTimerStop();

                                NormalizedResults.Clear();
                                foreach (CalibrateResultViewModel result in Results)
                                {
                                    // For example, Left 253 on a 1920-wide screen normalizes to
                                    // about 0.132.
                                    NormalizedResults.Add(new Point(result.Left / ScreenWidth, result.Top / ScreenHeight));
                                }

                                Running = false;
                                Successful = true;

                                ClosePopupWindow();
                            }
                        }
                    });
        }

        private void HoldTimerStop()
        {
            HoldTimerRunning = false;

            holdTimerObs?.Dispose();
            holdTimerObs = null;
        }

        /// <summary>
        /// Euclidean distance; for example, (0,0) and (3,4) are 5 apart, which exceeds the 3-unit
        /// movement threshold in ProcessMove.
        /// </summary>
        public static double GetDistanceBetweenPoints(Point p1, Point p2)
        {
            double x = p1.X - p2.X;
            double y = p1.Y - p2.Y;
            return Math.Sqrt(x * x + y * y);
        }

        private bool disposed;

        /// <summary>
        /// Releases both timers and the commands only once; the base class is called on every
        /// invocation.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    countDownTimerObs?.Dispose();
                    countDownTimerObs = null;

                    holdTimerObs?.Dispose();
                    holdTimerObs = null;

                    disposables?.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
