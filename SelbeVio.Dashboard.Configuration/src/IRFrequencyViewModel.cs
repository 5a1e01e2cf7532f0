/*
 * Shows the IR options item in the pen settings group only when the view mode is DisplayAll or
 * DisplayWantOnly and the device supports object reports IRFrequency as true. That result becomes
 * ShowItem on the UI thread, and Dispose releases the subscription.
 */
using System;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using DC = SelbeVio.Dashboard.Core.Helpers.LocalizationProviderHelper;
using MD = MaterialDesignThemes.Wpf;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class IRFrequencyViewModel : Core.ViewModels.SettingsViewModelBase
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly ObservableAsPropertyHelper<bool> showItem;
        private bool disposed;
        
        public override bool ShowItem => showItem.Value;

        /// <summary>
        /// Return emits DisplayAll once; CombineLatest keeps it, so ShowItem then tracks
        /// IRFrequency alone.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public IRFrequencyViewModel()
            :this(new DeviceSupports(true), System.Reactive.Linq.Observable.Return(ConfigurationViewMode.DisplayAll), new SelbeVioSettings())
        {
        }

        public IRFrequencyViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            :base(settings)
        {
            Group = SettingsGroup.Pen;
            Name = DC.GetLocalizedValue<string>("IrOptions");
            Icon = MD.PackIconKind.WaveformIr;

            // Emits once both inputs have a value. For example, DisplayAll with IRFrequency false
            // gives false, and any mode other than the two listed gives false.
            var displayRule =
                    cm.CombineLatest(ds.WhenAnyValue(x => x.IRFrequency),
                        (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);            
            
            // ObserveOn delivers updates on the UI thread; ShowItem reads false until the first
            // one arrives.
            displayRule
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem)
                .DisposeWith(disposables);            
        }
        protected override void Dispose(bool disposing)
        {
            // Only the first call with disposing true stops ShowItem from updating; later calls do
            // nothing.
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
