// Stand-in for ReactiveUI's older API, which ReactiveUI 20 dropped.
// It uses no WPF type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    /// <summary>
    /// A list that reports its changes: CollectionChanged and PropertyChanged (Count, Item[]) for
    /// bindings, CountChanged with the new count, and, while ChangeTrackingEnabled, ItemChanged
    /// for each property change of an item. AddRange and RemoveAll of several items report one
    /// reset.
    /// </summary>
    public class ReactiveList<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Only CountChanged and ItemChanged are offered as observables here, whereas ReactiveUI's
        /// ReactiveList also has Changing, Changed, ItemChanging, CountChanging, BeforeItemsAdded,
        /// ItemsAdded, BeforeItemsRemoved, ItemsRemoved and IsEmptyChanged. It also keeps
        /// notification suppression private, with no SuppressChangeNotifications for callers.
        /// </summary>
        private readonly Subject<int> countChanged = new Subject<int>();
        private readonly Subject<IReactivePropertyChangedEventArgs<T>> itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();
        private readonly Dictionary<object, int> trackedItems = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        private bool changeTrackingEnabled;
        private bool suppressNotifications;

        public ReactiveList()
        {
        }

        public ReactiveList(IEnumerable<T> initialContents)
        {
            if (initialContents != null)
            {
                foreach (var item in initialContents)
                {
                    Items.Add(item);
                }
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The new count, after each change that alters it.</summary>
        public IObservable<int> CountChanged => countChanged;

        /// <summary>A property change of an item; only while ChangeTrackingEnabled.</summary>
        public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged => itemChanged;

        public bool ChangeTrackingEnabled
        {
            get => changeTrackingEnabled;
            set
            {
                if (value == changeTrackingEnabled)
                {
                    return;
                }

                changeTrackingEnabled = value;
                foreach (var item in Items)
                {
                    if (value)
                    {
                        Track(item);
                    }
                    else
                    {
                        Untrack(item);
                    }
                }
            }
        }

        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            var items = new List<T>(collection);
            if (items.Count == 1)
            {
                Add(items[0]);
                return;
            }

            if (items.Count == 0)
            {
                return;
            }

            RunAsOneReset(() =>
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            });
        }

        /// <summary>Removes every item that matches; returns how many were removed.</summary>
        public int RemoveAll(Predicate<T> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            var indexes = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                if (match(this[i]))
                {
                    indexes.Add(i);
                }
            }

            if (indexes.Count == 1)
            {
                RemoveAt(indexes[0]);
            }
            else if (indexes.Count > 1)
            {
                RunAsOneReset(() =>
                {
                    for (int i = indexes.Count - 1; i >= 0; i--)
                    {
                        RemoveAt(indexes[i]);
                    }
                });
            }

            return indexes.Count;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Track(item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index), true);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Untrack(item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index), true);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Untrack(old);
            Track(item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index), false);
        }

        protected override void ClearItems()
        {
            foreach (var item in Items)
            {
                Untrack(item);
            }

            bool hadItems = Count > 0;
            base.ClearItems();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), hadItems);
        }

        private void RunAsOneReset(Action change)
        {
            int before = Count;
            suppressNotifications = true;
            try
            {
                change();
            }
            finally
            {
                suppressNotifications = false;
                OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), Count != before);
            }
        }

        private void OnChanged(NotifyCollectionChangedEventArgs args, bool countChangedNow)
        {
            if (suppressNotifications)
            {
                return;
            }

            if (countChangedNow)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            CollectionChanged?.Invoke(this, args);

            if (countChangedNow)
            {
                countChanged.OnNext(Count);
            }
        }

        private void Track(T item)
        {
            if (!changeTrackingEnabled || !(item is INotifyPropertyChanged npc))
            {
                return;
            }

            trackedItems.TryGetValue(npc, out int refCount);
            if (refCount == 0)
            {
                npc.PropertyChanged += OnItemPropertyChanged;
            }

            trackedItems[npc] = refCount + 1;
        }

        private void Untrack(T item)
        {
            if (!(item is INotifyPropertyChanged npc) || !trackedItems.TryGetValue(npc, out int refCount))
            {
                return;
            }

            if (refCount == 1)
            {
                npc.PropertyChanged -= OnItemPropertyChanged;
                trackedItems.Remove(npc);
            }
            else
            {
                trackedItems[npc] = refCount - 1;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>((T)sender, e.PropertyName));
        }
    }
}
