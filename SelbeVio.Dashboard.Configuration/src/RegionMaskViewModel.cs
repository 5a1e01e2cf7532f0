/*
 * Backs the touch regions mask settings page, which edits four regions held in the shared settings
 * object. Two device support flags are turned into properties on the main thread: RegionsMaskData
 * controls the whole item, and RegionAllowedTouch controls the allowed-touches part. ResetCommand
 * runs ProcessReset, which disables all four regions, zeroes their rectangles and sets their
 * allowed touches to None on a thread pool thread. A VisualizerViewModel taken from the service
 * locator is exposed alongside. The subscriptions and the command share one disposable set, which
 * Dispose(true) releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using Splat;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class RegionMaskViewModel : SettingsViewModelBase
    {
        private ObservableAsPropertyHelper<bool> showItem;
        /// <summary>
        /// Backs ShowAllowedTouches and is fed by RegionAllowedTouch, separately from the flag that
        /// controls ShowItem.
        /// </summary>
        private ObservableAsPropertyHelper<bool> showAllowedTouches;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        [Obsolete("Only use for design mode support")]
        public RegionMaskViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Developer), new Core.Models.SelbeVioSettings { Region1Enable = true, Region2Enable = true, Region3Enable = true, Region4Enable = true }) { }

        public RegionMaskViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, Core.Models.SelbeVioSettings settings) : base(settings)
        {
            Group = Core.Models.SettingsGroup.Touch;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("TouchRegionsMask");

            Icon = (PackIconKind)281;

            // WhenAnyValue emits the current flag on subscription and each later change, and
            // ObserveOn moves them to the main thread before ShowItem updates.
            ds.WhenAnyValue(x => x.RegionsMaskData)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem)
                .DisposeWith(disposables);

            // Same pattern as the visibility flag above, so the allowed-touches part can be hidden
            // while the item itself is shown.
            ds.WhenAnyValue(x => x.RegionAllowedTouch)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowAllowedTouches, out showAllowedTouches)
                .DisposeWith(disposables);

            // The command only forwards to ProcessReset; ReactiveCommand reports itself unable to
            // execute while a reset is still running, so resets started through it do not overlap.
            ResetCommand = ReactiveCommand.CreateFromTask<System.Reactive.Unit, System.Reactive.Unit>(async _ =>
            {
                return await ProcessReset();
            }).DisposeWith(disposables);

            VisualizerVM = Locator.Current.GetService<VisualizerViewModel>();
        }

        #region Observables

        public override bool ShowItem => showItem.Value;

        public bool ShowAllowedTouches => showAllowedTouches.Value;

        #endregion

        public VisualizerViewModel VisualizerVM { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ResetCommand { get; private set; }

        /// <summary>
        /// The writes run inside Task.Run and so off the UI thread, and any change notifications
        /// the settings raise for them come from that thread.
        /// </summary>
        public async Task<System.Reactive.Unit> ProcessReset()
        {
            return await Task.Run(() =>
            {
                // Each region is reset in the same order: disabled first, then its four edges set
                // to 0.0, then AllowedTouches.None.
                SelbeVioSettings.Region1Enable = false;
                SelbeVioSettings.Region1Mask.Left = 0.0;
                SelbeVioSettings.Region1Mask.Top = 0.0;
                SelbeVioSettings.Region1Mask.Right = 0.0;
                SelbeVioSettings.Region1Mask.Bottom = 0.0;
                SelbeVioSettings.Region1AllowedTouches = AllowedTouches.None;

                SelbeVioSettings.Region2Enable = false;
                SelbeVioSettings.Region2Mask.Left = 0.0;
                SelbeVioSettings.Region2Mask.Top = 0.0;
                SelbeVioSettings.Region2Mask.Right = 0.0;
                SelbeVioSettings.Region2Mask.Bottom = 0.0;
                SelbeVioSettings.Region2AllowedTouches = AllowedTouches.None;

                SelbeVioSettings.Region3Enable = false;
                SelbeVioSettings.Region3Mask.Left = 0.0;
                SelbeVioSettings.Region3Mask.Top = 0.0;
                SelbeVioSettings.Region3Mask.Right = 0.0;
                SelbeVioSettings.Region3Mask.Bottom = 0.0;
                SelbeVioSettings.Region3AllowedTouches = AllowedTouches.None;

                SelbeVioSettings.Region4Enable = false;
                SelbeVioSettings.Region4Mask.Left = 0.0;
                SelbeVioSettings.Region4Mask.Top = 0.0;
                SelbeVioSettings.Region4Mask.Right = 0.0;
                SelbeVioSettings.Region4Mask.Bottom = 0.0;
                SelbeVioSettings.Region4AllowedTouches = AllowedTouches.None;

                return System.Reactive.Unit.Default;
            });
        }

        #region IDisposeable Support

        /// <summary>
        /// Repeated calls do nothing, and only the first call with disposing true releases the
        /// subscriptions and ResetCommand.
        /// </summary>
        private bool disposed = false; // To detect redundant calls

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
