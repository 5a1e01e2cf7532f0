/*
 * Hosts the visualizer surface for a VisualizerViewModel and keeps the view model's DataContext,
 * eraser colour and region rectangles in step with the view. Each activation resets the pointer
 * count and subscribes to theme, device and region-mask changes. It also adds a fresh
 * VisualizerCanvas to LayoutRoot. All of these are undone on deactivation through the activation
 * disposable. The DataContext binding and the activation registration live in a view-wide
 * CompositeDisposable that only Dispose releases.
 */
using System;
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    /// <summary>
    /// Interaction logic for VisualizerView.xaml
    /// </summary>
    public partial class VisualizerView: IViewFor<VisualizerViewModel>, IDisposable
    {
        #region Reactive Properties
        /// <summary>
        /// Backed by ViewModelProperty so it can be set through WPF binding. The IViewFor.ViewModel
        /// setter casts, so assigning an object of another type throws InvalidCastException, while
        /// null passes through.
        /// </summary>
        public VisualizerViewModel
                ViewModel
        {
            get => (VisualizerViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (VisualizerViewModel) value; }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(VisualizerViewModel),
            typeof(VisualizerView),
            new PropertyMetadata(null)

        );
        #endregion
        /// <summary>
        /// Releases the DataContext binding and the WhenActivated registration only on an explicit
        /// Dispose. The finalizer path only marks the view disposed, and later calls do nothing.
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

        ~VisualizerView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;
        CompositeDisposable disposables = new CompositeDisposable();

        public VisualizerView()
        {
            InitializeComponent();

            // Copies every ViewModel change, null included, into DataContext so XAML bindings
            // follow it for the view's whole life, not just while it is active.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

            this.WhenActivated(d => {

                // If no view model is set at activation, no subscriptions or canvas are created
                // for that activation, and only keyboard focus is taken.
                if (ViewModel != null)
                {
                    ViewModel.PointerCount = 0;

                    // WhenAnyValue emits the current theme at once and again on each change. The
                    // colour channels are then read back from LayoutRoot's background brush, so
                    // EraserColor always matches the background shown after the theme is applied.
                    ViewModel.WhenAnyValue(x => x.settings.AppTheme)
                    .Subscribe(x =>
                    {
                        var r = ((System.Windows.Media.Color)this.LayoutRoot.Background.GetValue(System.Windows.Media.SolidColorBrush.ColorProperty)).R;
                        var g = ((System.Windows.Media.Color)this.LayoutRoot.Background.GetValue(System.Windows.Media.SolidColorBrush.ColorProperty)).G;
                        var b = ((System.Windows.Media.Color)this.LayoutRoot.Background.GetValue(System.Windows.Media.SolidColorBrush.ColorProperty)).B;
                        var a = ((System.Windows.Media.Color)this.LayoutRoot.Background.GetValue(System.Windows.Media.SolidColorBrush.ColorProperty)).A;
                        ViewModel.EraserColor = System.Windows.Media.Color.FromArgb(a, r, g, b);
                    }).DisposeWith(d);

                    ViewModel.Monitor.WhenAnyValue( m => m.Device )
                    .Subscribe( m =>
                    {
                        // The region layer is collapsed by default and shown only while a device
                        // is present and region visualization is enabled in the settings. Removing
                        // the device hides it again.
                        RegionRoot.Visibility = Visibility.Collapsed;
                        if (m != null)
                            RegionRoot.Visibility = ViewModel.settings.Diagnostics.RegionVisualizationEnabled ? Visibility.Visible : Visibility.Collapsed;
                    }).DisposeWith(d);

                    // Recomputes region 1 whenever the mask or the view size changes. Mask edges
                    // are percentage insets from each side, and an inset of 200 is treated as 0.
                    // Example: width 800, Left 10, Right 20 gives X 80 and width 800 × 70 / 100 =
                    // 560.
                    this.WhenAnyValue(r => r.ViewModel.SelbeVio.Region1Mask, h => h.ActualHeight, w => w.ActualWidth)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(observer =>
                    {
                        var mask = observer.Item1;

                        if (mask.Right == 200)
                            mask.Right = 0;
                        if (mask.Bottom == 200)
                            mask.Bottom = 0;

                        var height = observer.Item2;
                        var width = observer.Item3;

                        ViewModel.Region1RectX = width * mask.Left / 100;
                        ViewModel.Region1RectY = height * mask.Top / 100;
                        ViewModel.Region1RectWidth = width * (100 - mask.Right - mask.Left) / 100;
                        ViewModel.Region1RectHeight = height * (100 - mask.Bottom - mask.Top) / 100;

                    }).DisposeWith(d);

                    // Same percentage-to-pixel conversion as region 1, applied to Region2Mask and
                    // the Region2Rect values.
                    this.WhenAnyValue(r => r.ViewModel.SelbeVio.Region2Mask, h => h.ActualHeight, w => w.ActualWidth)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(observer =>
                    {
                        var mask = observer.Item1;

                        if (mask.Right == 200)
                            mask.Right = 0;
                        if (mask.Bottom == 200)
                            mask.Bottom = 0;

                        var height = observer.Item2;
                        var width = observer.Item3;

                        ViewModel.Region2RectX = width * mask.Left / 100;
                        ViewModel.Region2RectY = height * mask.Top / 100;
                        ViewModel.Region2RectWidth = width * (100 - mask.Right - mask.Left) / 100;
                        ViewModel.Region2RectHeight = height * (100 - mask.Bottom - mask.Top) / 100;

                    }).DisposeWith(d);

                    // Same conversion for Region3Mask into the Region3Rect values.
                    this.WhenAnyValue(r => r.ViewModel.SelbeVio.Region3Mask, h => h.ActualHeight, w => w.ActualWidth)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(observer =>
                    {
                        var mask = observer.Item1;

                        if (mask.Right == 200)
                            mask.Right = 0;
                        if (mask.Bottom == 200)
                            mask.Bottom = 0;

                        var height = observer.Item2;
                        var width = observer.Item3;

                        ViewModel.Region3RectX = width * mask.Left / 100;
                        ViewModel.Region3RectY = height * mask.Top / 100;
                        ViewModel.Region3RectWidth = width * (100 - mask.Right - mask.Left) / 100;
                        ViewModel.Region3RectHeight = height * (100 - mask.Bottom - mask.Top) / 100;

                    }).DisposeWith(d);

                    // Same conversion for Region4Mask into the Region4Rect values.
                    this.WhenAnyValue(r => r.ViewModel.SelbeVio.Region4Mask, h => h.ActualHeight, w => w.ActualWidth)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(observer =>
                    {
                        var mask = observer.Item1;

                        if (mask.Right == 200)
                            mask.Right = 0;
                        if (mask.Bottom == 200)
                            mask.Bottom = 0;

                        var height = observer.Item2;
                        var width = observer.Item3;

                        ViewModel.Region4RectX = width * mask.Left / 100;
                        ViewModel.Region4RectY = height * mask.Top / 100;
                        ViewModel.Region4RectWidth = width * (100 - mask.Right - mask.Left) / 100;
                        ViewModel.Region4RectHeight = height * (100 - mask.Bottom - mask.Top) / 100;

                    }).DisposeWith(d);


                    // A new canvas is built for each activation and added on top of the existing
                    // LayoutRoot children.
                    VisualizerCanvas canvas = new VisualizerCanvas(ViewModel, false);
                    LayoutRoot.Children.Add( canvas );

                    // On deactivation the pointer count is reset and the canvas is removed and
                    // disposed, so repeated activations never stack canvases.
                    Disposable.Create(() => {

                        ViewModel.PointerCount = 0;
                        LayoutRoot.Children.Remove( canvas );
                        canvas.Dispose();

                    }).DisposeWith( d );
                }
            // Runs on every activation, even without a view model, so keyboard input goes to this
            // view.
            Keyboard.Focus(this);

            }).DisposeWith(disposables);
        }
    }
}
