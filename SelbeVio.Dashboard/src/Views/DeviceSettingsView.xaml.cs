/*
 * Keeps ViewModel and DataContext of the device settings page on the same DeviceSettingsViewModel,
 * whichever side code or a template sets first.
 */
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of DeviceSettingsViewModel. DataContext follows ViewModel, and a DeviceSettingsViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class DeviceSettingsView : IViewFor<DeviceSettingsViewModel>
    {
        /// <summary>
        /// Re-setting an unchanged value raises no change, so this callback and the
        /// DataContextChanged handler stop after one round trip.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(DeviceSettingsViewModel), typeof(DeviceSettingsView),
            new PropertyMetadata(null, (d, e) => ((DeviceSettingsView)d).DataContext = e.NewValue));

        public DeviceSettingsView()
        {
            InitializeComponent();
            // Any other DataContext type turns ViewModel null, which then clears DataContext if a
            // model was set.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as DeviceSettingsViewModel;
        }

        public DeviceSettingsViewModel ViewModel
        {
            get => (DeviceSettingsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (DeviceSettingsViewModel)value;
        }
    }
}
