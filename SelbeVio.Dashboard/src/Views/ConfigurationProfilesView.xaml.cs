using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of ConfigurationProfilesViewModel. DataContext follows ViewModel, and a ConfigurationProfilesViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class ConfigurationProfilesView : IViewFor<ConfigurationProfilesViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ConfigurationProfilesViewModel), typeof(ConfigurationProfilesView),
            new PropertyMetadata(null, (d, e) => ((ConfigurationProfilesView)d).DataContext = e.NewValue));

        public ConfigurationProfilesView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as ConfigurationProfilesViewModel;

            // Activating the view activates its view model, which loads the profiles.
            this.WhenActivated(d => { });
        }

        public ConfigurationProfilesViewModel ViewModel
        {
            get => (ConfigurationProfilesViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ConfigurationProfilesViewModel)value;
        }
    }
}
