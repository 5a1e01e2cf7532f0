/*
 * View models for the mouse, touch-delay and palm-rejection settings entries and for the markers
 * on a calibration screen. Each settings model reads support flags from DeviceSupports through
 * WhenAnyValue and turns them into read-only visibility properties. These flow through ObserveOn
 * onto the main-thread scheduler and then into ObservableAsPropertyHelper fields. Each calibration
 * target and result takes its position, size and state from a shared CalibrateViewModel, so they
 * update together as its CurrentId, Processing, screen size or target geometry change. Every class
 * keeps its subscriptions in a CompositeDisposable, which is released only by Dispose(true).
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    /// <summary>
    /// Settings entry in the mouse group whose four sub-flags copy the matching DeviceSupports
    /// flags, and whose ShowItem is true when at least one of them is true.
    /// </summary>
    public class MouseOptionsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Until the first value reaches the main-thread scheduler, each helper's Value is the
        /// default false, so everything starts hidden.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showMouseRightClickEnable;
        private readonly ObservableAsPropertyHelper<bool> showMouseRightClickSensitivity;
        private readonly ObservableAsPropertyHelper<bool> showMouseMode;
        private readonly ObservableAsPropertyHelper<bool> showMouseMoveTrackModeEnable;
        private readonly ObservableAsPropertyHelper<bool> showItem;

        /// <summary>
        /// Design-time data: a DeviceSupports built with true, Core view mode, and settings with
        /// MouseRightClickEnable set.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public MouseOptionsViewModel() : this(
            new DeviceSupports(true),
            Observable.Return(ConfigurationViewMode.Core),
            new SelbeVioSettings() { MouseRightClickEnable = true })
        { }

        /// <summary>
        /// A field initializer runs before any constructor body, so this collection already exists
        /// when the constructor calls DisposeWith.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public MouseOptionsViewModel(
            DeviceSupports ds,
            IObservable<ConfigurationViewMode> cm,
            SelbeVioSettings settings
            ) : base(settings)
        {
            Group = SettingsGroup.MouseSettingsGroup;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("MouseOptions");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.MouseVariant;

            // Each of these streams has two subscribers: one for its own flag below and one in the
            // CombineLatest for ShowItem.
            var rightClickEnable = ds.WhenAnyValue(x => x.MouseRightClickEnable);
            var rightClickSensitivity = ds.WhenAnyValue(x => x.MouseRightClickSensitivity);
            var mouseMode = ds.WhenAnyValue(x => x.MouseMode);
            var moveTrackModeEnable = ds.WhenAnyValue(x => x.MouseMoveTrackModeEnable);

            // The property-changed notification from ToProperty is raised after ObserveOn, so the
            // UI thread receives it.
            showMouseRightClickEnable = rightClickEnable.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMouseRightClickEnable)
                .DisposeWith(disposables);
            showMouseRightClickSensitivity = rightClickSensitivity.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMouseRightClickSensitivity)
                .DisposeWith(disposables);
            showMouseMode = mouseMode.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMouseMode)
                .DisposeWith(disposables);
            showMouseMoveTrackModeEnable = moveTrackModeEnable.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMouseMoveTrackModeEnable)
                .DisposeWith(disposables);
            // CombineLatest emits only after all four sources have produced a value. For example,
            // false, false, true, false gives true, so the entry shows if any single mouse option
            // is supported. The OR runs on the source thread, and only its result is moved to the
            // main thread.
            showItem = Observable.CombineLatest(
                rightClickEnable, rightClickSensitivity, mouseMode, moveTrackModeEnable,
                (s1, s2, s3, s4) => s1 || s2 || s3 || s4)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem)
                .DisposeWith(disposables);
        }

        public bool ShowMouseRightClickEnable => showMouseRightClickEnable.Value;
        public bool ShowMouseRightClickSensitivity => showMouseRightClickSensitivity.Value;
        public bool ShowMouseMode => showMouseMode.Value;
        public bool ShowMouseMoveTrackModeEnable => showMouseMoveTrackModeEnable.Value;
        public override bool ShowItem => showItem.Value;

        private bool disposed;

        /// <summary>
        /// The disposed flag makes a second call do nothing. Subscriptions are torn down only when
        /// disposing is true, not on a finalizer-style call.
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
        }
    }


    /// <summary>
    /// Touch-group entry whose ShowItem directly follows DeviceSupports.NewTouchDelay.
    /// </summary>
    public class NewTouchDelayViewModel : SettingsViewModelBase
    {
        private readonly ObservableAsPropertyHelper<bool> showItem;

        [Obsolete("Only use for design mode support")]
        public NewTouchDelayViewModel() : this(
            new DeviceSupports(true),
            Observable.Return(ConfigurationViewMode.Core),
            new SelbeVioSettings())
        { }

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public NewTouchDelayViewModel(
            DeviceSupports ds,
            IObservable<ConfigurationViewMode> cm,
            SelbeVioSettings settings
            ) : base(settings)
        {
            Group = SettingsGroup.TouchSettingsGroup;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("NewTouchDelay");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.MotionTouch;

            // There is only one source, so no combination is needed. The flag is just moved to the
            // main thread and exposed.
            showItem = ds.WhenAnyValue(x => x.NewTouchDelay)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem)
                .DisposeWith(disposables);
        }

        public override bool ShowItem => showItem.Value;

        private bool disposed;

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
        }
    }

    /// <summary>
    /// Advanced-touch entry, visible only when the view mode allows it and the device reports
    /// palm-rejection radius support.
    /// </summary>
    public class PalmRejectionViewModel : SettingsViewModelBase
    {
        private readonly ObservableAsPropertyHelper<bool> showItem;

        [Obsolete("Only use for design mode support")]
        public PalmRejectionViewModel() : this(
            new DeviceSupports(true),
            Observable.Return(ConfigurationViewMode.Core),
            new SelbeVioSettings())
        { }

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public PalmRejectionViewModel(
            DeviceSupports ds,
            IObservable<ConfigurationViewMode> cm,
            SelbeVioSettings settings
            ) : base(settings)
        {
            Group = SettingsGroup.AdvancedTouchSettingsGroup;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("PalmRejection");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.HandBack;

            // The entry stays hidden until cm emits at least once. With Advanced or Core mode and
            // a true radius flag, the result is true. Any other mode, or a false flag, gives
            // false.
            showItem = cm.CombineLatest(
                ds.WhenAnyValue(x => x.StylusPalmRejectionRadius),
                (m, s) => (m == ConfigurationViewMode.Advanced || m == ConfigurationViewMode.Core) && s
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem)
                .DisposeWith(disposables);
        }

        public override bool ShowItem => showItem.Value;

        private bool disposed;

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
        }
    }

    /// <summary>
    /// One calibration result marker, shown once its point has been passed or while its point is
    /// being processed.
    /// </summary>
    public class CalibrateResultViewModel : ReactiveObject
    {
        private double left;
        private double top;
        private string visualState = string.Empty;

        private readonly ObservableAsPropertyHelper<bool> showResult;

        [Obsolete("Only use for design mode support")]
        public CalibrateResultViewModel()
        {
            // The design-time instance always shows its result, because the stream is a constant
            // true.
            Id = default;

            showResult = Observable
                .Return(true)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowResult)
                .DisposeWith(disposables);
        }

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        public CalibrateResultViewModel(
            CalibrateViewModel vm,
            int id)
        {
            // Id has a private setter with no change notification. Only the constructor assigns
            // it, so the stream below carries this value.
            Id = id;

            IObservable<int> i = this.WhenAnyValue(x => x.Id);
            IObservable<int> currentId = vm.WhenAnyValue(x => x.CurrentId);
            IObservable<bool> processing = vm.WhenAnyValue(x => x.Processing);

            // Take Id 2 with CurrentId 3: the point is done, so the marker is shown. With Id 3 and
            // CurrentId 3, it is shown only while Processing is true. With Id 4 and CurrentId 3,
            // it is hidden.
            showResult = i.CombineLatest(currentId, processing, (t, c, p) => (t < c) || (t == c && p))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowResult)
                .DisposeWith(disposables);
        }

        public int Id { get; private set; }
        /// <summary>
        /// Left, Top and VisualState come from nothing inside this class. Callers set them, and
        /// each change raises a notification only when the value differs.
        /// </summary>
        public double Left { get => left; set => this.RaiseAndSetIfChanged(ref left, value); }
        public double Top { get => top; set => this.RaiseAndSetIfChanged(ref top, value); }

        public bool ShowResult => showResult.Value;

        public string VisualState { get => visualState; set => this.RaiseAndSetIfChanged(ref visualState, value); }

        private bool disposed;

        /// <summary>
        /// Same guard as the settings models: runs once, and frees subscriptions only when
        /// disposing.
        /// </summary>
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

        /// <summary>
        /// Public entry point that frees this marker's subscriptions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// One calibration target whose placement and size follow the shared calibration view model,
    /// and whose Current flag marks the active target.
    /// </summary>
    public class CalibrateTargetViewModel : ReactiveObject
    {
        private int id;
        private readonly ObservableAsPropertyHelper<double> left;
        private readonly ObservableAsPropertyHelper<double> top;
        private readonly ObservableAsPropertyHelper<double> width;
        private readonly ObservableAsPropertyHelper<double> height;
        private readonly ObservableAsPropertyHelper<bool> current;

        [Obsolete("Only use for design mode support")]
        public CalibrateTargetViewModel()
        {
            // Design-time placeholders: position and size fixed at 0.0 and Current fixed at false.
            Id = default;

            left = Observable
                .Return(0.0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Left, initialValue: default)
                .DisposeWith(disposables);
            top = Observable
                .Return(0.0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Top, initialValue: default)
                .DisposeWith(disposables);
            width = Observable
                .Return(0.0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Width, initialValue: default)
                .DisposeWith(disposables);
            height = Observable
                .Return(0.0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Height, initialValue: default)
                .DisposeWith(disposables);
            current = Observable
                .Return(default(bool))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Current)
                .DisposeWith(disposables);
        }

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        public CalibrateTargetViewModel(
            CalibrateViewModel vm,
            int id,
            Func<double, double, double, double> leftFcn,
            Func<double, double, double, double> topFcn
            )
        {
            Id = id;

            // leftFcn gets ScreenWidth, TargetSize and TargetOffset in that order, and its return
            // value becomes Left. WhenAnyValue calls it again whenever any of the three changes.
            left = vm
                .WhenAnyValue(x => x.ScreenWidth, x => x.TargetSize, x => x.TargetOffset, leftFcn)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Left, initialValue: default)
                .DisposeWith(disposables);
            // topFcn works the same way, with ScreenHeight as its first argument instead of
            // ScreenWidth, so each target can sit at its own corner or edge.
            top = vm
                .WhenAnyValue(x => x.ScreenHeight, x => x.TargetSize, x => x.TargetOffset, topFcn)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Top, initialValue: default)
                .DisposeWith(disposables);
            // Width and Height both come from TargetSize, so every target is drawn square at the
            // same size.
            width = vm
                .WhenAnyValue(x => x.TargetSize)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Width, initialValue: default)
                .DisposeWith(disposables);
            height = vm
                .WhenAnyValue(x => x.TargetSize)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Height, initialValue: default)
                .DisposeWith(disposables);
            IObservable<int> i = this.WhenAnyValue(x => x.Id);
            IObservable<int> currentId = vm.WhenAnyValue(x => x.CurrentId);
            // Current is true for every target whose Id equals CurrentId. As CurrentId moves
            // forward, the flag passes from one target to the next.
            current = i.CombineLatest(currentId, (t, c) => (t == c))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.Current)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Unlike the result marker, Id raises change notifications here, but the private setter
        /// means only this class can change it.
        /// </summary>
        public int Id { get => id; private set => this.RaiseAndSetIfChanged(ref id, value); }
        public double Left => left.Value;
        public double Top => top.Value;
        public double Width => width.Value;
        public double Height => height.Value;

        public bool Current => current.Value;

        private bool disposed;

        /// <summary>
        /// Runs once. Subscriptions are released only when disposing is true.
        /// </summary>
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

        /// <summary>
        /// Public entry point that frees this target's subscriptions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
