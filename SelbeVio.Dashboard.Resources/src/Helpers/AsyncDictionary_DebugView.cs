/*
 * Presents an AsyncDictionary to the debugger as an array of key and Task value pairs, copied by
 * ToArray each time the debugger reads it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Helpers
{
    internal class AsyncDictionary_DebugView<TKey, TValue> where TKey : class
    {
        private readonly AsyncDictionary<TKey, TValue> _asyncDictionary;
        internal AsyncDictionary_DebugView(AsyncDictionary<TKey, TValue> asyncDictionary)
        {
            _asyncDictionary = asyncDictionary;
        }

        /// <summary>
        /// RootHidden lists the pairs directly under the object, with no Values node.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal KeyValuePair<TKey, Task<TValue>>[] Values => _asyncDictionary.ToArray();
    }
}
