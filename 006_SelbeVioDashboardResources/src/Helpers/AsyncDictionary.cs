namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Dictionary of values made asynchronously by a factory. The first request for a key starts
    /// the factory and stores its task; every later request for that key gets the same task, so
    /// the factory runs once per key however many callers ask at the same time.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(AsyncDictionary_DebugView<,>))]
    public class AsyncDictionary<TKey, TValue> where TKey : class
    {
        private readonly Func<TKey, Task<TValue>> factory;
        private readonly Dictionary<TKey, Task<TValue>> entries;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public AsyncDictionary(Func<TKey, Task<TValue>> factory)
            : this(factory, EqualityComparer<TKey>.Default)
        {
        }

        public AsyncDictionary(Func<TKey, Task<TValue>> factory, IEqualityComparer<TKey> comparer)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.entries = new Dictionary<TKey, Task<TValue>>(comparer ?? EqualityComparer<TKey>.Default);
        }

        public int Count
        {
            get
            {
                gate.Wait();
                try
                {
                    return entries.Count;
                }
                finally
                {
                    gate.Release();
                }
            }
        }

        /// <summary>
        /// A factory task that faults is removed again, so the next request for the key retries.
        /// </summary>
        public async Task<TValue> GetOrAddAsync(TKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            Task<TValue> task;
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!entries.TryGetValue(key, out task))
                {
                    task = factory(key);
                    entries.Add(key, task);
                }
            }
            finally
            {
                gate.Release();
            }

            try
            {
                return await task.ConfigureAwait(false);
            }
            catch
            {
                await RemoveAsync(key, task).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Same as GetOrAddAsync: the value is made when the key has none yet.
        /// </summary>
        public Task<TValue> GetAsync(TKey key)
        {
            return GetOrAddAsync(key);
        }

        public async Task<bool> ContainsKeyAsync(TKey key)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                return entries.ContainsKey(key);
            }
            finally
            {
                gate.Release();
            }
        }

        public async Task ClearAsync()
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                entries.Clear();
            }
            finally
            {
                gate.Release();
            }
        }

        public KeyValuePair<TKey, Task<TValue>>[] ToArray()
        {
            gate.Wait();
            try
            {
                return entries.ToArray();
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task RemoveAsync(TKey key, Task<TValue> task)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (entries.TryGetValue(key, out var current) && current == task)
                {
                    entries.Remove(key);
                }
            }
            finally
            {
                gate.Release();
            }
        }
    }
}
