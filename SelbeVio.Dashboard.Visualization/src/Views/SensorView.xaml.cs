/*
 * Code-behind for a sensor control. When ReactiveUI activates the view, it takes its
 * SensorViewModel from the DataContext, and it sends right-clicks to that model. The activation
 * block stores the DataContext in the ViewModel dependency property, and the right-click handler
 * then calls one of two toggles on it. The activation registration is kept in a
 * CompositeDisposable, which Dispose releases.
 */
using SelbeVio.Dashboard.Visualization.ViewModels;
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for SensorView.xaml
    /// </summary>
    public partial class SensorView : UserControl, IViewFor<SensorViewModel>, IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Holds the WhenActivated registration so that Dispose(true) can tear it down.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();


        public static readonly DependencyProperty ViewModelProperty = DependencyProperty
            .Register("ViewModel", typeof(SensorViewModel), typeof(SensorView), new PropertyMetadata(null));

        public SensorView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The as cast gives null when the DataContext is missing or is another type, and
                // ViewModel is then null.
                ViewModel = this.DataContext as SensorViewModel;
            }).DisposeWith(disposables);

        }

        private void Sensor_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // If Control is held while right-clicking the sensor, toggle the BELDAZA blobs;
            // otherwise toggle the debug LEDs.

            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                ViewModel.ToggleBeldazaBlobs();
            }

            else
            {
                ViewModel.ToggleDebugLed();
            }

        }

        public SensorViewModel ViewModel
        {
            get => (SensorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Untyped access for ReactiveUI. The setter casts, so assigning a non-null object of
        /// another type throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SensorViewModel)value;
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. The CompositeDisposable is released
        /// only on the Dispose() path, not from the finalizer.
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

        ~SensorView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped because cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
