using System;
using System.Collections.Generic;

namespace SelbeVio.Dashboard.ViewModels.Macros
{
    /// <summary>
    /// List operations the device lists use.
    /// </summary>
    public static class ListMacros
    {
        /// <summary>
        /// Replaces the first item that matches with what create makes of it, or adds what create
        /// makes of the default value when none matches. Returns true when an item was added.
        /// </summary>
        public static bool AddOrUpdate<T>(this IList<T> list, Func<T, bool> match, Func<T, T> create)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                {
                    list[i] = create(list[i]);
                    return false;
                }
            }

            list.Add(create(default(T)));
            return true;
        }
    }
}
