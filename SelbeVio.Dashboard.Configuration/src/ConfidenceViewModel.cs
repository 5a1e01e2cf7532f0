/*
 * Defines the Prediction-group entry for confidence settings, whose visibility combines the
 * device's TouchConfidence support flag with the current configuration view mode. The combined
 * result is moved to the UI thread and held in ShowItem until Dispose releases the subscription.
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
    public class ConfidenceViewModel : SettingsViewModelBase
    {
        [Obsolete("Only use for design mode support")]
        public ConfidenceViewModel() : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Advanced),
            new SelbeVioSettings())
        {
        }

        public override bool ShowItem => _showItem.Value;

        private ObservableAsPropertyHelper<bool> _showItem;

        public ConfidenceViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) :
            base(settings)
        {
            Group = SettingsGroup.Prediction;
            Name = "Confidence".GetLocalizedValue<string>();
            Icon = MaterialDesignThemes.Wpf.PackIconKind.ChipsLightbulb;
            // ShowItem is true only while TouchConfidence is true and the mode is Normal or
            // Advanced, so any other mode hides it. CombineLatest emits nothing until both streams
            // have produced a value, so ShowItem reads false until then.
            _showItem =
                ds.WhenAnyValue(x => x.TouchConfidence)
                    .CombineLatest(cm,
                        (s, m) => (m == ConfigurationViewMode.Normal || m == ConfigurationViewMode.Advanced) &&
                                  s)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .ToProperty(this, x => x.ShowItem)
                    .DisposeWith(disposables);
        }

        private bool disposed;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Repeat calls do nothing once the disposed flag is set.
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
