/*
 * Runs an edge calibration of the device inside a borderless, topmost dialog window. StartCommand
 * clears the four edge offsets and the results, reads the frame size from the device monitor and
 * awaits the dialog. The user then aborts or calculates, and both paths clear Running and close
 * the window. CalculateTransformCommand discards out-of-range offsets and stores the four inner
 * corners as fractions of the frame size. Running gates the commands, so only Start is enabled
 * while idle and only Abort and Calculate while a run is active; a change of the monitored device
 * also requests an abort.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using Splat;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class GeometryViewModel : HostWindowViewModel
    {
        private readonly IReactiveDeviceMonitor monitor;

        private bool running;
        private bool successful;
        private bool processing;

        /// <summary>
        /// Four corner points in the order top-left, top-right, bottom-right, bottom-left, each as
        /// x and y fractions of the frame; it is empty until a calculation has run.
        /// </summary>
        private ReactiveList<Point> normalizedResults = new ReactiveList<Point>();

        /// <summary>
        /// Distance of each edge from the matching frame side, in the same unit as the frame size:
        /// top and bottom are checked against the height, left and right against the width.
        /// </summary>
        private double topCalibration;
        private double bottomCalibration;
        private double leftCalibration;
        private double rightCalibration;

        private double frameWidthMM;
        private double frameHeightMM;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public GeometryViewModel() : this(null) { }

        public GeometryViewModel(IHostWindowService hostWnd)
        {
            // An explicitly passed host window service is used first; otherwise the one registered
            // in the Splat locator is taken.
            hostWnd = hostWnd ?? Locator.Current.GetService<IHostWindowService>();
            monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();

            // Start is enabled only while no run is active, and Abort and Calculate only while one
            // is, so a second Start cannot overlap a dialog already shown.
            IObservable<bool> canStartProcess = this.WhenAnyValue(vm => vm.Running)
                .Select(running => !running)
                .ObserveOn(RxApp.MainThreadScheduler);

            IObservable<bool> canProcess = this.WhenAnyValue(vm => vm.Running)
                .ObserveOn(RxApp.MainThreadScheduler);

            StartCommand = ReactiveCommand
                .CreateFromTask<Unit, Unit>(async args =>
                {
                    // Running is set first so that Start is disabled and Abort and Calculate are
                    // enabled once the main scheduler delivers the change.
                    Running = true;
                    Successful = false;

                    //reset and clear data
                    TopCalibration = 0.0;
                    BottomCalibration = 0.0;
                    LeftCalibration = 0.0;
                    RightCalibration = 0.0;

                    NormalizedResults.Clear();

                    // The frame size is captured once per run, so the later calculation divides by
                    // the size read at start.
                    FrameWidthMM = monitor.DeviceWidthMM;
                    FrameHeightMM = monitor.DeviceHeightMM;

                    // The dialog has no title bar, no window buttons and no dragging, and it stays
                    // on top, so it is left through AbortCommand or CalculateTransformCommand,
                    // which both request the close.
                    var hostWindowSettings = new HostWindowSettings { IgnoreTaskbarOnMaximize = true, ShowIconOnTitleBar = false, ShowTitleBar = false, ShowCloseButton = false, ShowMinButton = false, ShowMaxRestoreButton = false, Topmost = true, WindowState = WindowState.Normal, IsWindowDraggable = false, TitlebarHeight = 0 };
                    await hostWnd.ShowDialogAsync(hostWindowSettings, this);

                    return Unit.Default;
                }, canStartProcess).DisposeWith(disposables);

            AbortCommand = ReactiveCommand
                .Create<Unit, Unit>(_ =>
                {
                    Processing = false;
                    Running = false;
                    Successful = false;

                    ClosePopupWindow();

                    return Unit.Default;
                }, canProcess).DisposeWith(disposables);

            CalculateTransformCommand = ReactiveCommand
                .Create<Unit, Unit>(_ =>
                {
                    // State is cleared before validation so the commands return to their idle
                    // state whatever the offsets are; Successful becomes true only after the
                    // corners are added.
                    Processing = false;
                    Running = false;
                    Successful = false;

                    // validate data
                    if (TopCalibration < 0.0 || TopCalibration > FrameHeightMM) TopCalibration = 0.0;
                    if (BottomCalibration < 0.0 || BottomCalibration > FrameHeightMM) BottomCalibration = 0.0;
                    if (LeftCalibration < 0.0 || LeftCalibration > FrameWidthMM) LeftCalibration = 0.0;
                    if (RightCalibration < 0.0 || RightCalibration > FrameWidthMM) RightCalibration = 0.0;

                    ClosePopupWindow();
                    //convert to normalized transform
                    NormalizedResults.Add(new Point(LeftCalibration / FrameWidthMM, TopCalibration / FrameHeightMM));
                    NormalizedResults.Add(new Point((FrameWidthMM - RightCalibration) / FrameWidthMM, TopCalibration / FrameHeightMM));
                    NormalizedResults.Add(new Point((FrameWidthMM - RightCalibration) / FrameWidthMM, (FrameHeightMM - BottomCalibration) / FrameHeightMM));
                    NormalizedResults.Add(new Point(LeftCalibration / FrameWidthMM, (FrameHeightMM - BottomCalibration) / FrameHeightMM));

                    Successful = true;
                    return Unit.Default;
                }, canProcess).DisposeWith(disposables);

            // Abort is requested for the device value emitted on subscription and again on every
            // later change of Device.
            monitor.WhenAnyValue(x => x.Device)
                .Subscribe(async device =>
                {
                    await AbortCommand.Execute();
                }).DisposeWith(disposables);
        }

        public bool Running { get => running; private set => this.RaiseAndSetIfChanged(ref running, value); }
        public bool Successful { get => successful; private set => this.RaiseAndSetIfChanged(ref successful, value); }
        public bool Processing { get => processing; private set => this.RaiseAndSetIfChanged(ref processing, value); }

        public ReactiveList<Point> NormalizedResults { get => normalizedResults; private set => this.RaiseAndSetIfChanged(ref normalizedResults, value); }
        
        public double TopCalibration { get => topCalibration; set => this.RaiseAndSetIfChanged(ref topCalibration, value); }
        public double BottomCalibration { get => bottomCalibration; set => this.RaiseAndSetIfChanged(ref bottomCalibration, value); }
        public double LeftCalibration { get => leftCalibration; set => this.RaiseAndSetIfChanged(ref leftCalibration, value); }
        public double RightCalibration { get => rightCalibration; set => this.RaiseAndSetIfChanged(ref rightCalibration, value); }
        public double FrameWidthMM { get => frameWidthMM; set => this.RaiseAndSetIfChanged(ref frameWidthMM, value); }
        public double FrameHeightMM { get => frameHeightMM; set => this.RaiseAndSetIfChanged(ref frameHeightMM, value); }

        public ReactiveCommand<Unit, Unit> StartCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> AbortCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CalculateTransformCommand { get; private set; }

        /// <summary>
        /// Abort and Calculate both close the dialog through this single helper.
        /// </summary>
        private void ClosePopupWindow()
        {
            RaiseCloseRequest();
        }

        #region IDisposeable Support

        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Releases the commands and the device subscription only once, then forwards every call to
        /// the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
