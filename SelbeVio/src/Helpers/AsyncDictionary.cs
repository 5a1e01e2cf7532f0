using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeVio
{
    /// <summary>
    /// A dictionary whose values are created asynchronously by a factory, once per key: callers
    /// asking for the same key while its value is being created share the same task.
    /// </summary>
    public class AsyncDictionary<TKey, TValue> where TKey : class
    {
        private readonly Func<TKey, Task<TValue>> factory;
        private readonly Dictionary<TKey, Task<TValue>> entries;

        public AsyncDictionary(Func<TKey, Task<TValue>> factory)
            : this(factory, EqualityComparer<TKey>.Default)
        {
        }

        public AsyncDictionary(Func<TKey, Task<TValue>> factory, IEqualityComparer<TKey> comparer)
        {
            this.factory = factory;
            this.entries = new Dictionary<TKey, Task<TValue>>(comparer);
        }

        public int Count
        {
            get { lock (entries) { return entries.Count; } }
        }

        /// <summary>
        /// The value for key, created by the factory if the key is new. A factory that fails
        /// leaves no entry behind, so the next call tries again.
        /// </summary>
        public async Task<TValue> GetOrAddAsync(TKey key)
        {
            Task<TValue> task;
            lock (entries)
            {
                if (!entries.TryGetValue(key, out task))
                {
                    task = factory(key);
                    entries.Add(key, task);
                }
            }

            try
            {
                return await task;
            }
            catch
            {
                lock (entries)
                {
                    if (entries.TryGetValue(key, out var current) && current == task)
                    {
                        entries.Remove(key);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// The value for key, or the default when the key was never added.
        /// </summary>
        public async Task<TValue> GetAsync(TKey key)
        {
            Task<TValue> task;
            lock (entries)
            {
                if (!entries.TryGetValue(key, out task))
                {
                    return default(TValue);
                }
            }
            return await task;
        }

        public Task<bool> RemoveAsync(TKey key)
        {
            lock (entries)
            {
                return Task.FromResult(entries.Remove(key));
            }
        }

        public Task ClearAsync()
        {
            lock (entries)
            {
                entries.Clear();
            }
            return Task.CompletedTask;
        }

        public KeyValuePair<TKey, Task<TValue>>[] ToArray()
        {
            lock (entries)
            {
                return entries.ToArray();
            }
        }
    }
}
