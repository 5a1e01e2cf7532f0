/*
 * Hosts the blob diagnostics tool as a ReactiveUI view whose ViewModel lives in a dependency
 * property and is pushed into DataContext, so XAML bindings follow whatever view model is
 * assigned. The binding is created once in the constructor and is held in a composite disposable
 * until Dispose releases it.
 */
namespace SelbeVio.Dashboard.Visualization.Views
{
    using ReactiveUI;

    using SelbeVio.Dashboard.Visualization.ViewModels;

    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;

    using Unit = System.Reactive.Unit;

    public partial class BlobDiagnosticsToolView : UserControl, IViewFor<BlobDiagnosticsToolViewModel>, IDisposable
    {
        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(BlobDiagnosticsToolViewModel), typeof(BlobDiagnosticsToolView), new PropertyMetadata(null));

        public BlobDiagnosticsToolView()
        {
            this.InitializeComponent();

            // The direction runs from ViewModel to DataContext. Assigning ViewModel, including
            // assigning null, replaces the DataContext; the view model is not read out of
            // DataContext at activation.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(this.disposables);

            this.WhenActivated(visualTreeDisposables =>
            {
                // The activation cleanup is empty, so deactivation leaves ViewModel and the
                // DataContext binding in place.
                Disposable.Create(() =>
                {
                }).DisposeWith(visualTreeDisposables);
            }).DisposeWith(this.disposables);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Disposing the composite ends both the DataContext binding and the activation
                    // subscription. The finalizer path skips this step.
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }

        ~BlobDiagnosticsToolView() => this.Dispose(false);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public BlobDiagnosticsToolViewModel ViewModel
        {
            get { return (BlobDiagnosticsToolViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return this.ViewModel; }
            set { this.ViewModel = (BlobDiagnosticsToolViewModel)value; }
        }
    }
}
