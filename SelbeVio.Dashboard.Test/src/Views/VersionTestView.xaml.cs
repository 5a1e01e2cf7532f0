/*
 * Code-behind for a user control that shows a VersionTestViewModel. ViewModel and DataContext are
 * mirrored: the property callback writes each ViewModel into DataContext, and the
 * DataContextChanged handler writes a new DataContext back into ViewModel after an as-cast.
 * Setting either one settles after a single pass, since WPF raises no notice when a value is set
 * to the one it already has.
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
    /// Interaction logic for VersionTestView.xaml
    /// </summary>
    public partial class VersionTestView : UserControl, IViewFor<VersionTestViewModel>, IDisposable
    {
        /// <summary>
        /// e.NewValue is the new ViewModel, null included, so clearing ViewModel also clears
        /// DataContext.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(VersionTestViewModel), typeof(VersionTestView),
            new PropertyMetadata(null, (d, e) => ((VersionTestView)d).DataContext = e.NewValue));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public VersionTestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it, and a
            // VersionTestViewModel set as DataContext (by TestView's data template) becomes the ViewModel.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as VersionTestViewModel;
        }

        public VersionTestViewModel ViewModel
        {
            get => (VersionTestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Explicit cast: an object of another type throws here, whereas the DataContext path
            // turns it into null.
            set => ViewModel = (VersionTestViewModel)value;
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
