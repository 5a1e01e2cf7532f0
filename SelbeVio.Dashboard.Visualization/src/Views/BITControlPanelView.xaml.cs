/*
 * Code-behind for the BIT control panel. ViewModel is a dependency property that ReactiveUI sets
 * through IViewFor, and a subscription made in the constructor mirrors it into DataContext. The
 * subscription is kept in a composite that Dispose releases.
 */
namespace SelbeVio.Dashboard.Visualization.Views
{
    using ReactiveUI;

    using SelbeVio.Dashboard.Visualization.ViewModels;

    using System;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for BITControlPanelView.xaml: the BIT panel of the Visualization tab.
    /// </summary>
    public partial class BITControlPanelView : UserControl, IViewFor<BITControlPanelViewModel>, IDisposable
    {
        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Registered by string name with a null default and no change callback, so DataContext
        /// follows ViewModel only through WhenAnyValue.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(BITControlPanelViewModel), typeof(BITControlPanelView), new PropertyMetadata(null));

        public BITControlPanelView()
        {
            this.InitializeComponent();

            // The XAML binds to DataContext, which follows whichever view model is assigned.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(this.disposables);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes later calls no-ops, so the composite is disposed at most once.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it sets the flag without touching the composite, whose
        /// subscriptions are managed objects; Dispose() suppresses this finalizer.
        /// </summary>
        ~BITControlPanelView() => this.Dispose(false);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public BITControlPanelViewModel ViewModel
        {
            get { return (BITControlPanelViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return this.ViewModel; }
            set { this.ViewModel = (BITControlPanelViewModel)value; }
        }
    }
}
