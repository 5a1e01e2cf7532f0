using System;
using Newtonsoft.Json;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Services;
using Splat;

namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    ///     Defines the <see cref="AppSettingsViewModel" />
    /// </summary>
    public partial class AppSettingsViewModel : ReactiveObject, IEnableLogger
    {
        /// <summary>
        ///     Defines the settings
        /// </summary>
        private readonly DashboardSettings settings;

        /// <summary>
        ///     Defines the settingsTypes
        /// </summary>
        private ReactiveList<ReactiveObject> settingsTypes;

        /// <summary>
        ///     Defines the currentSetting
        /// </summary>
        private ReactiveObject currentSetting;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AppSettingsViewModel" /> class.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public AppSettingsViewModel()
            : this(new DashboardSettings())
        {
        }

        /// <summary>
        ///     Gets the DashboardSettings
        /// </summary>
        public DashboardSettings DashboardSettings => settings;

        /// <summary>
        ///     Gets or sets the SettingsTypes
        /// </summary>
        public ReactiveList<ReactiveObject> SettingsTypes
        {
            get => settingsTypes;
            // Only a different list reference raises a change notification. Changes inside the
            // same list are reported by the ReactiveList itself, not by this property.
            set => this.RaiseAndSetIfChanged(ref settingsTypes, value);
        }

        /// <summary>
        ///     Gets or sets the CurrentSetting
        /// </summary>
        public ReactiveObject CurrentSetting
        {
            get => currentSetting;
            // Assigning an equal value raises nothing, so bound views refresh only when the
            // selected setting actually changes.
            set => this.RaiseAndSetIfChanged(ref currentSetting, value);
        }

        /// <summary>
        ///     Gets the AppVersion
        /// </summary>
        public string AppVersion { get; private set; }
    }
}
