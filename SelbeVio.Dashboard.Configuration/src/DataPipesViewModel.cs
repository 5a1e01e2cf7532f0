/*
 * Exposes which data-pipe options of the pen settings page should be visible, plus whether the
 * page item as a whole is shown. The constructor pairs the view-mode stream with each pipe or data
 * support flag on the device supports object. Each pair gives a visibility stream, and each stream
 * becomes a read-only property updated on the UI thread. The six streams are also OR-ed into
 * ShowItem. All subscriptions live in one composite disposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using DC = SelbeVio.Dashboard.Core.Helpers.LocalizationProviderHelper;
using MD = MaterialDesignThemes.Wpf;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class DataPipesViewModel : Core.ViewModels.SettingsViewModelBase
    {
        /// <summary>
        /// Each helper holds the last value its stream delivered on the main thread; until that
        /// first delivery its Value reads false.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showWindowsTouchPipeEnable;
        private readonly ObservableAsPropertyHelper<bool> showWindowsTouchDataEnable;
        private readonly ObservableAsPropertyHelper<bool> showMousePipeEnable;
        private readonly ObservableAsPropertyHelper<bool> showMouseDataEnable;
        private readonly ObservableAsPropertyHelper<bool> showSelbeVioTouchPipeEnable;
        private readonly ObservableAsPropertyHelper<bool> showSelbeVioTouchDataEnable;
        /// <summary>
        /// Owns all seven ToProperty subscriptions, so disposing it stops every Show property from
        /// updating.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly ObservableAsPropertyHelper<bool> showItem;
        private bool disposed;

        public bool ShowWindowsTouchPipeEnable => showWindowsTouchPipeEnable.Value;

        public bool ShowWindowsTouchDataEnable => showWindowsTouchDataEnable.Value;

        public bool ShowMousePipeEnable => showMousePipeEnable.Value;

        public bool ShowMouseDataEnable => showMouseDataEnable.Value;

        public bool ShowSelbeVioTouchPipeEnable => showSelbeVioTouchPipeEnable.Value;

        public bool ShowSelbeVioTouchDataEnable => showSelbeVioTouchDataEnable.Value;

        public override bool ShowItem => showItem.Value;

        /// <summary>
        /// Observable.Return emits DisplayAll once and completes; CombineLatest keeps that last
        /// mode, so afterwards visibility follows only the support flags.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public DataPipesViewModel()
            :this(new DeviceSupports(true), System.Reactive.Linq.Observable.Return(ConfigurationViewMode.DisplayAll), new SelbeVioSettings())
        {
        }

        public DataPipesViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            :base(settings)
        {
            Group = SettingsGroup.Pen;
            Name = DC.GetLocalizedValue<string>("DataPipes");
            Icon = MD.PackIconKind.ChartLine;

            // CombineLatest emits nothing until both cm and the flag have produced a value, and
            // WhenAnyValue supplies the flag's current value at subscription. For example, mode
            // DisplayWantOnly with WindowsTouchPipeEnable true gives true; any other mode gives
            // false whatever the flag.
            var wtpEnable =
                cm.CombineLatest(ds.WhenAnyValue(x => x.WindowsTouchPipeEnable),
                    (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);

            var wtdEnable =
                cm.CombineLatest(ds.WhenAnyValue(x => x.WindowsTouchDataEnable),
                    (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);

            var mpEnable =
                cm.CombineLatest(ds.WhenAnyValue(x => x.MousePipeEnable),
                    (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);

            var mdEnable =
                cm.CombineLatest(ds.WhenAnyValue(x => x.MouseDataEnable),
                    (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);

            var sstpEnable =
                cm.CombineLatest(ds.WhenAnyValue(x => x.SelbeVioTouchPipeEnable),
                    (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);

            var sstdEnable =
                cm.CombineLatest(ds.WhenAnyValue(x => x.SelbeVioTouchDataEnable),
                    (m, s) => (m == ConfigurationViewMode.DisplayAll || m == ConfigurationViewMode.DisplayWantOnly) && s);

            // ObserveOn moves each value onto RxApp.MainThreadScheduler before the property
            // changes, so bound WPF controls are notified on the UI thread even when the mode or
            // flag changes elsewhere.
            wtpEnable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowWindowsTouchPipeEnable, out showWindowsTouchPipeEnable)
                .DisposeWith(disposables);

            wtdEnable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowWindowsTouchDataEnable, out showWindowsTouchDataEnable)
                .DisposeWith(disposables);            
            
            mpEnable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMousePipeEnable, out showMousePipeEnable)
                .DisposeWith(disposables);

            mdEnable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMouseDataEnable, out showMouseDataEnable)
                .DisposeWith(disposables);            
            
            sstpEnable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowSelbeVioTouchPipeEnable, out showSelbeVioTouchPipeEnable)
                .DisposeWith(disposables);

            sstdEnable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowSelbeVioTouchDataEnable, out showSelbeVioTouchDataEnable)
                .DisposeWith(disposables);

            // These rule streams are cold, so this combination subscribes to cm and the six flags
            // again, apart from the per-option properties. It emits only after all six have
            // produced a value. Example: only MouseDataEnable true in DisplayAll mode gives
            // false,false,false,true,false,false, so ShowItem is true.
            wtpEnable.CombineLatest(wtdEnable, mpEnable, mdEnable, sstpEnable, sstdEnable,
                    (s1, s2, s3, s4, s5, s6) =>
                        s1 || s2 || s3 || s4 || s5 || s6)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem)
                .DisposeWith(disposables);
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops after the first.
            if (!disposed)
            {
                // Subscriptions are released only on the explicit dispose path, not when disposing
                // is false.
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }
    }
}
