/*
 * Builds visibility flags for a motion settings panel by combining the configuration view mode
 * stream with the device's filter-size and filter-depth support flags. Each flag is true only when
 * the mode is OOBE or Enhanced and the device supports that feature. ShowItem is true when either
 * flag is. The streams are moved to the main thread and exposed as read-only properties through
 * ObservableAsPropertyHelper. Their subscriptions sit in one CompositeDisposable that Dispose
 * releases.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class MotionViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Holds the ToProperty subscriptions so that Dispose can end all of them at once.
        /// </summary>
        private readonly CompositeDisposable disposables = new();
        
        private ObservableAsPropertyHelper<bool> showFilterSize = null!;

        private ObservableAsPropertyHelper<bool> showFilterDepth = null!;

        private ObservableAsPropertyHelper<bool> showItem = null!;

        public MotionViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            : base(settings)
        {
            Group = SettingsGroup.Sensor;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Motion");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.VectorLine;

            // CombineLatest emits nothing until both cm and the FilterSize watch have produced a
            // value. For example, Enhanced with FilterSize false gives false, OOBE with true gives
            // true, and any other mode gives false.
            IObservable<bool> showFilterSize =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.FilterSize),
                    (m, s) => 
                        (m == ConfigurationViewMode.OOBE || 
                        m == ConfigurationViewMode.Enhanced) && 
                        s);

            IObservable<bool> showFilterDepth =
                cm.CombineLatest(
                    ds.WhenAnyValue(x => x.FilterDepth),
                    (m, s) => 
                        (m == ConfigurationViewMode.OOBE || 
                        m == ConfigurationViewMode.Enhanced) && 
                        s);

            showFilterSize
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowFilterSize, out this.showFilterSize)
                .DisposeWith(this.disposables);

            showFilterDepth
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowFilterDepth, out this.showFilterDepth)
                .DisposeWith(this.disposables);

            // Combines the two raw streams rather than the properties, so ShowItem follows the
            // same inputs; with size false and depth true it yields true.
            showFilterSize
                .CombineLatest(
                    showFilterDepth,
                    (s1, s2) => s1 || s2)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out this.showItem)
                .DisposeWith(this.disposables);
        }

        public bool ShowFilterSize => this.showFilterSize.Value;

        public bool ShowFilterDepth => this.showFilterDepth.Value;

        public override bool ShowItem => this.showItem.Value;

        private bool disposed = false;

        /// <summary>
        /// Design-time constructor that feeds a fixed Enhanced mode, a DeviceSupports built with
        /// true and a fresh settings object.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public MotionViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Enhanced), new SelbeVioSettings())
        {
        }

        /// <summary>
        /// The disposed guard makes repeated calls do nothing, and the subscriptions are released
        /// only when disposing is true.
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
