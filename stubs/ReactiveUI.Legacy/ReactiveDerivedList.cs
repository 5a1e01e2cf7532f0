// Stand-in for ReactiveUI's older API, which ReactiveUI 20 dropped.
// It uses no WPF type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    /// <summary>
    /// A read-only list kept in step with a source collection; dispose it to stop following the
    /// source.
    /// </summary>
    public interface IReactiveDerivedList<T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        /// <summary>The new count, after each change that alters it.</summary>
        IObservable<int> CountChanged { get; }
    }

    public static class ReactiveDerivedCollectionMixins
    {
        /// <summary>
        /// A live list of selector(item) for the source items that pass filter (all when null),
        /// in source order or sorted by orderer (a stable sort). It follows the source's
        /// collection changes and, for a ReactiveList with ChangeTrackingEnabled, its item
        /// changes, which re-run filter and orderer. With a scheduler the updates run on it;
        /// the first contents are filled at once.
        /// </summary>
        public static IReactiveDerivedList<TNew> CreateDerivedCollection<T, TNew>(
            this IEnumerable<T> source,
            Func<T, TNew> selector,
            Func<T, bool> filter = null,
            Func<TNew, TNew, int> orderer = null,
            IScheduler scheduler = null)
        {
            return new ReactiveDerivedList<T, TNew>(source, selector, filter, orderer, scheduler);
        }

        /// <summary>
        /// As above, and each value of signalReset also re-runs filter and orderer.
        /// </summary>
        public static IReactiveDerivedList<TNew> CreateDerivedCollection<T, TNew, TDontCare>(
            this IEnumerable<T> source,
            Func<T, TNew> selector,
            Func<T, bool> filter,
            Func<TNew, TNew, int> orderer,
            IObservable<TDontCare> signalReset,
            IScheduler scheduler = null)
        {
            var list = new ReactiveDerivedList<T, TNew>(source, selector, filter, orderer, scheduler);
            list.FollowReset(signalReset);
            return list;
        }
    }

    /// <summary>
    /// This is a plain read-only list, unlike ReactiveUI's ReactiveDerivedCollection, which derives
    /// from ReactiveList. So beyond CollectionChanged, PropertyChanged and CountChanged it offers
    /// none of that class's observables.
    /// </summary>
    internal sealed class ReactiveDerivedList<T, TNew> : IReactiveDerivedList<TNew>, IList
    {
        private sealed class Entry
        {
            public Entry(T source, TNew value)
            {
                Source = source;
                Value = value;
            }

            public T Source { get; }

            public TNew Value { get; }
        }

        private readonly IEnumerable<T> source;
        private readonly Func<T, TNew> selector;
        private readonly Func<T, bool> filter;
        private readonly IComparer<TNew> comparer;
        private readonly IScheduler scheduler;
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Subject<int> countChanged = new Subject<int>();
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private readonly object gate = new object();
        private bool refreshPending;
        private bool disposed;

        public ReactiveDerivedList(IEnumerable<T> source, Func<T, TNew> selector, Func<T, bool> filter, Func<TNew, TNew, int> orderer, IScheduler scheduler)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
            this.selector = selector ?? throw new ArgumentNullException(nameof(selector));
            this.filter = filter;
            comparer = orderer == null ? null : Comparer<TNew>.Create((x, y) => orderer(x, y));
            this.scheduler = scheduler;

            if (source is INotifyCollectionChanged incc)
            {
                incc.CollectionChanged += OnSourceChanged;
                subscriptions.Add(Disposable.Create(() => incc.CollectionChanged -= OnSourceChanged));
            }

            if (source is ReactiveList<T> reactiveList)
            {
                subscriptions.Add(reactiveList.ItemChanged.Subscribe(_ => OnSourceChanged(this, EventArgs.Empty)));
            }

            Refresh();
        }

        public void FollowReset<TDontCare>(IObservable<TDontCare> signalReset)
        {
            subscriptions.Add(signalReset.Subscribe(_ => OnSourceChanged(this, EventArgs.Empty)));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<int> CountChanged => countChanged;

        public int Count => entries.Count;

        public TNew this[int index] => entries[index].Value;

        bool IList.IsFixedSize => false;

        bool IList.IsReadOnly => true;

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => gate;

        object IList.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException("A derived list is read-only.");
        }

        public IEnumerator<TNew> GetEnumerator()
        {
            return entries.Select(e => e.Value).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        bool IList.Contains(object value) => ((IList)this).IndexOf(value) >= 0;

        int IList.IndexOf(object value)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (Equals(entries[i].Value, value))
                {
                    return i;
                }
            }

            return -1;
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (var entry in entries)
            {
                array.SetValue(entry.Value, index++);
            }
        }

        int IList.Add(object value) => throw new NotSupportedException("A derived list is read-only.");

        void IList.Clear() => throw new NotSupportedException("A derived list is read-only.");

        void IList.Insert(int index, object value) => throw new NotSupportedException("A derived list is read-only.");

        void IList.Remove(object value) => throw new NotSupportedException("A derived list is read-only.");

        void IList.RemoveAt(int index) => throw new NotSupportedException("A derived list is read-only.");

        public void Dispose()
        {
            disposed = true;
            subscriptions.Dispose();
            countChanged.OnCompleted();
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            if (scheduler == null)
            {
                Refresh();
                return;
            }

            // Several source changes before the scheduler runs are taken in one refresh.
            lock (gate)
            {
                if (refreshPending)
                {
                    return;
                }

                refreshPending = true;
            }

            scheduler.Schedule(() =>
            {
                lock (gate)
                {
                    refreshPending = false;
                }

                Refresh();
            });
        }

        /// <summary>
        /// Computes the wanted contents from the source and brings the list to them by single
        /// removes, moves and inserts. Items kept from before keep their selected value.
        /// </summary>
        private void Refresh()
        {
            if (disposed)
            {
                return;
            }

            var pool = new List<Entry>(entries);
            var wanted = new List<Entry>();
            foreach (var item in source.ToList())
            {
                if (filter != null && !filter(item))
                {
                    continue;
                }

                int found = pool.FindIndex(entry => EqualityComparer<T>.Default.Equals(entry.Source, item));
                if (found >= 0)
                {
                    wanted.Add(pool[found]);
                    pool.RemoveAt(found);
                }
                else
                {
                    wanted.Add(new Entry(item, selector(item)));
                }
            }

            if (comparer != null)
            {
                wanted = wanted.OrderBy(entry => entry.Value, comparer).ToList();
            }

            int countBefore = entries.Count;
            bool changed = false;
            var kept = new HashSet<Entry>(wanted);

            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (!kept.Contains(entries[i]))
                {
                    var removed = entries[i];
                    entries.RemoveAt(i);
                    changed = true;
                    Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed.Value, i));
                }
            }

            for (int i = 0; i < wanted.Count; i++)
            {
                if (i < entries.Count && ReferenceEquals(entries[i], wanted[i]))
                {
                    continue;
                }

                int from = entries.IndexOf(wanted[i], i);
                changed = true;
                if (from >= 0)
                {
                    entries.RemoveAt(from);
                    entries.Insert(i, wanted[i]);
                    Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, wanted[i].Value, i, from));
                }
                else
                {
                    entries.Insert(i, wanted[i]);
                    Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, wanted[i].Value, i));
                }
            }

            if (entries.Count != countBefore)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            }

            if (changed)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }

            if (entries.Count != countBefore)
            {
                countChanged.OnNext(entries.Count);
            }
        }

        private void Raise(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }
    }
}
