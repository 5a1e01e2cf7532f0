/*
 * Code-behind for a user control that shows a TestReportPopupViewModel. The view model arrives
 * through ViewModel or ReactiveUI's IViewFor, and a subscription mirrors it into DataContext until
 * the control is disposed.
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
    /// Interaction logic for TestReportPopupView.xaml
    /// </summary>
    public partial class TestReportPopupView : UserControl, IViewFor<TestReportPopupViewModel>, IDisposable
    {
        /// <summary>
        /// No change callback is registered, so WhenAnyValue is the sole link from ViewModel to
        /// DataContext; setting DataContext directly does not change ViewModel.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(TestReportPopupViewModel), typeof(TestReportPopupView));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public TestReportPopupView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
        }

        public TestReportPopupViewModel ViewModel
        {
            get => (TestReportPopupViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Casts rather than converts, so an object of another type throws
            // InvalidCastException; null clears the view model.
            set => ViewModel = (TestReportPopupViewModel)value;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first; the composite is disposed only when
            // disposing is true.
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
