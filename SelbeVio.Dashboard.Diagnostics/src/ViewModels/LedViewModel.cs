/*
 * Holds the live readings and visibility status of one LED and turns them into UI state. Status
 * and the currently selected LED id are combined into StatusBrush, and selection overrides every
 * status color. Chart points for min, max and value are built lazily on first access. After that
 * they follow Min, Max, Value and StatusBrush through property change notifications. SelectLed
 * publishes a LedSelectedEvent with the id and instance id on the global message bus.
 */
using LiveCharts;
using Microsoft.Win32;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Models;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class LedViewModel : ReactiveObject, IDisposable
    {
        private int id;
        private int val;
        private int min;
        private int max;
        private bool visibility;
        private bool groupVisibility;
        private LedVisibilityStatus status;
        private readonly ObservableAsPropertyHelper<Brush> statusBrush;
        private Guid instanceId = Guid.Empty;

        /// <summary>
        /// Created on first read of MinPoint, MaxPoint or ValuePoint, so LEDs whose points are
        /// never read create no chart points or subscriptions.
        /// </summary>
        private Lazy<LedChartPoint> minPoint;
        private Lazy<LedChartPoint> maxPoint;
        private Lazy<LedChartPoint> valuePoint;

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        public LedViewModel(int id, IObservable<int> selectedLedObs, Brush brushSelected, Brush brushGood, Brush brushNeutral, Brush brushBad,
            Guid instanceId)
        {
            Id = id;
            InstanceId = instanceId;
            // Id and InstanceId are read when the command runs, so the message carries their
            // current values.
            SelectLed = ReactiveCommand.Create(() => { MessageBus.Current.SendMessage(new LedSelectedEvent(Id, InstanceId)); })
                .DisposeWith(disposables);

            // CombineLatest emits only after both inputs have produced a value. Status emits its
            // current value at once, but StatusBrush stays null until selectedLedObs emits.
            this.WhenAnyValue(lvm => lvm.Status)
                .CombineLatest(selectedLedObs, (status, selectedLed) =>
                {
                    // Selection wins over status: with selected id 7, LED 7 gets brushSelected
                    // even if its status is TooFar.
                    if (selectedLed == Id) return brushSelected;
                    // Good and Overlap use the good brush; collisions and distance errors use the
                    // bad brush; not enabled or disabled use the neutral brush; occluded or hidden
                    // use fixed gray; any other status is transparent.
                    switch (status)
                    {
                        case LedVisibilityStatus.Good:
                        case LedVisibilityStatus.Overlap:
                            return brushGood;
                        case LedVisibilityStatus.CollisionX:
                        case LedVisibilityStatus.CollisionY:
                        case LedVisibilityStatus.CollisionZ:
                        case LedVisibilityStatus.TooClose:
                        case LedVisibilityStatus.TooFar:
                            return brushBad;
                        case LedVisibilityStatus.NotEnabled:
                        case LedVisibilityStatus.Disabled:
                            return brushNeutral;
                        case LedVisibilityStatus.Occluded:
                        case LedVisibilityStatus.Hidden:
                            return Brushes.Gray;
                        default:
                            return Brushes.Transparent;
                    }
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, lvm => lvm.StatusBrush, out statusBrush)
                .DisposeWith(disposables);

            // Each point subscribes to this view model's property when it is created, so later Min
            // or Max changes move the point.
            minPoint = new Lazy<LedChartPoint>(() => new LedChartPoint(Id, this.WhenAnyValue(vm => vm.Min)));
            maxPoint = new Lazy<LedChartPoint>(() => new LedChartPoint(Id, this.WhenAnyValue(vm => vm.Max)));
            // The value point's fill follows StatusBrush, so status and selection colors also show
            // on the chart.
            valuePoint = new Lazy<LedChartPoint>(() => new LedChartPoint(Id, this.WhenAnyValue(vm => vm.Value), this.WhenAnyValue(vm => vm.StatusBrush)));
        }

        public int Id
        {
            get => id;
            // Changing Id does not move chart points that already exist, because their X was fixed
            // from Id when they were created. The brush comparison and SelectLed use the current
            // Id.
            set => this.RaiseAndSetIfChanged(ref id, value);
        }

        public int Value
        {
            get => val;
            set => this.RaiseAndSetIfChanged(ref val, value);
        }

        public int Min
        {
            get => min;
            set => this.RaiseAndSetIfChanged(ref min, value);
        }

        public int Max
        {
            get => max;
            set => this.RaiseAndSetIfChanged(ref max, value);
        }

        public bool Visibility
        {
            get => visibility;
            set => this.RaiseAndSetIfChanged(ref visibility, value);
        }

        public bool GroupVisibility
        {
            get => groupVisibility;
            set => this.RaiseAndSetIfChanged(ref groupVisibility, value);
        }

        public LedVisibilityStatus Status
        {
            get => status;
            set => this.RaiseAndSetIfChanged(ref status, value);
        }

        public Guid InstanceId 
        {
            get => instanceId;
            set => this.RaiseAndSetIfChanged(ref instanceId, value);
        }

        public Brush StatusBrush => statusBrush.Value;

        public LedChartPoint MinPoint => minPoint.Value;
        public LedChartPoint MaxPoint => maxPoint.Value;

        public LedChartPoint ValuePoint => valuePoint.Value;

        public ReactiveCommand<Unit, Unit> SelectLed { get; protected set; }

        /// <summary>
        /// Releases the command and the brush subscription; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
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

        public void Dispose()
        {
            Dispose(true);
        }

        private bool disposed;
    }
}
