/*
 * Runs a timed stylus or eraser size calibration in a full-screen dialog and measures the contact
 * width reported by the touch device. StartCommand checks that touch rejection is off, picks the
 * multipliers and millimetre limits for the mode, resets the shared counters and touch table,
 * starts a 60-second countdown and opens the dialog. Touch frames from the monitor are handled one
 * at a time and grow SizeMillimetres as the pen moves, and the accepted size band and its areas
 * are derived from that value. The session ends after enough movement, on abort, or when the timer
 * expires and the user declines to retry.
 */
namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    using ReactiveUI;
    using SelbeVio;
    using SelbeVio.Dashboard.Core;
    using SelbeVio.Dashboard.Core.Helpers;
    using SelbeVio.Dashboard.Core.Models;
    using SelbeVio.Dashboard.Diagnostics.ViewModels;
    using SelbeVio.Dashboard.Resources.Services;
    using SelbeVio.Upgrade;
    using SelbeVio.Win32Api;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    public class CalibrateStylusViewModel : HostWindowViewModel
    {
        /// <summary>
        /// Resolved from the Splat locator when the constructor gets null. Set to null on dispose.
        /// </summary>
        ICommonDialogService commonDlg;
        /// <summary>
        /// Current countdown subscription, or null when no countdown is running. It is disposed
        /// before each restart so that only one timer ticks at a time.
        /// </summary>
        IDisposable countDownTimerObs;
        /// <summary>
        /// Touch ids seen in a Begin state. A Report is only measured when its id is here, and the
        /// table is cleared at each reset.
        /// </summary>
        Dictionary<int, SelbeVioTouch> touches;
        ReactiveStencil stencil;
        /// <summary>
        /// Drives command availability: Start is enabled only while this is false, and Reset and
        /// Abort only while it is true.
        /// </summary>
        bool running;
        /// <summary>
        /// Gate for ProcessTouchFrame. When false, incoming frames are ignored entirely.
        /// </summary>
        bool processing;
        StylusMode calibrationMode;
        int remainingTime;
        int touchCount;
        double sizeMillimetres;
        double sizeMillimetresMin;
        double sizeMillimetresMax;
        ObservableAsPropertyHelper<double> sizePixels;
        ObservableAsPropertyHelper<double> sizeMinimum;
        ObservableAsPropertyHelper<double> sizeMaximum;
        ObservableAsPropertyHelper<double> areaMinimum;
        ObservableAsPropertyHelper<double> areaMaximum;
        bool disposed;

        [Obsolete("Only use for design mode support")]
        public CalibrateStylusViewModel()
            : this(null, null, null, null)
        {
        }
    
        string calibrationName = string.Empty;
        string sizeName = string.Empty;
    
        /// <summary>
        /// Both multipliers start at 1.0, so before the first start the band's bounds equal
        /// SizeMillimetres, limited by the min and max millimetre values.
        /// </summary>
        double sizeMultiplierMin = 1.0d;
        double sizeMultiplierMax = 1.0d;

        SelbeVioTouch preTouch = new SelbeVioTouch();

        readonly CompositeDisposable disposables = new CompositeDisposable();

        public CalibrateStylusViewModel(IReactiveDeviceMonitor monitor, IScreenUnitConverter screenUnit, IHostWindowService hostWnd, ICommonDialogService commonDlg)
        {
            // Missing monitor and host window services fall back to the Splat locator. screenUnit
            // is used as passed.
            monitor = monitor ?? Splat.Locator.Current.GetService<IReactiveDeviceMonitor>();
            hostWnd = hostWnd ?? Splat.Locator.Current.GetService<IHostWindowService>();
            this.commonDlg = commonDlg ?? Splat.Locator.Current.GetService<ICommonDialogService>();

            touches = new Dictionary<int, SelbeVioTouch>();
            Stencil = ReactiveStencil.Find("D03_Grid Test");

            // SizePixels follows SizeMillimetres, converted by the screen unit service to physical
            // pixels. It starts at 0.
            screenUnit.ScaleWidthUnitToPixelsObservable(this.WhenAnyValue(x => x.SizeMillimetres), ScreenUnit.PhysicalPixels)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.SizePixels, out sizePixels, 0.0d)
                .DisposeWith(disposables);

            // Lower bound of the accepted band is the size scaled by the mode's multiplier,
            // rounded to 2 decimals and floored at SizeMillimetresMin. For example, a stylus at 10
            // mm gives 10 * 0.2 = 2.0, and max(2.0, 0) = 2.0.
            this.WhenAnyValue(x => x.SizeMillimetres, x => x.SizeMultiplierMin, x => x.SizeMillimetresMin, (size, mult, min) =>
                {
                    return Math.Max(Math.Round(size * mult, 2, MidpointRounding.AwayFromZero), min);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.SizeMinimum, out sizeMinimum, 0.0d)
                .DisposeWith(disposables);

            // Upper bound is the scaled size capped at SizeMillimetresMax. For example, a stylus
            // at 10 mm gives 12.0, which is under the cap of 25. An eraser at 100 mm gives 120,
            // which is capped to 115.
            this.WhenAnyValue(x => x.SizeMillimetres, x => x.SizeMultiplierMax, x => x.SizeMillimetresMax, (size, mult, max) =>
                {
                    return Math.Min(Math.Round(size * mult, 2, MidpointRounding.AwayFromZero), max);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.SizeMaximum, out sizeMaximum, 0.0d)
                .DisposeWith(disposables);

            // Areas are circle areas of the bound diameters, rounded to whole units. A 12 mm
            // diameter gives pi * 144 / 4 ≈ 113.1, which rounds to 113.
            this.WhenAnyValue(x => x.SizeMinimum, size =>
                {
                    return ConvertDiameterToArea(size);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.AreaMinimum, out areaMinimum, 0.0)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.SizeMaximum, size =>
                {
                    return ConvertDiameterToArea(size);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.AreaMaximum, out areaMaximum, 0.0)
                .DisposeWith(disposables);

            // Each frame becomes a deferred task, and Concat runs them strictly in arrival order.
            // A frame is never processed while the previous one is still running.
            disposables.Add(monitor.TouchFrameReportObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(frame => Observable.FromAsync(() => ProcessTouchFrame(frame)))
                .Concat()
                .Subscribe());

            // Start is only allowed when a device is attached and no calibration is running.
            var ivInvoke = monitor.WhenAnyValue(x => x.Device)
                .CombineLatest(this.WhenAnyValue(vm => vm.Running), (device, running) =>
                {
                    return device != null && !running;
                })
                .ObserveOn(RxApp.MainThreadScheduler);

            var ivRun = this.WhenAnyValue(vm => vm.Running)
                .ObserveOn(RxApp.MainThreadScheduler);

            StartCommand = ReactiveCommand.CreateFromTask<StylusMode, bool>(async (mode) =>
                {
                    return await ProcessStartCommand(monitor, hostWnd, mode);
                }, ivInvoke).DisposeWith(disposables);

            ResetCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async (_) =>
                {
                    return await ProcessReset();
                }, ivRun).DisposeWith(disposables);

            AbortCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async (_) =>
                {
                    return await ProcessAbort();
                }, ivRun).DisposeWith(disposables);
        }

        public ReactiveStencil Stencil
        {
            get => stencil;
            private set => this.RaiseAndSetIfChanged(ref stencil, value);
        }

        public bool Running
        {
            get => running;
            private set => this.RaiseAndSetIfChanged(ref running, value);
        }

        public bool Processing
        {
            get => processing;
            private set => this.RaiseAndSetIfChanged(ref processing, value);
        }

        public StylusMode CalibrationMode
        {
            get => calibrationMode;
            private set => this.RaiseAndSetIfChanged(ref calibrationMode, value);
        }

        public string CalibrationName
        {
            get => calibrationName;
            private set => this.RaiseAndSetIfChanged(ref calibrationName, value);
        }

        public string SizeName
        {
            get => sizeName;
            private set => this.RaiseAndSetIfChanged(ref sizeName, value);
        }

        public int RemainingTime
        {
            get => remainingTime;
            private set => this.RaiseAndSetIfChanged(ref remainingTime, value);
        }

        public int TouchCount
        {
            get => touchCount;
            private set => this.RaiseAndSetIfChanged(ref touchCount, value);
        }

        public double SizeMillimetres
        {
            get => sizeMillimetres;
            private set => this.RaiseAndSetIfChanged(ref sizeMillimetres, value);
        }

        public double SizeMillimetresMin
        {
            get => sizeMillimetresMin;
            private set => this.RaiseAndSetIfChanged(ref sizeMillimetresMin, value);
        }

        public double SizeMillimetresMax
        {
            get => sizeMillimetresMax;
            private set => this.RaiseAndSetIfChanged(ref sizeMillimetresMax, value);
        }

        public double SizeMultiplierMin
        {
            get => sizeMultiplierMin;
            private set => this.RaiseAndSetIfChanged(ref sizeMultiplierMin, value);
        }

        public double SizeMultiplierMax
        {
            get => sizeMultiplierMax;
            private set => this.RaiseAndSetIfChanged(ref sizeMultiplierMax, value);
        }

        public SelbeVioTouch PreTouch
        {
            get => preTouch;
            private set => this.RaiseAndSetIfChanged(ref preTouch, value);
        }

        public double SizePixels => sizePixels.Value;
        public double SizeMinimum => sizeMinimum.Value;
        public double SizeMaximum => sizeMaximum.Value;
        public double AreaMinimum => areaMinimum.Value;
        public double AreaMaximum => areaMaximum.Value;
        public ReactiveCommand<StylusMode, bool> StartCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ResetCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> AbortCommand { get; private set; }

        #region Command Helpers
        private async Task<bool> ProcessStartCommand(IReactiveDeviceMonitor monitor, IHostWindowService hostWnd, StylusMode mode)
        {
            var touchRejectEnable = await monitor.Device.GetTouchRejectEnableAsync();
            if (touchRejectEnable.Failed)
            {
                await commonDlg.ShowMessageBoxAsync(LocalizationProviderHelper.GetText("FailureReadingTouchRejection"),
                    LocalizationProviderHelper.GetText("CalibrationFailed"),
                    WpfMessageBoxButton.OK,
                    WpfMessageBoxImage.Warning);
                return false;
            }

            if (touchRejectEnable.Data)
            {
                await commonDlg.ShowMessageBoxAsync(LocalizationProviderHelper.GetText("TurnOffTouchRejection"),
                    LocalizationProviderHelper.GetText("CalibrationFailed"),
                    WpfMessageBoxButton.OK,
                    WpfMessageBoxImage.Warning);
                return false;
            }

            // Assigns CalibrationMode and switches on the new value. Any mode other than Stylus
            // gets the eraser settings.
            switch (CalibrationMode = mode)
            {
                case StylusMode.Stylus:
                    CalibrationName = LocalizationProviderHelper.GetText("CalibrateStylus");
                    SizeName = LocalizationProviderHelper.GetText("StylusSize");
                    SizeMultiplierMin = 0.2;
                    SizeMultiplierMax = 1.2;
                    // Stylus band: 20% to 120% of the measured size, and the size is never above
                    // 25 mm.
                    SizeMillimetresMin = 0;
                    SizeMillimetresMax = 25;
                    break;

                case StylusMode.Eraser:
                default:
                    CalibrationName = LocalizationProviderHelper.GetText("CalibrateEraser");
                    SizeName = LocalizationProviderHelper.GetText("EraserSize");
                    SizeMultiplierMin = 0.8;
                    SizeMultiplierMax = 1.2;
                    SizeMillimetresMin = 0;
                    SizeMillimetresMax = 115;
                    break;
            }

            // Clears the previous measurement before the timer starts, so a restarted session
            // begins from zero touches.
            Processing = true;
            SizeMillimetres = 0;
            TouchCount = 0;
            touches.Clear();

            Running = true;
            CountDownTimerStart();

            // Opens a maximized, topmost, chromeless dialog with this view model as content, and
            // waits until it closes.
            var result = await hostWnd?.ShowDialogAsync(new HostWindowSettings
            {
                IgnoreTaskbarOnMaximize = true,
                ShowIconOnTitleBar = false,
                ShowTitleBar = false,
                ShowCloseButton = false,
                ShowMinButton = false,
                ShowMaxRestoreButton = false,
                Topmost = true,
                WindowState = WindowState.Maximized,
            }, this);

            // A null dialog result counts as false.
            return result.GetValueOrDefault();
        }

        /// <summary>
        /// Tracks a stroke in each frame. Only movement of one tracked touch id is measured, and
        /// each new Begin replaces the reference point.
        /// </summary>
        private async Task ProcessTouchFrame(SelbeVioTouchFrame touchFrame)
        {
            await Task.Run(() =>
            {
                if (Processing == false)
                {
                    return;
                }

                foreach (var touch in touchFrame)
                {
                    switch (touch.State)
                    {
                        case TouchState.Begin:
                            // Removes the id first so that a repeated Begin for the same id
                            // replaces the stored touch instead of making Add throw.
                            touches.Remove(touch.Id);
                            touches.Add(touch.Id, touch);
                            PreTouch = touch;
                            break;

                        case TouchState.Report:
                            // A Report whose id never began ends handling of the whole frame, so
                            // later touches in that frame are skipped.
                            if (touches.TryGetValue(touch.Id, out var actTouch))
                            {
                                var xx = PreTouch.X - touch.X;
                                var yy = PreTouch.Y - touch.Y;
                                // Euclidean distance from the previous report. Stationary reports
                                // (delta ≤ 0.001) neither count nor update the size.
                                var delta = Math.Sqrt((xx * xx) + (yy * yy));
                                if (delta > 0.001)
                                {
                                    ++TouchCount;

                                    // The first 10 moving reports are not sampled for width. From
                                    // the 11th on, the size keeps the largest width seen, capped
                                    // at the mode's maximum.
                                    if (TouchCount > 10)
                                    {
                                        double size = Math.Min(touch.Width, SizeMillimetresMax);
                                        SizeMillimetres = Math.Max(SizeMillimetres, size);
                                    }

                                    // The 201st moving report ends the session: input stops, the
                                    // timer is stopped and the close request is raised with true.
                                    if (TouchCount > 200)
                                    {
                                        Processing = false;
                                        Running = false;
                                        CountDownTimerStop();
                                        RaiseCloseRequest(true);
                                        return;
                                    }
                                }

                                PreTouch = touch;
                            }
                            else
                            {
                                return;
                            }
                            break;

                        case TouchState.End:
                            // Lifting the touch discards the stroke: counters and size go back to
                            // zero and measuring stays enabled for the next stroke. The countdown
                            // keeps running.
                            PreTouch = new SelbeVioTouch();
                            Processing = true;
                            SizeMillimetres = 0;
                            TouchCount = 0;
                            touches.Clear();
                            break;

                        default:
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Clears the measurement and restarts the countdown from 60 seconds without closing the
        /// dialog.
        /// </summary>
        private async Task<Unit> ProcessReset()
        {
            return await Task.Run(() =>
            {
                CountDownTimerStop();
                Processing = true;
                SizeMillimetres = 0;
                TouchCount = 0;
                touches.Clear();
                CountDownTimerStart();
                return Unit.Default;
            });
        }

        /// <summary>
        /// Stops the timer and input, then raises the close request with false.
        /// </summary>
        private async Task<Unit> ProcessAbort()
        {
            return await Task.Run(() =>
             {
                 CountDownTimerStop();
                 Processing = false;
                 Running = false;
                 RaiseCloseRequest(false);
                 return Unit.Default;
             });
        }

        /// <summary>
        /// Runs when the countdown completes at zero. Input is paused while the user is asked, and
        /// No is the default button.
        /// </summary>
        private async Task<Unit> ProcessTimeout()
        {
            CountDownTimerStop();
            Processing = false;

            var message = LocalizationProviderHelper.GetText("TimeExpired");
            message += Environment.NewLine;
            message += Environment.NewLine;
            message += LocalizationProviderHelper.GetText("TryAgain");

            var result = await commonDlg.ShowMessageBoxAsync(message,
                LocalizationProviderHelper.GetText("CalibrationFailed"),
                WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Warning,
                WpfMessageBoxResult.No);

            // Yes starts a fresh 60-second attempt with a cleared measurement. No ends the session
            // with a false close request.
            if (result == WpfMessageBoxResult.Yes)
            {
                Processing = true;
                SizeMillimetres = 0;
                TouchCount = 0;
                touches.Clear();
                CountDownTimerStart();
            }
            else
            {
                Running = false;
                RaiseCloseRequest(false);
            }

            return Unit.Default;
        }
        #endregion

        #region Count Down Timer
        private void CountDownTimerStart()
        {
            countDownTimerObs?.Dispose();
            countDownTimerObs = null;
            // The timer counts down from 60 in one-second steps. When a tick arrives with
            // RemainingTime already 0, TakeWhile completes the sequence and the completion handler
            // calls ProcessTimeout. Disposing the subscription first, as CountDownTimerStop does,
            // means no completion is delivered.
            RemainingTime = 60;
            countDownTimerObs = Observable.Interval(TimeSpan.FromSeconds(1))
                .TakeWhile((_) => RemainingTime > 0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    --RemainingTime;
                }, async () =>
                {
                    if (RemainingTime == 0)
                    {
                        await ProcessTimeout();
                    }
                });
        }

        private void CountDownTimerStop()
        {
            countDownTimerObs?.Dispose();
            countDownTimerObs = null;
        }

        private static double ConvertAreaToDiameter(double area)
        {
            // Inverse of ConvertDiameterToArea: d = 2 * sqrt(area / pi), rounded to one decimal.
            return Math.Round(Math.Sqrt(area / Math.PI) * 2, 1, MidpointRounding.AwayFromZero);
        }

        private static double ConvertDiameterToArea(double diameter)
        {
            return Math.Round((Math.PI * diameter * diameter) / 4, 0, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region IDisposable Support
        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls release resources only once. The base class
            // is still called every time.
            if (!disposed)
            {
                if (disposing)
                {
                    countDownTimerObs?.Dispose();
                    countDownTimerObs = null;
                    commonDlg = null;
                    touches?.Clear();
                    touches = null;
                    disposables.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
