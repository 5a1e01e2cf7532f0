/*
 * A view model for a hidden "Test" settings entry that carries feature report packet id, data and
 * response text for the view to bind to. The entry is visible only when the configuration view
 * mode is Device or DesignerInternal and the device reports support for test feature reports; both
 * inputs are combined and kept up to date. Its subscriptions are owned by a local
 * CompositeDisposable, which is released on dispose.
 */
namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    using MaterialDesignThemes.Wpf;
    using ReactiveUI;
    using SelbeVio;
    using SelbeVio.Dashboard.Core;
    using SelbeVio.Dashboard.Core.Helpers;
    using SelbeVio.Dashboard.Core.Models;
    using SelbeVio.Dashboard.Core.ViewModels;
    using SelbeVio.Dashboard.Diagnostics.ViewModels;
    using SelbeVio.Win32Api;
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    public class TestFeatureReportViewModel : SettingsViewModelBase
    {
        [Obsolete("Only use for design mode support")]
        public TestFeatureReportViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Device), SelbeVioSettings.CreateDesignerSettings(false))
        {
        }

        IReactiveDeviceMonitor monitor;
        ObservableAsPropertyHelper<bool> showItem;
        bool disposed;
        string packetId = string.Empty;
        string packetData = string.Empty;
        string packetDataResponse = string.Empty;

        readonly CompositeDisposable disposables = new CompositeDisposable();

        public TestFeatureReportViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            : base(settings)
        {
            // The Hidden group keeps the entry out of the normal settings groups. ShowItem still
            // controls whether it is visible.
            Group = SettingsGroup.Hidden;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Test");
            Icon = PackIconKind.ShieldBug;

            // CombineLatest emits nothing until both the mode stream and the support flag have
            // produced a value, so ShowItem stays at its initial false until then.
            cm.CombineLatest(ds.WhenAnyValue(x => x.TestFeatureReport),
                (m, s) =>
                {
                    return (m == ConfigurationViewMode.Device || m == ConfigurationViewMode.DesignerInternal) && s;
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem, initialValue: false)
                .DisposeWith(disposables);
        }

        public ReactiveCommand<Unit, Unit> SendRead { get; protected set; }

        public ReactiveCommand<Unit, Unit> SendWrite { get; protected set; }

        public ReactiveCommand<Unit, Unit> ClearResponse { get; protected set; }

        public ReactiveCommand<Unit, Unit> ClearPacketData { get; protected set; }

        public override bool ShowItem => showItem.Value;

        public string PacketId
        {
            get => packetId;
            set => this.RaiseAndSetIfChanged(ref packetId, value);
        }

        public string PacketData
        {
            get => packetData;
            set => this.RaiseAndSetIfChanged(ref packetData, value);
        }

        public string PacketDataResponse
        {
            get => packetDataResponse;
            set => this.RaiseAndSetIfChanged(ref packetDataResponse, value);
        }

        #region IDisposable Support
        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag guards against running the cleanup twice.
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
