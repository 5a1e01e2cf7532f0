/*
 * Runs a timed drawing test in which the user presses on a start panel, drags the pointer through
 * a chain of panels and releases on an end panel. StartCommand loads sizes and a timeout from the
 * device monitor's draw test settings, resets the attempt, starts a one-second countdown and shows
 * this view model in a maximized, topmost host window. Pointer input goes through the Process*
 * methods, which record points, track the furthest panel Id and end the attempt as passed or
 * failed. Status gates every command. Each outcome is pushed on Complete (true for passed, false
 * for failed) and closes the window, unless the user chooses to retry after an error. Path and
 * filler sizes given in millimetres are turned into pixels using the monitor's screen resolution
 * and physical size.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using System.Reactive.Disposables;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.AttachedProperties;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Resources;

#endregion

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// View model for the drawing test: it holds the panel layout, the recorded pointer points, the
    /// countdown and the pass or fail state machine.
    /// </summary>
    public class DrawTestViewModel : HostWindowViewModel, ITestable, INotifyPropertyChanged
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly ICommonDialogService cmnDlg;
        /// <summary>
        /// Static, so one lock is shared by every instance; it guards each Add and Clear on Points,
        /// which run on both the UI thread and thread-pool threads.
        /// </summary>
        private static readonly object pointsGuard = new object();
        /// <summary>
        /// The running countdown subscription. It is replaced on each resume and disposed on pause,
        /// stop and Dispose. It is kept outside the composite so that it can be swapped per
        /// attempt.
        /// </summary>
        private IDisposable timerObs;
        /// <summary>
        /// Emits true when an attempt passes and false when it fails; callers see it through
        /// Complete.
        /// </summary>
        private readonly Subject<bool> completeObs;
        private TestStatus status;
        /// <summary>
        /// Becomes true only after a press on panel 1. Until then, enter, move and up events record
        /// nothing.
        /// </summary>
        private bool mouseDownProcessed;
        private int remainingTime;
        private bool isShowing;
        private ObservableAsPropertyHelper<double> pathHeight;
        private ObservableAsPropertyHelper<double> pathWidth;
        private ObservableAsPropertyHelper<double> fillerHeight;
        private ObservableAsPropertyHelper<double> fillerWidth;
        private bool disposed;

        [Obsolete("Only use for design mode support")]
        public DrawTestViewModel() : this(null, null, null)
        {
        }

        /// <summary>
        /// Sets up the panels and point list, then the commands and their Status-based guards, then
        /// the pixel-size pipelines. All subscriptions are added to disposables so that Dispose
        /// releases them.
        /// </summary>
        public DrawTestViewModel(IReactiveDeviceMonitor monitor, IHostWindowService hostWnd, ICommonDialogService cmnDlgSvc)
        {
            Monitor = monitor;
            cmnDlg = cmnDlgSvc;

            Id = 5;
            Name = LocalizationProviderHelper.GetText("DrawTest");
            // The subject is added to disposables, so Complete stops working after Dispose.
            completeObs = new Subject<bool>().DisposeWith(disposables);

            Panels = new ReactiveList<DrawTestPanelViewModel>();
            // Panel Ids follow the path to be drawn: row 1 runs left to right (1–4), column 4 goes
            // down (5 in row 2, 6 in row 3), row 3 runs right to left (7–9), column 1 goes down
            // (10, 11), and row 5 runs left to right (12–14). The list is not in Id order (6 comes
            // before 5, 11 before 10), so a list index is not an Id. Fourteen panels means the End
            // panel's Id equals Panels.Count, which is how ProcessMouseEnter and ProcessMouseUp
            // detect the finish. The connector panels in rows 2 and 4 use -2 vertical margins to
            // overlap their neighbours' borders.
            Panels.AddRange(new[]
            {
                new DrawTestPanelViewModel(this)
                {
                    Id = 1,
                    Row = 1,
                    Column = 1,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(2, 2, 1, 2),
                    Label = LocalizationProviderHelper.GetText("Start")
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 2,
                    Row = 1,
                    Column = 2,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 3,
                    Row = 1,
                    Column = 3,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 4,
                    Row = 1,
                    Column = 4,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 2, 0)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 6,
                    Row = 3,
                    Column = 4,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 0, 2, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 5,
                    Row = 2,
                    Column = 4,
                    Margin = new Thickness(0, -2, 0, -2),
                    BorderThickness = new Thickness(2, 0, 2, 0)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 7,
                    Row = 3,
                    Column = 3,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 8,
                    Row = 3,
                    Column = 2,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 9,
                    Row = 3,
                    Column = 1,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(2, 2, 0, 0)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 11,
                    Row = 5,
                    Column = 1,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(2, 0, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 10,
                    Row = 4,
                    Column = 1,
                    Margin = new Thickness(0, -2, 0, -2),
                    BorderThickness = new Thickness(2, 0, 2, 0)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 12,
                    Row = 5,
                    Column = 2,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 13,
                    Row = 5,
                    Column = 3,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                },
                new DrawTestPanelViewModel(this)
                {
                    Id = 14,
                    Row = 5,
                    Column = 4,
                    Margin = new Thickness(0),
                    BorderThickness = new Thickness(1, 2, 2, 2),
                    Label = LocalizationProviderHelper.GetText("End")
                }
            });

            // Replaces the initializer's list. Each count change raises Points on the main thread
            // so that bindings re-read the collection, even when points are added from thread-pool
            // threads.
            Points = new ReactiveList<Point>();
            Points.CountChanged.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(Points))).DisposeWith(disposables);


            // Reset is enabled while Running, Passed or Failed. Start is enabled while Idle,
            // Passed or Failed. Pause/Resume and Abort are enabled only while Running or Paused.
            // Mouse commands are enabled only while Running.
            var resetObs =
                this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running || s == TestStatus.Passed ||
                                                        s == TestStatus.Failed)
                    .ObserveOn(RxApp.MainThreadScheduler);
            var startObs =
                this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running || s == TestStatus.Paused)
                    .ObserveOn(RxApp.MainThreadScheduler);
            var mouseObs =
                this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running)
                    .ObserveOn(RxApp.MainThreadScheduler);
            // Sets Status to Idle and restores the Waiting message on a thread-pool thread. The
            // command parameter is ignored.
            ResetCommand =
                ReactiveCommand.CreateFromTask<bool, Unit>(canExecute: resetObs, execute: async args =>
                {
                    return await Task.Run(() =>
                    {
                        Status = TestStatus.Idle;
                        Message = LocalizationProviderHelper.GetText("Waiting");
                        return Unit.Default;
                    });
                }).DisposeWith(disposables);
            // Start can run while Status is Idle, Passed or Failed.
            var canStartObs =
                this.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Idle || s == TestStatus.Passed ||
                                                        s == TestStatus.Failed)
                    .ObserveOn(RxApp.MainThreadScheduler);
            StartCommand =
                ReactiveCommand.CreateFromTask<bool, Unit>(canExecute: canStartObs, execute: async args =>
                {
                    // When the monitor has no draw test settings, the test fails at once with
                    // TestConfigMissing and never opens the window.
                    if (ParseMedia(monitor))
                    {
                        // State is reset and the countdown starts before the dialog is shown, so
                        // the timer is already running when the window appears. The awaited dialog
                        // returns only after the window closes, for example through
                        // ClosePopupWindow.
                        TestStart();

                        bool? res = await hostWnd.ShowDialogAsync(
                            new HostWindowSettings
                            {
                                IgnoreTaskbarOnMaximize = true,
                                ShowIconOnTitleBar = false,
                                ShowTitleBar = false,
                                ShowCloseButton = false,
                                ShowMinButton = false,
                                ShowMaxRestoreButton = false,
                                Topmost = true,
                                WindowState = WindowState.Maximized,
                                UseNoneWindowStyle = true
                            }, this);
                    }
                    else
                    {
                        var message = LocalizationProviderHelper.GetText("TestConfigMissing");
                        await cmnDlg.ShowMessageBoxAsync(message,
                                LocalizationProviderHelper.GetText("TestFailed"),
                                WpfMessageBoxButton.OK,
                                WpfMessageBoxImage.Exclamation);
                        Status = TestStatus.Failed;
                        Message = message;
                        // Reports the failure on Complete after the message box is dismissed and
                        // Status is set.
                        completeObs.OnNext(false);
                    }

                    return Unit.Default;
                }).DisposeWith(disposables);
            // Toggles based on Status at the moment it runs: Running pauses, and anything else (in
            // practice Paused, given startObs) resumes with the time that is left.
            PauseResumeCommand =
                ReactiveCommand.CreateFromTask<bool, Unit>(canExecute: startObs, execute: async args =>
                {
                    return await Task.Run(() =>
                    {
                        if (Status == TestStatus.Running)
                        {
                            TestPause();
                        }
                        else
                        {
                            TestResume();
                        }

                        return Unit.Default;
                    });
                }).DisposeWith(disposables);
            // The boolean command parameter becomes askUser. True offers a retry dialog; false
            // fails the test immediately.
            AbortCommand =
                ReactiveCommand.CreateFromTask<bool, Unit>(canExecute: startObs, execute: async args =>
                    {
                        await ProcessError("TestCancelled", args);
                        return Unit.Default;
                    })
                    .DisposeWith(disposables);

            // The command route passes -1 as the panel Id, which the Process* methods treat as no
            // panel. For example, ProcessMouseEnter reports OutOfBounds for it.
            MouseEnterCommand =
                ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(canExecute: mouseObs,
                    execute: async args =>
                    {
                        return await ProcessMouseEnter(args.Point, -1);
                    }).DisposeWith(disposables);
            MouseDownCommand =
                ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(canExecute: mouseObs,
                    execute: async args =>
                    {
                        return await ProcessMouseDown(args.Point, -1);
                    }).DisposeWith(disposables);
            MouseMoveCommand =
                ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(canExecute: mouseObs,
                    execute: async args =>
                    {
                        return await ProcessMouseMove(args.Point, -1);
                    }).DisposeWith(disposables);
            MouseUpCommand =
                ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(canExecute: mouseObs,
                    execute: async args =>
                    {
                        return await ProcessMouseUp(args.Point, -1);
                    }).DisposeWith(disposables);

            // Recomputes FillerWidth whenever the filler millimetres, the screen pixel width or
            // the device millimetre width changes. CombineLatest waits until each source has
            // produced a value.
            this.WhenAnyValue(x => x.FillerWidthMM).CombineLatest(
                monitor.WhenAnyValue(x => x.ScreenWidthPX), monitor.WhenAnyValue(x => x.DeviceWidthMM),
                (fillMM, scnPX, scnMM) => { return CalculateFillerValue(fillMM, scnPX, scnMM); })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.FillerWidth, out fillerWidth).DisposeWith(disposables);

            this.WhenAnyValue(x => x.FillerHeightMM).CombineLatest(
                monitor.WhenAnyValue(x => x.ScreenHeightPX), monitor.WhenAnyValue(x => x.DeviceHeightMM),
                (fillMM, scnPX, scnMM) => { return CalculateFillerValue(fillMM, scnPX, scnMM); })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.FillerHeight, out fillerHeight).DisposeWith(disposables);

            // PathWidth uses the millimetre value when one is configured and otherwise falls back
            // to PathWidthPX. It is recomputed whenever any of the four inputs changes.
            this.WhenAnyValue(x => x.PathWidthPX)
                .CombineLatest(this.WhenAnyValue(x => x.PathWidthMM),
                    monitor.WhenAnyValue(x => x.ScreenWidthPX),
                    monitor.WhenAnyValue(x => x.DeviceWidthMM),
                    (pathPX, pathMM, scnPX, scnMM) => { return CalculatePathValue(pathPX, pathMM, scnPX, scnMM); })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.PathWidth, out pathWidth).DisposeWith(disposables);

            this.WhenAnyValue(x => x.PathHeightPX)
                .CombineLatest(this.WhenAnyValue(x => x.PathHeightMM),
                    monitor.WhenAnyValue(x => x.ScreenHeightPX),
                    monitor.WhenAnyValue(x => x.DeviceHeightMM),
                    (pathPX, pathMM, scnPX, scnMM) => { return CalculatePathValue(pathPX, pathMM, scnPX, scnMM); })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.PathHeight, out pathHeight).DisposeWith(disposables);
        }

        /// <summary>
        /// Converts millimetres to pixels using the screen's pixels-per-millimetre. For example, 10
        /// mm on a 1920 px, 480 mm screen gives 10 × 1920 / 480 = 40 px. It returns 0 when the
        /// filler is not positive (including the -1 default) or the physical size is unknown (0 or
        /// less).
        /// </summary>
        private static double CalculateFillerValue(double fillMM, double scnPX, double scnMM)
        {
            if (fillMM > 0 && scnMM > 0)
            {
                return fillMM * scnPX / scnMM;
            }

            return 0;
        }

        /// <summary>
        /// -1 marks that no physical size is set. Any other pathMM is converted while the screen
        /// size is known: 200 mm on 1920 px / 480 mm gives 800 px. Otherwise the pixel size is
        /// returned unchanged, 800 by default.
        /// </summary>
        private static double CalculatePathValue(double pathPX, double pathMM, double scnPX, double scnMM)
        {
            if (pathMM != -1 && scnMM > 0)
            {
                return pathMM * scnPX / scnMM;
            }

            return pathPX;
        }

        #region Properties

        public IReactiveDeviceMonitor Monitor { get; private set; }

        public int Id { get; private set; }

        public string Name { get; private set; }

        private bool isChecked = true;

        /// <summary>
        /// Starts true and is not changed anywhere in the code shown here.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set { this.RaiseAndSetIfChanged(ref isChecked, value); }
        }

        public TestStatus Status
        {
            get { return status; }
            private set { this.RaiseAndSetIfChanged(ref status, value); }
        }

        /// <summary>
        /// Starts at the Waiting text. It is later set to the failure reason or to Passed.
        /// </summary>
        private string message = LocalizationProviderHelper.GetText("Waiting");

        public string Message
        {
            get { return message; }
            private set { this.RaiseAndSetIfChanged(ref message, value); }
        }

        public bool MouseDownProcessed
        {
            get { return mouseDownProcessed; }
            private set { this.RaiseAndSetIfChanged(ref mouseDownProcessed, value); }
        }

        /// <summary>
        /// Number of countdown ticks for one attempt. Ticks come every second, so 60 means one
        /// minute. It is overwritten from the settings by ParseMedia.
        /// </summary>
        private int testTimeout = 60;

        public int TestTimeout
        {
            get { return testTimeout; }
            private set { this.RaiseAndSetIfChanged(ref testTimeout, value); }
        }

        /// <summary>
        /// Decremented once per tick while Running. It is restored to TestTimeout by TestStart but
        /// not by TestResume, so a paused attempt continues from where it stopped.
        /// </summary>
        public int RemainingTime
        {
            get { return remainingTime; }
            private set { this.RaiseAndSetIfChanged(ref remainingTime, value); }
        }

        public bool IsShowing
        {
            get { return isShowing; }
            set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        private bool canStart = true;

        public bool CanStart
        {
            get { return canStart; }
            set { this.RaiseAndSetIfChanged(ref canStart, value); }
        }

        private ReactiveList<DrawTestPanelViewModel> panels = new ReactiveList<DrawTestPanelViewModel>();

        public ReactiveList<DrawTestPanelViewModel> Panels
        {
            get { return panels; }
            set { this.RaiseAndSetIfChanged(ref panels, value); }
        }

        private ReactiveList<Point> points = new ReactiveList<Point>();

        public ReactiveList<Point> Points
        {
            get { return points; }
            set { this.RaiseAndSetIfChanged(ref points, value); }
        }

        /// <summary>
        /// Highest panel Id entered during the current attempt. It is -1 before any run, 0 after
        /// TestStart and 1 after a valid press on the start panel.
        /// </summary>
        private int maximumId = -1;

        public int MaximumId
        {
            get { return maximumId; }
            set { this.RaiseAndSetIfChanged(ref maximumId, value); }
        }

        /// <summary>
        /// Used as the path size only while PathWidthMM is -1 or the device's physical width is not
        /// known.
        /// </summary>
        private double pathWidthPX = 800;

        public double PathWidthPX
        {
            get { return pathWidthPX; }
            set { this.RaiseAndSetIfChanged(ref pathWidthPX, value); }
        }

        private double pathHeightPX = 800;

        public double PathHeightPX
        {
            get { return pathHeightPX; }
            set { this.RaiseAndSetIfChanged(ref pathHeightPX, value); }
        }

        /// <summary>
        /// -1 means there is no millimetre size, so CalculatePathValue uses PathWidthPX.
        /// </summary>
        private double pathWidthMM = -1;

        public double PathWidthMM
        {
            get { return pathWidthMM; }
            set { this.RaiseAndSetIfChanged(ref pathWidthMM, value); }
        }

        private double pathHeightMM = -1;

        public double PathHeightMM
        {
            get { return pathHeightMM; }
            set { this.RaiseAndSetIfChanged(ref pathHeightMM, value); }
        }


        /// <summary>
        /// -1 (or any value that is not positive) makes FillerWidth 0.
        /// </summary>
        private double fillerWidthMM = -1;

        public double FillerWidthMM
        {
            get { return fillerWidthMM; }
            set { this.RaiseAndSetIfChanged(ref fillerWidthMM, value); }
        }

        private double fillerHeightMM = -1;

        public double FillerHeightMM
        {
            get { return fillerHeightMM; }
            set { this.RaiseAndSetIfChanged(ref fillerHeightMM, value); }
        }

        /// <summary>
        /// Values come from the pipelines built in the constructor and are updated on the main
        /// thread.
        /// </summary>
        public double PathHeight => pathHeight.Value;

        public double PathWidth => pathWidth.Value;

        public double FillerHeight => fillerHeight.Value;

        public double FillerWidth => fillerWidth.Value;

        #endregion

        #region Commands

        public ReactiveCommand<bool, Unit> ResetCommand { get; private set; }

        public ReactiveCommand<bool, Unit> StartCommand { get; private set; }

        public ReactiveCommand<bool, Unit> PauseResumeCommand { get; private set; }

        public ReactiveCommand<bool, Unit> AbortCommand { get; private set; }

        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseEnterCommand { get; private set; }

        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseDownCommand { get; private set; }

        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseUpCommand { get; private set; }

        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseMoveCommand { get; private set; }

        #endregion

        #region Observables

        /// <summary>
        /// Subscribers get one value per finished attempt: true for passed, false for failed,
        /// cancelled, timed out or missing configuration. A failure that the user retries emits
        /// nothing.
        /// </summary>
        public IObservable<bool> Complete => completeObs;

        #endregion

        #region Events

        /// <summary>
        /// Does nothing until a press on panel 1 has armed recording. The point is recorded before
        /// the Id is checked, so an out-of-bounds point still appears in Points. Entering the panel
        /// whose Id equals Panels.Count (14, the End panel) passes the test.
        /// </summary>
        internal async Task<Unit> ProcessMouseEnter(Point point, int currentId)
        {
            if (MouseDownProcessed)
            {
                lock (pointsGuard)
                {
                    Points.Add(point);
                }

                // -1 means the pointer entered an area outside every panel. This ends the attempt
                // with OutOfBounds and offers a retry.
                if (currentId == -1)
                {
                    await ProcessError("OutOfBounds", true);
                    return Unit.Default;
                }

                MaximumId = Math.Max(MaximumId, currentId);

                if (currentId == Panels.Count)
                {
                    await ProcessPassed();
                }
            }
            return Unit.Default;
        }

        /// <summary>
        /// A press is accepted only on panel 1. A press anywhere else fails the attempt with
        /// MustBeginAtStart, even if recording is already armed.
        /// </summary>
        internal async Task<Unit> ProcessMouseDown(Point point, int currentId)
        {
            if (currentId != 1)
            {
                await ProcessError("MustBeginAtStart", true);
            }
            else
            {
                MaximumId = 1;
                MouseDownProcessed = true;
                lock (pointsGuard)
                {
                    Points.Add(point);
                }
            }
            return Unit.Default;
        }

        /// <summary>
        /// Runs on a thread pool thread, which is why the lock is needed. It only records the point
        /// and checks no panel Id.
        /// </summary>
        internal Task<Unit> ProcessMouseMove(Point point, int currentId)
        {
            return Task.Run(() =>
            {
                if (MouseDownProcessed)
                {
                    lock (pointsGuard)
                    {
                        Points.Add(point);
                    }
                }
                return Unit.Default;
            });
        }

        /// <summary>
        /// A release while armed ends the attempt: it passes on the End panel and fails with
        /// MustDrawUntilEnd anywhere else. A release before a valid press is ignored.
        /// </summary>
        internal async Task<Unit> ProcessMouseUp(Point point, int currentId)
        {
            if (MouseDownProcessed)
            {
                lock (pointsGuard)
                {
                    Points.Add(point);
                }

                if (currentId == Panels.Count)
                {
                    await ProcessPassed();
                }
                else
                {
                    await ProcessError("MustDrawUntilEnd", true);
                }
            }
            return Unit.Default;
        }

        /// <summary>
        /// Resets everything for a new attempt and then starts the countdown. It is called by
        /// StartCommand and by ProcessError when the user chooses to retry.
        /// </summary>
        private void TestStart()
        {
            MaximumId = 0;
            MouseDownProcessed = false;
            RemainingTime = TestTimeout;

            lock (pointsGuard)
            {
                Points.Clear();
            }

            TestResume();
        }

        /// <summary>
        /// Disposing the previous subscription first ensures that only one countdown runs. With
        /// RemainingTime 3, ticks 1–3 decrement it to 0, and tick 4 fails the TakeWhile check,
        /// which completes the sequence. The completion handler then sees 0 and reports
        /// TimeExpired.
        /// </summary>
        private void TestResume()
        {
            timerObs?.Dispose();
            timerObs = null;

            Status = TestStatus.Running;
            timerObs = Observable.Interval(TimeSpan.FromSeconds(1))
                .TakeWhile((_) => RemainingTime > 0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((x) => { RemainingTime--; },
                    async () =>
                    {
                        // Completion is only reached when the countdown ran out, because disposal
                        // through pause or stop unsubscribes without completing. The check guards
                        // against any other path.
                        if (RemainingTime == 0)
                        {
                            await ProcessError("TimeExpired", true);
                        }
                    });
        }

        /// <summary>
        /// Disarms recording, so after a resume the user must press on panel 1 again. Points
        /// collected so far are kept until the next TestStart.
        /// </summary>
        private void TestPause()
        {
            MouseDownProcessed = false;
            Status = TestStatus.Paused;
            timerObs?.Dispose();
            timerObs = null;
        }

        /// <summary>
        /// Same as pausing, but leaves Status at Idle. ProcessError and ProcessPassed then set the
        /// final status.
        /// </summary>
        private void TestStop()
        {
            MouseDownProcessed = false;
            Status = TestStatus.Idle;
            timerObs?.Dispose();
            timerObs = null;
        }

        /// <summary>
        /// Stops the attempt first so that no further ticks or input count. It then shows the
        /// reason followed by a blank line and the TryAgain text, with No as the default. Yes
        /// restarts in the same window; No, or askUser false, marks the test failed, emits false on
        /// Complete and requests the window to close.
        /// </summary>
        internal async Task ProcessError(string msgRes, bool askUser = true)
        {
            TestStop();

            var message = LocalizationProviderHelper.GetText(msgRes);
            var retry = message + Environment.NewLine + Environment.NewLine +
                            LocalizationProviderHelper.GetText("TryAgain");

            if (askUser && await cmnDlg.ShowMessageBoxAsync(retry,
                    LocalizationProviderHelper.GetText("TestFailed"),
                    WpfMessageBoxButton.YesNo,
                    WpfMessageBoxImage.Exclamation,
                    WpfMessageBoxResult.No) == WpfMessageBoxResult.Yes)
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
        }

        /// <summary>
        /// Runs on a thread pool thread. It stops the countdown, marks the test passed, emits true
        /// on Complete and asks the host window to close.
        /// </summary>
        internal Task ProcessPassed()
        {
            return Task.Run(() =>
            {
                TestStop();
                Status = TestStatus.Passed;
                Message = LocalizationProviderHelper.GetText("Passed");
                completeObs.OnNext(true);
                ClosePopupWindow();
            });
        }

        /// <summary>
        /// Raises the base class close request, which the host window service handles.
        /// </summary>
        private void ClosePopupWindow()
        {
            base.RaiseCloseRequest();
        }

        /// <summary>
        /// Copies the timeout and sizes from the monitor's draw test settings. Setting the size
        /// properties triggers the constructor's pipelines, so PathWidth and the other computed
        /// sizes update. It returns false and leaves the previous values in place when there are no
        /// settings.
        /// </summary>
        private bool ParseMedia(IReactiveDeviceMonitor monitor)
        {
            var drawTestMedia = monitor.DrawTestSettings;
            if (monitor.DrawTestSettings != null)
            {
                TestTimeout = drawTestMedia.TestTimeout;
                PathWidthPX = drawTestMedia.Width;
                PathHeightPX = drawTestMedia.Height;
                PathWidthMM = drawTestMedia.PhysicalWidth;
                PathHeightMM = drawTestMedia.PhysicalHeight;
                FillerWidthMM = drawTestMedia.FillerWidth;
                FillerHeightMM = drawTestMedia.FillerHeight;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same ratio as CalculateFillerValue but without guards: 10 mm, 1920 px, 480 mm gives 40
        /// px, while a physical size of 0 yields infinity or NaN under double division.
        /// </summary>
        public static double MillimetresToPixels(double mm, double pixels, double physical)
        {
            return mm * pixels / physical;
        }

        #endregion

        #region IDispose

        /// <summary>
        /// The disposed flag makes repeated calls release resources only once. The timer is
        /// disposed separately because it is not in the composite. The composite releases the
        /// commands, the Complete subject, the property helpers and the Points subscription. The
        /// base Dispose is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                timerObs?.Dispose();
                timerObs = null;
                disposables?.Dispose();
            }

            disposed = true;

            base.Dispose(disposing);
        }

        #endregion
    }
}
