/*
 * Code-behind for a user control that draws a DrawTestViewModel's points as a line. ViewModel
 * feeds DataContext for the XAML bindings. While the control is active, each change in the number
 * of points copies the whole list and replaces the Points of the Stroke element. Both
 * subscriptions sit in one composite, so Dispose ends them.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using SelbeVio.Dashboard.Test.ViewModels;

namespace SelbeVio.Dashboard.Test.Views
{
    /// <summary>
    /// Interaction logic for DrawTestView.xaml
    /// </summary>
    public partial class DrawTestView : UserControl, IViewFor<DrawTestViewModel>, IDisposable
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DrawTestViewModel), typeof(DrawTestView));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public DrawTestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

            // The trace follows the view model's points. They are copied where the list changes,
            // under the view model's lock, and drawn on the UI thread.
            this.WhenActivated(d =>
            {
                // The view model is read when the control activates. If it is null then, nothing
                // is subscribed for that activation, and a view model assigned later is picked up
                // only at the next activation. Only changes in count trigger a redraw, so a point
                // replaced in place, with the count unchanged, is not redrawn.
                ViewModel?.Points.CountChanged
                    .Select(_ => ViewModel.Points.ToList())
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(points => Stroke.Points = new PointCollection(points))
                    .DisposeWith(d);
            }).DisposeWith(disposables);
        }

        public DrawTestViewModel ViewModel
        {
            get => (DrawTestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (DrawTestViewModel)value;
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
