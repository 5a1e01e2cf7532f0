/*
 * Code-behind for a touch-shape control that holds a TouchShapeViewModel only while ReactiveUI
 * considers the view active. On each activation it reads the DataContext into the ViewModel
 * dependency property. A cleanup registered on that activation sets ViewModel back to null on
 * deactivation, so the next activation reads the DataContext afresh.
 */
using SelbeVio.Dashboard.Visualization.ViewModels;
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for TouchShapeView.xaml
    /// </summary>
    public partial class TouchShapeView : UserControl, IViewFor<TouchShapeViewModel>, IDisposable
    {
        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();


        public static readonly DependencyProperty ViewModelProperty = DependencyProperty
            .Register("ViewModel", typeof(TouchShapeViewModel), typeof(TouchShapeView), new PropertyMetadata(null));

        public TouchShapeView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                ViewModel = this.DataContext as TouchShapeViewModel;
                // This is added to the per-activation disposable d, not to the long-lived
                // disposables, so it runs at every deactivation.
                Disposable.Create(() =>
                {
                    ViewModel = null;
                }).DisposeWith(d);

            }).DisposeWith(disposables);

        }

        public TouchShapeViewModel ViewModel
        {
            get => (TouchShapeViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TouchShapeViewModel)value;
        }

        /// <summary>
        /// Repeat calls do nothing once disposed is set. The activation registration is released
        /// only when called from Dispose().
        /// </summary>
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

        ~TouchShapeView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
