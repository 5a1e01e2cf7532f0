using System;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.ViewModels;

namespace SelbeVio.Dashboard.Resources.Views
{
    /// <summary>
    /// Modal window that follows an update's progress. It closes when the view model sets
    /// DialogResult, and disposes the view model once closed.
    /// </summary>
    public partial class UpdateProgressView : Window
    {
        private IDisposable dialogResultSubscription;

        public UpdateProgressView(UpdateProgressViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;

            // DialogResult can only be set once the window is shown modally, so the view model is
            // followed from Loaded on.
            Loaded += (sender, args) =>
            {
                dialogResultSubscription = viewModel.WhenAnyValue(x => x.DialogResult)
                    .Where(result => result.HasValue)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(result => DialogResult = result);
            };

            Closed += (sender, args) =>
            {
                dialogResultSubscription?.Dispose();
                viewModel.Dispose();
            };
        }
    }
}
