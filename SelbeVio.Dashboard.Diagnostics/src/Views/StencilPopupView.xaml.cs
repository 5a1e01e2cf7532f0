/*
 * ReactiveUI view for a stencil picker popup. ViewModel is a dependency property mirrored into
 * DataContext so the XAML bindings follow it. Clicking a list item writes that item's stencil into
 * CurrentStencil and closes the popup by clearing StencilPopUpOpen. Subscriptions are gathered in
 * one CompositeDisposable that Dispose releases.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    public partial class StencilPopupView : UserControl, IViewFor<StencilPopupViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(StencilPopupViewModel), typeof(StencilPopupView));

        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();
        
        public StencilPopupView()
        {
            InitializeComponent();
            
            // Keeps DataContext in step with ViewModel whenever ViewModel is assigned.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

            // The activation block registers only an empty disposable.
            this.WhenActivated((CompositeDisposable localDisposable) =>
            {
                Disposable.Create(() => { }).DisposeWith(localDisposable);
            })
                .DisposeWith(disposables);
        }
        
        private void ListViewItem_Selected(object sender, MouseButtonEventArgs e)
        {
            // ViewModel is read back from DataContext, so a view model set as DataContext directly
            // is also used.
            ViewModel = DataContext as StencilPopupViewModel;

            ListViewItem lvitem = sender as ListViewItem;
            ViewModel.CurrentStencil = lvitem.Content as Core.Models.ReactiveStencil;

            ViewModel.StencilPopUpOpen = false;
        }

        #region IViewFor
        public StencilPopupViewModel ViewModel
        {
            get => (StencilPopupViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (StencilPopupViewModel)value;
        }
        #endregion

        #region disposing
        /// <summary>
        /// Finalizer calls pass false, so the managed disposables are released only from an
        /// explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~StencilPopupView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
