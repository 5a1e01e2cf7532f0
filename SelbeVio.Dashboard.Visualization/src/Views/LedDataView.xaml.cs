/*
 * Connects an LED view to its view model only while the view is active. Activation takes the view
 * model from DataContext, and deactivation clears it. Mouse enter and leave on the LED visual run
 * the model's on and off commands.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI;
using SelbeVio.Dashboard.Visualization.ViewModels;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for LedDataView.xaml.
    /// </summary>
    public partial class LedDataView : IViewFor<LedDataViewModel>, IDisposable
    {
        private CompositeDisposable disposables = new CompositeDisposable();

        public LedDataView()
        {
            InitializeComponent();

            this.WhenActivated(
                    (CompositeDisposable d) =>
                    {
                        // The view model comes from the inherited DataContext. Any other type
                        // yields null, which the mouse handlers tolerate.
                        this.ViewModel = this.DataContext as LedDataViewModel;

                        Disposable.Create(
                                () =>
                                {
                                    // Cleared on deactivation so the view holds no model while
                                    // inactive.
                                    this.ViewModel = null;
                                })
                            .DisposeWith(d);
                    })
                .DisposeWith(this.disposables);
        }

        public LedDataViewModel ViewModel
        {
            get => (LedDataViewModel)this.GetValue(ViewModelProperty);
            set => this.SetValue(ViewModelProperty, value);
        }

        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(LedDataViewModel), typeof(LedDataView), new System.Windows.PropertyMetadata(null));

        private void LedVisual_MouseEnter(object sender, MouseEventArgs e)
        {
            // ReactiveCommand.Execute returns a cold observable, so the Subscribe call is what
            // actually runs the command.
            this.ViewModel?.MouseOnCommand.Execute().Subscribe();
        }

        private void LedVisual_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ViewModel?.MouseOffCommand.Execute().Subscribe();
        }

        object IViewFor.ViewModel
        {
            get => this.ViewModel;
            // A value that is not a LedDataViewModel makes the cast throw InvalidCastException.
            set => this.ViewModel = (LedDataViewModel)value;
        }

        #region IDisposable Support

        private bool disposed = false;

        /// <summary>
        /// Disposes the activation subscription once; later calls do nothing, and the finalizer
        /// path only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }

        ~LedDataView()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
