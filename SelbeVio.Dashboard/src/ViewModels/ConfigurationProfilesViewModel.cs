/*
 * Loads the connected device's stored settings when the view is activated and whenever the device
 * changes, and exposes a command that applies one of that device's profiles. The activation
 * subscription fills DeviceSettings and ProfilesExist, and adds a profile named Default at the
 * front of the list when there is none. ApplyProfile then reads DeviceSettings to get the chosen
 * profile's settings and hands them to a SelbeVioSettingsReset run. The shared device monitor is
 * flagged as configuring while that run is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using WPFLocalizeExtension.Engine;
using MaterialDesignThemes.Wpf;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Models;
using SelbeVio.Services;
using Splat;

namespace SelbeVio.Dashboard.ViewModels
{
    public class ConfigurationProfilesViewModel : SettingsViewModelBase, ISupportsActivation
    {
        /// <summary>
        /// Only use for design mode support
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public ConfigurationProfilesViewModel() : this(new SelbeVioSettings())
        {
        }

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private SelbeVioSettingsReset resetToProfile;
        private bool profilesExist;
        private DeviceSettings deviceSettings;

        public ConfigurationProfilesViewModel(SelbeVioSettings settings) : base(settings)
        {
            this.Name = LocalizationProviderHelper.GetLocalizedValue<string>("ConfigurationProfile");
            Icon = PackIconKind.MonitorMultiple;
            var deviceDataService = Locator.Current.GetService<IDeviceDataService>();
            var service = Locator.Current.GetService<ISelbeVioService>();
            var sel = Locator.Current.GetService<ISelbeVioSelection>();
            var monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();
            var common = Locator.Current.GetService<ICommonDialogService>();
            // The reset helper lives as long as the view model and is released by Dispose through
            // disposables. The activation subscription below is different: it ends when the view
            // is deactivated.
            resetToProfile = new SelbeVioSettingsReset(service, sel, common).DisposeWith(disposables);

            this.WhenActivated(localDisposable =>
            {
                // WhenAnyValue emits the current device at once and again on each change. Because
                // the handler is async, Subscribe does not wait for it, so several loads can
                // overlap.
                monitor.WhenAnyValue(x => x.Device).Subscribe(async x =>
                {
                    // A device that is present but whose default media folder has not loaded is
                    // handled like no device, and the state is cleared below.
                    if (monitor.Device != null && monitor.DefaultMediaFolderSuccessfullyLoaded)
                    {
                        var result = await deviceDataService.GetDeviceSettingsAsync(monitor.Device.Name, monitor.Device.Version);
                        // A newer device change has taken over while the load was awaited.
                        if (x != monitor.Device) return;

                        // When the load fails, DeviceSettings and ProfilesExist keep whatever the
                        // previous load left.
                        if (result.Successful)
                        {
                            // ProfilesExist becomes true even if the returned data turns out to be
                            // null.
                            ProfilesExist = true;
                            DeviceSettings = result.Data;
                            if (DeviceSettings != null)
                            {
                                if (DeviceSettings.Profiles == null)
                                {
                                    DeviceSettings.Profiles = new List<DeviceProfile>();
                                }

                                // The match ignores case under the current culture, so a profile
                                // named "default" counts and no second one is added.
                                DeviceProfile defaultProfile = DeviceSettings.Profiles.FirstOrDefault(p => string.Equals(p.Name, "Default", StringComparison.CurrentCultureIgnoreCase));

                                if (defaultProfile == null)
                                {
                                    defaultProfile = new DeviceProfile()
                                    {
                                        Name = "Default"
                                    };

                                    // A missing Default is inserted at index 0, while an existing
                                    // one stays where it is. The list is changed in place, so no
                                    // property change is raised for it.
                                    DeviceSettings.Profiles.Insert(0, defaultProfile);
                                }
                            }
                        }
                    }
                    else
                    {
                        DeviceSettings = null;
                        ProfilesExist = false;
                    }
                }).DisposeWith(localDisposable);
                Disposable.Create(() => { }).DisposeWith(localDisposable);
            });

            // The command can run only while monitor.IsDeviceReadyObservable reports true.
            ApplyProfile = ReactiveCommand.CreateFromTask<DeviceProfile>(async s =>
            {
                try
                {
                    monitor.ConfigurationInProgress = true;
                    await resetToProfile.Run(monitor.Device, settings, monitor?.DeviceSettings,
                        DeviceSettings.GetProfileSettings(s),
                        SelbeVioSettingsProgressType.AutoClose);
                }
                finally
                {
                    // This runs even when Run throws, so ConfigurationInProgress is cleared one
                    // second after the run ends either way.
                    await Task.Delay(1000);

                    monitor.ConfigurationInProgress = false;
                }
            }, monitor.IsDeviceReadyObservable).DisposeWith(disposables);
        }

        public ReactiveCommand<DeviceProfile, Unit> ApplyProfile { get; protected set; }
        public override bool ShowItem => true;

        public DeviceSettings DeviceSettings
        {
            get => deviceSettings;
            // Only the activation subscription assigns this.
            private set => this.RaiseAndSetIfChanged(ref deviceSettings, value);
        }

        public bool ProfilesExist
        {
            get => profilesExist;
            set => this.RaiseAndSetIfChanged(ref profilesExist, value);
        }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        protected override void Dispose(bool disposing)
        {
            disposables.Dispose();
            base.Dispose(disposing);
        }
    }
}
