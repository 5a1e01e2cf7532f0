/*
 * Code-behind for the user control that hosts a TestViewModel, kept in step with DataContext both
 * ways. The property callback copies ViewModel into DataContext, and the DataContextChanged
 * handler copies a TestViewModel DataContext back into ViewModel. The exchange stops after one
 * pass, because WPF raises no change notice when a value is set to what it already holds.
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
    /// Interaction logic for TestView.xaml
    /// </summary>
    public partial class TestView : UserControl, IViewFor<TestViewModel>, IDisposable
    {
        /// <summary>
        /// Setting ViewModel to null also clears DataContext, so child elements that inherit
        /// DataContext lose their binding source.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(TestViewModel), typeof(TestView),
            new PropertyMetadata(null, (d, e) => ((TestView)d).DataContext = e.NewValue));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public TestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it, and a
            // TestViewModel set as DataContext (by the shell's data template) becomes the ViewModel.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as TestViewModel;
        }

        public TestViewModel ViewModel
        {
            get => (TestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TestViewModel)value;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The flag is set even when disposing is false, so a later Dispose(true) leaves
                // the composite alone.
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
