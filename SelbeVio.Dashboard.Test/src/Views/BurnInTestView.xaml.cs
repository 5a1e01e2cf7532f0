/*
 * Code-behind for a user control that shows a BurnInTestViewModel. Assigning ViewModel, directly
 * or through ReactiveUI's IViewFor, updates DataContext, and disposing the control ends that
 * subscription.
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
    /// Interaction logic for BurnInTestView.xaml
    /// </summary>
    public partial class BurnInTestView : UserControl, IViewFor<BurnInTestViewModel>, IDisposable
    {
        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs;
        /// DataContext is linked to ViewModel only by the WhenAnyValue subscription.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(BurnInTestViewModel), typeof(BurnInTestView));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public BurnInTestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
        }

        public BurnInTestViewModel ViewModel
        {
            get => (BurnInTestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value that is not a BurnInTestViewModel throws InvalidCastException; null passes
            // through and clears the view model.
            set => ViewModel = (BurnInTestViewModel)value;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Later calls do nothing; with disposing false the composite is left alone, but the
            // flag is still set.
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
