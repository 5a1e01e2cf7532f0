/*
 * Code-behind for a user control that shows a TapTestViewModel. ViewModel drives DataContext for
 * the XAML bindings, and each layout size change is written into the view model's ActualWidth and
 * ActualHeight.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using SelbeVio.Dashboard.Test.ViewModels;

namespace SelbeVio.Dashboard.Test.Views
{
    /// <summary>
    /// Interaction logic for TapTestView.xaml
    /// </summary>
    public partial class TapTestView : UserControl, IViewFor<TapTestViewModel>, IDisposable
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(TapTestViewModel), typeof(TapTestView));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public TapTestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

            // The view model keeps the size the dots are laid out in.
            SizeChanged += (sender, e) =>
            {
                // Sizes reported while no view model is set are dropped. Nothing pushes the
                // current size when a view model is assigned later, so that view model sees a size
                // only at the next resize.
                if (ViewModel != null)
                {
                    // Width and height are set one after the other, so an observer of ActualWidth
                    // briefly sees the new width paired with the old height until the next line
                    // runs.
                    ViewModel.ActualWidth = e.NewSize.Width;
                    ViewModel.ActualHeight = e.NewSize.Height;
                }
            };
        }

        public TapTestViewModel ViewModel
        {
            get => (TapTestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // An object of another type throws InvalidCastException; null clears the view model.
            set => ViewModel = (TapTestViewModel)value;
        }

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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
