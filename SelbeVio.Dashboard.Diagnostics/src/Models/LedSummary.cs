/*
 * Holds three counters (good, neutral, bad) and the brush paired with each. Setting any of them
 * raises a ReactiveUI change notification, so bound views refresh. The brushes come from the
 * constructor and can change only through private setters. Dispose releases the internal
 * CompositeDisposable once, guarded by a flag.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using System;
using System.Reactive.Disposables;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Diagnostics.Models
{
    public class LedSummary : ReactiveObject, IDisposable
    {
        private int good;
        private int neutral;
        private int bad;
        private Brush goodBrush;
        private Brush neutralBrush;
        private Brush badBrush;

        private CompositeDisposable disposables = new CompositeDisposable();

        private bool disposed;

        /// <summary>
        /// Brushes are written straight into the backing fields, so no change notification is
        /// raised for the initial values.
        /// </summary>
        public LedSummary(Brush brushGood, Brush brushNeutral, Brush brushBad)
        {
            goodBrush = brushGood;
            neutralBrush = brushNeutral;
            badBrush = brushBad;
        }

        public int Good
        {
            get => good;
            set => this.RaiseAndSetIfChanged(ref good, value);
        }

        public int Neutral
        {
            get => neutral;
            set => this.RaiseAndSetIfChanged(ref neutral, value);
        }

        public int Bad
        {
            get => bad;
            set => this.RaiseAndSetIfChanged(ref bad, value);
        }

        public Brush GoodBrush
        {
            get => goodBrush;
            private set => this.RaiseAndSetIfChanged(ref goodBrush, value);
        }

        public Brush NeutralBrush
        {
            get => neutralBrush;
            private set => this.RaiseAndSetIfChanged(ref neutralBrush, value);
        }

        public Brush BadBrush
        {
            get => badBrush;
            private set => this.RaiseAndSetIfChanged(ref badBrush, value);
        }

        /// <summary>
        /// Repeat calls do nothing because of the disposed flag. When disposing is false, only the
        /// flag is set.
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
    }
}
