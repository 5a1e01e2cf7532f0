// Stand-in for the System.Windows.Interactivity library: only the members this program uses.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A collection of attached objects that attaches each item to the collection's element, also
    /// items added later, and detaches removed items.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> snapshot = new List<T>();
        private DependencyObject associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject))
            {
                return;
            }

            if (associatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to an element.");
            }

            associatedObject = dependencyObject;
            foreach (var item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (var item in this)
            {
                item.Detach();
            }

            associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset gives no old items, so removals are found against the last snapshot.
            foreach (var old in snapshot)
            {
                if (!Contains(old))
                {
                    old.Detach();
                }
            }

            foreach (var item in this)
            {
                // Nothing here refuses an item added twice, whereas the library's collection
                // throws InvalidOperationException on a duplicate item.
                if (associatedObject != null && !snapshot.Contains(item))
                {
                    item.Attach(associatedObject);
                }
            }

            snapshot.Clear();
            snapshot.AddRange(this);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }
}
