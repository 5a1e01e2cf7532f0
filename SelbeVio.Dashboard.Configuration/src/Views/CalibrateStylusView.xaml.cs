/*
 * Shows the stylus measurement for a CalibrateStylusViewModel and wires no input handlers of its
 * own. A view model set on ViewModel, directly or through IViewFor, is pushed into DataContext by
 * a subscription so the XAML bindings read it; Dispose ends that subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using SelbeVio.Dashboard.Configuration.ViewModels;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// The full-screen stylus and eraser size measurement. The touches come to the view model
    /// from the device monitor, so the view only shows the measurement.
    /// </summary>
    public partial class CalibrateStylusView : UserControl, IViewFor<CalibrateStylusViewModel>, IDisposable
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(CalibrateStylusViewModel), typeof(CalibrateStylusView), new PropertyMetadata(null));

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        public CalibrateStylusView()
        {
            InitializeComponent();

            // WhenAnyValue emits the current value at once and then each change; the binding runs
            // one way, so a DataContext set elsewhere does not change ViewModel.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
        }

        public CalibrateStylusViewModel ViewModel
        {
            get => (CalibrateStylusViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (CalibrateStylusViewModel)value; }

        protected virtual void Dispose(bool disposing)
        {
            // Later calls do nothing; once disposed, new ViewModel values no longer reach
            // DataContext.
            if (!disposed)
            {
                if (disposing)
                {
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
