/*
 * Code-behind for the select-devices dialog. It implements IViewFor so ReactiveUI can hand it an
 * UpgradeSelectDevicesViewModel, and a WhenAnyValue subscription copies that view model into
 * DataContext for the XAML bindings.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.Upgrade.ViewModels;

namespace SelbeVio.Dashboard.Upgrade.Views
{
    /// <summary>
    /// The select-devices dialog; the dialog host's ViewModelViewHost sets its ViewModel.
    /// </summary>
    public partial class UpgradeSelectDevicesView : IViewFor<UpgradeSelectDevicesViewModel>
    {
        public UpgradeSelectDevicesViewModel ViewModel
        {
            get => (UpgradeSelectDevicesViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (UpgradeSelectDevicesViewModel)value; }

        /// <summary>
        /// Registered with a null default and no change callback, so DataContext changes only
        /// through the subscription made in the constructor.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(UpgradeSelectDevicesViewModel),
            typeof(UpgradeSelectDevicesView),
            new PropertyMetadata(null));

        /// <summary>
        /// Holds the subscription that mirrors ViewModel into DataContext.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public UpgradeSelectDevicesView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings read the view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
        }
    }
}
