/*
 * Shows the deadband entry of the mouse settings group and ties whether it is visible to the
 * device's MouseDeadband support flag. The constructor sets the group, a localized name and an
 * icon. It then turns each value of that flag into the ShowItem property on the main thread
 * scheduler. The subscription is held in a disposable set, which Dispose(true) releases once.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using Splat;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class DeadbandViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Holds the latest MouseDeadband value delivered by the subscription in the constructor;
        /// ToProperty assigns it through its out parameter.
        /// </summary>
        private ObservableAsPropertyHelper<bool> showItem;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        [Obsolete("Only use for design mode support")]
        public DeadbandViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Developer), new Core.Models.SelbeVioSettings()) { }

        public DeadbandViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, Core.Models.SelbeVioSettings settings) : base(settings)
        {
            Group = Core.Models.SettingsGroup.Mouse;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Deadband");

            Icon = (PackIconKind)89;

            // WhenAnyValue emits the current flag value on subscription and then each change, and
            // ObserveOn delivers them on the main thread where bindings read ShowItem.
            ds.WhenAnyValue(x => x.MouseDeadband)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem, out showItem)
                .DisposeWith(disposables);
        }

        #region UIVisibilityViewModelMixin

        public override bool ShowItem => showItem.Value;

        #endregion

        #region IDisposeable Support

        private bool disposed = false; // To detect redundant calls

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing, and only a call with disposing true
            // releases the subscription.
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
