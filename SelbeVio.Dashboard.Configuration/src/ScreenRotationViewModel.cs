/*
 * Shows the screen rotation entry of the touch settings group, visible only while the device
 * reports ScreenOrientation support. The constructor sets the group, a localized name and an icon,
 * then binds that flag to ShowItem on the main thread scheduler. Dispose(true) releases the
 * binding once.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.ViewModels;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class ScreenRotationViewModel : SettingsViewModelBase
    {
        private ObservableAsPropertyHelper<bool> showItem;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        [Obsolete("Only use for design mode support")]
        public ScreenRotationViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Developer), new Core.Models.SelbeVioSettings()) { }

        public ScreenRotationViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, Core.Models.SelbeVioSettings settings) : base(settings)
        {
            Group = Core.Models.SettingsGroup.Touch;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("ScreenRotation");

            Icon = (PackIconKind)1626;

            // WhenAnyValue emits the flag's current value on subscription and then each change, so
            // ShowItem follows the device support without polling.
            ds.WhenAnyValue(x => x.ScreenOrientation)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem)
                .DisposeWith(disposables);

        }

        #region Observables

        public override bool ShowItem => showItem.Value;

        #endregion

        #region IDisposeable Support

        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// The disposed flag turns later calls into no-ops, and a call with disposing false only
        /// sets that flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        #endregion
    }
}
