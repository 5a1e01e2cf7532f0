using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of UISettingsViewModel. DataContext follows ViewModel, and a UISettingsViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class UISettingsView : IViewFor<UISettingsViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(UISettingsViewModel), typeof(UISettingsView),
            new PropertyMetadata(null, (d, e) => ((UISettingsView)d).DataContext = e.NewValue));

        public UISettingsView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as UISettingsViewModel;
        }

        public UISettingsViewModel ViewModel
        {
            get => (UISettingsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (UISettingsViewModel)value;
        }
    }
}
