namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Keeps event handlers per source without keeping the handlers' targets alive: each handler
    /// is held as a weak reference to its target plus its method. Entries whose target has been
    /// collected are dropped when the event is next delivered. The state is static per closed
    /// generic type, so AddHandler, RemoveHandler and DeliverEvent must use the same type
    /// arguments.
    /// </summary>
    public class WeakEventManager<TEventSource, TEventHandler, TEventArgs>
        where TEventSource : class
        where TEventHandler : Delegate
        where TEventArgs : EventArgs
    {
        private class Subscription
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        private static readonly ConditionalWeakTable<TEventSource, List<Subscription>> sources =
            new ConditionalWeakTable<TEventSource, List<Subscription>>();

        public static void AddHandler(TEventSource source, TEventHandler handler)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (handler == null)
            {
                return;
            }

            var list = sources.GetOrCreateValue(source);
            lock (list)
            {
                foreach (var d in handler.GetInvocationList())
                {
                    list.Add(new Subscription
                    {
                        Target = d.Target == null ? null : new WeakReference(d.Target),
                        Method = d.Method
                    });
                }
            }
        }

        /// <summary>
        /// Removes one registration of each delegate in the handler, as the += / -= pair does.
        /// </summary>
        public static void RemoveHandler(TEventSource source, TEventHandler handler)
        {
            if (source == null || handler == null || !sources.TryGetValue(source, out var list))
            {
                return;
            }

            lock (list)
            {
                foreach (var d in handler.GetInvocationList())
                {
                    var index = list.FindIndex(s => s.Method == d.Method &&
                        (s.Target == null ? d.Target == null : ReferenceEquals(s.Target.Target, d.Target)));
                    if (index >= 0)
                    {
                        list.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Calls each live handler with the source as sender, in the order they were added.
        /// </summary>
        public static void DeliverEvent(TEventSource source, TEventArgs args)
        {
            if (source == null || !sources.TryGetValue(source, out var list))
            {
                return;
            }

            var calls = new List<(object Target, MethodInfo Method)>();
            lock (list)
            {
                list.RemoveAll(s => s.Target != null && !s.Target.IsAlive);
                foreach (var s in list)
                {
                    var target = s.Target?.Target;
                    if (s.Target == null || target != null)
                    {
                        calls.Add((target, s.Method));
                    }
                }
            }

            foreach (var call in calls)
            {
                try
                {
                    call.Method.Invoke(call.Target, new object[] { source, args });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
