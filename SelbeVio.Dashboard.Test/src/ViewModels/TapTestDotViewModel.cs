using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.AttachedProperties;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// Dot in the tap test. X and Y are the fractions XFactor and YFactor scaled by the screen
    /// size. Blinking and Complete come from comparing Id with the parent's CurrentId.
    /// </summary>
    public class TapTestDotViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Optional to use for testing
        /// </summary>
        int id;

        /// <summary>
        /// Percentage of screen width to display
        /// </summary>
        double xFactor;

        /// <summary>
        /// Percentage of screen height to display
        /// </summary>
        double yFactor;

        readonly ObservableAsPropertyHelper<double> x;

        /// <summary>
        /// Pixel X position to display square
        /// </summary>
        public double X => x.Value;

        readonly ObservableAsPropertyHelper<double> y;

        /// <summary>
        /// Pixel Y position to display square
        /// </summary>
        public double Y => y.Value;

        /// <summary>
        /// Width of Square
        /// </summary>
        double width;

        /// <summary>
        /// Height of square
        /// </summary>
        double height;

        /// <summary>
        /// Whether to display round or square
        /// </summary>
        bool useRadius;

        readonly ObservableAsPropertyHelper<double> cornerRadius;

        /// <summary>
        /// Rounding value for square
        /// </summary>
        public double CornerRadius => cornerRadius.Value;

        readonly ObservableAsPropertyHelper<bool> blinking;

        /// <summary>
        /// Test Dot is active
        /// </summary>
        public bool Blinking => blinking.Value;

        readonly ObservableAsPropertyHelper<bool> complete;

        /// <summary>
        /// Test Dot has been completed
        /// </summary>
        public bool Complete => complete.Value;

        /// <summary>
        /// IDisposable tracker
        /// </summary>
        bool disposed;

        /// <summary>
        /// Composite disposables
        /// </summary>
        CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Only call if you are trying to use the control in design mode mode.
        /// Otherwise pass TapTestViewModel
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public TapTestDotViewModel()
        {
            var xObs = this.WhenAnyValue(x => x.XFactor);
            // Design mode has no monitor, so it uses a fixed 800 by 600 size. For example, an
            // XFactor of 0.25 gives X = 200.
            var w = Observable.Return(800d);

            Observable.CombineLatest(
                xObs,
                w,
                (xfactor, width) => xfactor * width)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.X, out x)
                .DisposeWith(disposables);

            var yObs = this.WhenAnyValue(x => x.YFactor);
            var h = Observable.Return(600d);

            Observable.CombineLatest(
                yObs,
                h,
                (yfactor, height) => yfactor * height)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.Y, out y)
                .DisposeWith(disposables);

            // In design mode the dot never blinks or completes, because these sources emit false
            // once and stop.
            var wObs = Observable.Return(false);

            wObs
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.Blinking, out blinking)
                .DisposeWith(disposables);

            var cObs = Observable.Return(false);

            cObs
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.Complete, out complete)
                .DisposeWith(disposables);

            var rObs = this.WhenAnyValue(x => x.Width, x => x.UseRadius, (w, u) => u ? w / 2 : 0d);

            rObs
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.CornerRadius, out cornerRadius)
                .DisposeWith(disposables);

            // In design mode the command does nothing and has no CanExecute gate, so it can always
            // run.
            MouseLeftButtonUpCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args =>
            {
                return await Task.Run(() =>
                {
                    return Unit.Default;
                });
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TapTestDotViewModel" /> class.
        /// </summary>
        /// <param name="vm"></param>
        public TapTestDotViewModel(TapTestViewModel vm)
        {
            var idObs = this.WhenAnyValue(x => x.Id);
            var currentIdObs = vm.WhenAnyValue(x => x.CurrentId);

            var xObs = this.WhenAnyValue(x => x.XFactor);
            var wObsS = vm
                .Monitor
                .WhenAnyValue(x => x.ScreenWidthPX);

            // X is recomputed whenever XFactor or the monitor width changes. For example, 0.5 *
            // 1920 = 960. A factor outside 0..1 places the dot off screen.
            Observable.CombineLatest(
                xObs,
                wObsS,
                (xfactor, width) => xfactor * width)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.X, out x)
                .DisposeWith(disposables);

            var yObs = this.WhenAnyValue(x => x.YFactor);
            var hObsS = vm
                .Monitor
                .WhenAnyValue(x => x.ScreenHeightPX);

            Observable.CombineLatest(
                yObs,
                hObsS,
                (yfactor, height) => yfactor * height)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.Y, out y)
                .DisposeWith(disposables);

            // The radius uses only Width, at half of it when UseRadius is set. For example, a
            // Width of 40 gives 20. With UseRadius off it is 0.
            var rObs = this.WhenAnyValue(x => x.Width, x => x.UseRadius, (w, u) => u ? w / 2 : 0d);

            rObs
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.CornerRadius, out cornerRadius)
                .DisposeWith(disposables);

            // Only the dot whose Id equals CurrentId blinks. For example, with CurrentId 3, dot 3
            // blinks.
            Observable.CombineLatest(
                idObs,
                currentIdObs,
                (t, c) => t == c)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.Blinking, out blinking)
                .DisposeWith(disposables);

            // Dots with an Id below CurrentId are done. With CurrentId 3, dots 0 to 2 are
            // complete, and dots above 3 are neither blinking nor complete.
            Observable.CombineLatest(
                idObs,
                currentIdObs,
                (t, c) => t < c)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.Complete, out complete)
                .DisposeWith(disposables);

            rObs
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, v => v.CornerRadius, out cornerRadius)
                .DisposeWith(disposables);

            // Taps reach the parent only while the test is Running. CanExecute is observed on the
            // UI thread because bound controls read it.
            var statusRunning = vm.WhenAnyValue(d => d.Status, (s) => s == TestStatus.Running)
                .ObserveOn(RxApp.MainThreadScheduler);

            MouseLeftButtonUpCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args =>
            {
                // Passes the tap point and this dot's Id, so the parent knows which dot was
                // tapped.
                return await vm.ProcessMouseLeftButtonUp(args.Point, Id);

            }, statusRunning).DisposeWith(disposables);
        }

        /// <summary>
        /// Exposed for knowing what test dot we are on
        /// </summary>
        public int Id
        {
            get => id;
            set => this.RaiseAndSetIfChanged(ref id, value);
        }

        /// <summary>
        /// Percentage of screen width to display
        /// </summary>
        public double XFactor
        {
            get => xFactor;
            set => this.RaiseAndSetIfChanged(ref xFactor, value);
        }

        /// <summary>
        /// Percentage of screen height to display
        /// </summary>
        public double YFactor
        {
            get => yFactor;
            set => this.RaiseAndSetIfChanged(ref yFactor, value);
        }

        /// <summary>
        /// Width of Square
        /// </summary>
        public double Width
        {
            get => width;
            set => this.RaiseAndSetIfChanged(ref width, value);
        }

        /// <summary>
        /// Height of square
        /// </summary>
        public double Height
        {
            get => height;
            set => this.RaiseAndSetIfChanged(ref height, value);
        }

        /// <summary>
        /// Whether to display round or square
        /// </summary>
        public bool UseRadius
        {
            get => useRadius;
            set => this.RaiseAndSetIfChanged(ref useRadius, value);
        }

        /// <summary>
        /// Mouse button up touch command
        /// </summary>
        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseLeftButtonUpCommand { get; private set; }

        #region Idfispoable

        /// <summary>
        /// Clean up 
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (!disposed)
            {
                // Subscriptions and commands are released only on an explicit Dispose.
                if (disposing)
                {
                    // Cleanup
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
