/*
 * A chart point for one LED: X is the LED id, while Y and Fill follow observables and are moved
 * onto the UI thread. The two-argument constructor uses a fixed transparent fill. Both
 * subscriptions live in a CompositeDisposable that Dispose releases.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class LedChartPoint : ReactiveObject, IDisposable
    {
        private readonly ObservableAsPropertyHelper<double> y;
        private readonly ObservableAsPropertyHelper<Brush> fill;
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Observable.Return emits once, so Fill becomes transparent and never changes.
        /// </summary>
        public LedChartPoint(int id, IObservable<int> valueObs) : this(id, valueObs, Observable.Return(Brushes.Transparent))
        {
        }

        public LedChartPoint(int id, IObservable<int> valueObs, IObservable<Brush> fillObs)
        {
            X = id;
            // Integer readings are widened to double for the chart; Y reads 0 until the first
            // value reaches the UI thread.
            valueObs.Select(v => (double)v)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, p => p.Y, out y)
                .DisposeWith(disposables);

            // Fill is null until the fill observable's first value is observed on the UI thread.
            fillObs.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, p => p.Fill, out fill)
                .DisposeWith(disposables);
        }

        public double X { get; private set; }
        public double Y => y.Value;

        public Brush Fill => fill.Value;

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
