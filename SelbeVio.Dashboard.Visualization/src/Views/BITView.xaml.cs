namespace SelbeVio.Dashboard.Visualization.Views
{
    using System;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using ReactiveUI;
    using SelbeVio.Dashboard.Visualization.ViewModels;

    /// <summary>
    /// Interaction logic for BITView.xaml
    /// </summary>
    public partial class BITView : UserControl, IViewFor<BITViewModel>, IDisposable
    {
        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();
        public readonly static DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(BITViewModel), typeof(BITView), new PropertyMetadata(null));
        /*
        Constructor to load visual component and create a bind between ViewModel and data context.
        */
        public BITView()
        {
            InitializeComponent();
            ActivateInfoPanel();
            this
                .WhenActivated(visualTreeDisposables =>
                {
                    // The view model is read from DataContext on every activation, so a parent
                    // only needs to set DataContext. Any other DataContext type leaves ViewModel
                    // null.
                    ViewModel = DataContext as BITViewModel;
                    // ViewModel is cleared on deactivation, and the mouse handlers below then do
                    // nothing.
                    Disposable.Create(() => ViewModel = null).DisposeWith(visualTreeDisposables);
                }).DisposeWith(disposables);
        }

        /*
         * Event handler for mouse enter BIT visual
         */
        private void BITVisual_MouseEnter(object sender, MouseEventArgs e)
        {
            // Pointer events can arrive before activation or after deactivation, when ViewModel is
            // null.
            if (ViewModel != null)
            {
                ViewModel.MouseOnCommand.Execute().Subscribe();
            }
        }

        /*
         * Event handler for mouse leave on BIT visual
         */
        private void BITVisual_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.MouseOffCommand.Execute().Subscribe();
            }
        }

        /*
         * Getter and setter for the ViewModel.
         */
        public BITViewModel ViewModel
        {
            get { return (BITViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (BITViewModel)value; }
        }

        /// <summary>
        /// Clear up the CompositeDisposable to prevent memory leaks when disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls no-ops.
            if (!disposed)
            {
                if (disposing)
                {
                    // This ends the WhenActivated subscription. It runs only on an explicit
                    // Dispose, because the finalizer passes false and must not touch other managed
                    // objects.
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~BITView() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
