using System;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Models;

namespace SelbeVio.Dashboard.Core.ViewModels
{
    /// <summary>
    /// Base of every settings page: the page's name, icon and group in the list of pages, whether
    /// it is listed, and the settings it edits.
    /// </summary>
    public abstract class SettingsViewModelBase : ReactiveObject, IDisposable
    {
        private string name;
        private PackIconKind icon;
        private SettingsGroup group;

        protected SettingsViewModelBase(SelbeVioSettings settings)
        {
            SelbeVioSettings = settings;
        }

        /// <summary>
        /// The settings this page edits.
        /// </summary>
        public SelbeVioSettings SelbeVioSettings { get; }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public PackIconKind Icon
        {
            get => icon;
            set => this.RaiseAndSetIfChanged(ref icon, value);
        }

        public SettingsGroup Group
        {
            get => group;
            set => this.RaiseAndSetIfChanged(ref group, value);
        }

        /// <summary>
        /// Whether the page's icon is shown beside its name in the list of pages.
        /// </summary>
        public bool ShowIcon { get; set; }

        /// <summary>
        /// Whether the page is listed; each page decides from what the device supports and the
        /// view mode.
        /// </summary>
        public virtual bool ShowItem => true;

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
