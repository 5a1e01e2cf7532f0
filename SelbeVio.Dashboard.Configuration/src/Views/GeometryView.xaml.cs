/*
 * Hosts the frame-edge measurement for a GeometryViewModel. ViewModel is a dependency property,
 * and a subscription copies each value it takes, starting with the current one, into DataContext
 * so the XAML bindings read the view model. Dispose stops the copying.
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
    /// The frame-edge measurement popup that TransformationsViewModel opens through the host
    /// window service.
    /// </summary>
    public partial class GeometryView : UserControl, IViewFor<GeometryViewModel>, IDisposable
    {
        /// <summary>
        /// Null by default, so DataContext is null until ViewModel is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(GeometryViewModel), typeof(GeometryView), new PropertyMetadata(null));

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        public GeometryView()
        {
            InitializeComponent();

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
        }

        public GeometryViewModel ViewModel
        {
            get => (GeometryViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object that is not a GeometryViewModel; null
        /// passes through.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GeometryViewModel)value; }

        protected virtual void Dispose(bool disposing)
        {
            // A second call finds the flag set and does nothing.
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
