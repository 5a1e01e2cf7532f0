/*
 * Defines the Advanced-group hover entry. Visibility follows the device's HoverThreshold support
 * flag combined with the view mode. A second subscription keeps HoverMinimum equal to the
 * settings' MinimumShadow and lifts HoverThreshold up to that floor. Both subscriptions are owned
 * by the private CompositeDisposable and end on Dispose.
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
    public class HoverViewModel : SettingsViewModelBase
    {
        [Obsolete("Only use for design mode support")]
        public HoverViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Advanced),
                new SelbeVioSettings())
        {
        }

        public override bool ShowItem => _showItem.Value;

        private ObservableAsPropertyHelper<bool> _showItem;

        public HoverViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) :
            base(settings)
        {
            Group = SettingsGroup.Advanced;
            Name = "Hover".GetLocalizedValue<string>();
            Icon = MaterialDesignThemes.Wpf.PackIconKind.Cast;
            // ShowItem is true only when the flag is true and the mode is Normal or Advanced.
            _showItem =
                ds.WhenAnyValue(x => x.HoverThreshold)
                    .CombineLatest(cm,
                        (s, m) => (m == ConfigurationViewMode.Normal || m == ConfigurationViewMode.Advanced) &&
                                  s)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .ToProperty(this, vm => vm.ShowItem)
                    .DisposeWith(disposables);

            // Runs on the UI thread for the current MinimumShadow and for each later change. With
            // MinimumShadow 20, a HoverThreshold of 15 is raised to 20 while a threshold of 30
            // stays as it is. This subscription never lowers the threshold.
            SelbeVioSettings.WhenAnyValue(x => x.MinimumShadow)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    HoverMinimum = x;
                    if (SelbeVioSettings.HoverThreshold < HoverMinimum)
                    {
                        SelbeVioSettings.HoverThreshold = HoverMinimum;
                    }
                })
                .DisposeWith(disposables);
        }

        private byte hoverMinimum;

        /// <summary>
        /// Lower bound for the hover threshold, copied from MinimumShadow. The setter raises change
        /// notification only when the value differs.
        /// </summary>
        public byte HoverMinimum
        {
            get => hoverMinimum;
            set => this.RaiseAndSetIfChanged(ref hoverMinimum, value);
        }

        private bool disposed;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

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
