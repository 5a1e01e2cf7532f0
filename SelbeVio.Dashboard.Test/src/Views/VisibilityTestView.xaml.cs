/*
 * Code-behind for a user control that shows a VisibilityTestViewModel, with ViewModel and
 * DataContext mirrored both ways. Assigning ViewModel runs the property callback, which sets
 * DataContext. That raises DataContextChanged, whose handler sets ViewModel to the same object and
 * so raises nothing further.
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
    /// Interaction logic for VisibilityTestView.xaml
    /// </summary>
    public partial class VisibilityTestView : UserControl, IViewFor<VisibilityTestViewModel>, IDisposable
    {
        /// <summary>
        /// A DataContext of a different type becomes a null ViewModel through the handler's
        /// as-cast, and this callback then sets DataContext back to null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(VisibilityTestViewModel), typeof(VisibilityTestView),
            new PropertyMetadata(null, (d, e) => ((VisibilityTestView)d).DataContext = e.NewValue));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public VisibilityTestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it, and a
            // VisibilityTestViewModel set as DataContext (by TestView's data template) becomes the ViewModel.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as VisibilityTestViewModel;
        }

        public VisibilityTestViewModel ViewModel
        {
            get => (VisibilityTestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (VisibilityTestViewModel)value;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposal runs once; with disposing false the composite is skipped, but the flag is
            // still set.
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
