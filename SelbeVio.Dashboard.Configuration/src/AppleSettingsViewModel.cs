/*
 * Describes one entry of the Settings group, with a localized name and an Apple icon, whose
 * ShowItem visibility tracks the device's MacTransformEnable flag on the UI thread. The
 * subscription behind ShowItem lives in a private CompositeDisposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class AppleSettingsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Design-time path: supplies a fresh DeviceSupports, a single Advanced view mode and
        /// default settings so the real constructor can run without a device.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public AppleSettingsViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Advanced),
                new SelbeVioSettings())
        {
        }

        public override bool ShowItem => _showItem.Value;

        private ObservableAsPropertyHelper<bool> _showItem;

        public AppleSettingsViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) :
            base(settings)
        {
            Group = SettingsGroup.Settings;
            Name = "AppleSettings".GetLocalizedValue<string>();
            Icon = MaterialDesignThemes.Wpf.PackIconKind.Apple;

            _showItem = ds.WhenAnyValue(x => x.MacTransformEnable)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem)
                .DisposeWith(disposables);
        }

        private bool disposed;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// The disposed flag makes repeat calls do nothing, and subscriptions are released only
        /// when disposing is true.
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
    }
}
