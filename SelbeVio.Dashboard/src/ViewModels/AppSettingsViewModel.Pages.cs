using System.Reflection;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using Splat;

namespace SelbeVio.Dashboard.ViewModels
{
    public partial class AppSettingsViewModel
    {
        /// <summary>
        /// Builds the settings pages over the shared SelbeVioSettings. The file settings page
        /// stands at index 1: the command line applies a configuration file through it.
        /// </summary>
        public AppSettingsViewModel(DashboardSettings dashboardSettings)
        {
            settings = dashboardSettings;

            var selbeVioSettings = Locator.Current.GetService<SelbeVioSettings>();
            SettingsTypes = new ReactiveList<ReactiveObject>
            {
                new UISettingsViewModel(selbeVioSettings, dashboardSettings),
                new FileSettingsViewModel(selbeVioSettings),
                new DeviceSettingsViewModel(selbeVioSettings),
                new ConfigurationProfilesViewModel(selbeVioSettings),
            };
            CurrentSetting = SettingsTypes[0];

            var version = Assembly.GetEntryAssembly().GetName().Version;
            AppVersion = $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
