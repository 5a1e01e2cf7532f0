using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using SelbeVio.Dashboard.Configuration.ViewModels;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// The full-screen touch calibration screen. It reports its size to the view model, which
    /// places the four targets from it, and hands every press, move and release on the screen to
    /// the view model as a point in screen units. Touches reach it as promoted mouse events; the
    /// Back and Abort buttons sit above the touch area, so pressing them is not taken as a point.
    /// </summary>
    public partial class CalibrateView : UserControl, IViewFor<CalibrateViewModel>, IDisposable
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(CalibrateViewModel), typeof(CalibrateView), new PropertyMetadata(null));

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        public CalibrateView()
        {
            InitializeComponent();

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

            // A view model set after the first layout still gets the current size.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    x.ScreenWidth = LayoutRoot.ActualWidth;
                    x.ScreenHeight = LayoutRoot.ActualHeight;
                })
                .DisposeWith(disposables);

            LayoutRoot.SizeChanged += OnLayoutRootSizeChanged;
            TouchArea.PreviewMouseDown += OnPreviewMouseDown;
            TouchArea.PreviewMouseMove += OnPreviewMouseMove;
            TouchArea.PreviewMouseUp += OnPreviewMouseUp;
        }

        public CalibrateViewModel ViewModel
        {
            get => (CalibrateViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (CalibrateViewModel)value; }

        private void OnLayoutRootSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ScreenWidth = e.NewSize.Width;
                ViewModel.ScreenHeight = e.NewSize.Height;
            }
        }

        private async void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.ProcessDown(e.GetPosition(TouchArea));
            }
        }

        private async void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel != null && e.LeftButton == MouseButtonState.Pressed)
            {
                await ViewModel.ProcessMove(e.GetPosition(TouchArea));
            }
        }

        private async void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.ProcessUp(e.GetPosition(TouchArea));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    LayoutRoot.SizeChanged -= OnLayoutRootSizeChanged;
                    TouchArea.PreviewMouseDown -= OnPreviewMouseDown;
                    TouchArea.PreviewMouseMove -= OnPreviewMouseMove;
                    TouchArea.PreviewMouseUp -= OnPreviewMouseUp;
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
