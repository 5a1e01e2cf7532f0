/*
 * A settings item in the General group under a localized USB options title, whose visibility
 * follows the device's UsbBootDelay support flag. That flag's stream is moved to the UI thread and
 * turned into the read-only ShowItem property. The subscription lives in a CompositeDisposable,
 * which Dispose releases once.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using MaterialDesignThemes.Wpf;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    using System;
    using System.Reactive.Disposables;

    using Diagnostics;

    public class USBBootDelayViewModel : SettingsViewModelBase
    {
        public USBBootDelayViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) :
            base(settings)
        {
            Group = SettingsGroup.General;

            Name = LocalizationProviderHelper.GetLocalizedValue<string>("UsbOptions");
            Icon = PackIconKind.UsbFlashDrive;
            // WhenAnyValue emits the current flag immediately, so ShowItem has a value as soon as
            // construction finishes.
            ds.WhenAnyValue(x => x.UsbBootDelay).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowItem,
                out this.showItem)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// A designer-only path that chains to the main constructor with default settings.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public USBBootDelayViewModel(): this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.ErgoPerhipheral), new SelbeVioSettings()) { }

        public override bool ShowItem => showItem.Value;

        private readonly CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        private ObservableAsPropertyHelper<bool> showItem;

        private bool disposed;

        /// <summary>
        /// This uses the same pattern as the touch-rejection item: the flag stops a second release,
        /// and the managed disposables are freed only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
