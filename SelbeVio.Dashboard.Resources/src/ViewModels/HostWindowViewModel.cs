/*
 * Defines the event argument types and weak event managers for the close, activate and focus
 * requests that HostWindowViewModel sends to its view. The argument constructors are internal, so
 * only this assembly can create them.
 */
using ReactiveUI;
using System;
using System.Reactive.Linq;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class CloseRequestEventArgs : EventArgs
    {
        internal CloseRequestEventArgs(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; private set; }
    }

    public class FocusRequestEventArgs : EventArgs
    {
        internal FocusRequestEventArgs(string focusProperty)
        {
            FocusProperty = focusProperty;
        }

        public string FocusProperty { get; private set; }
    }

    /// <summary>
    /// Each manager only closes the generic WeakEventManager over HostWindowViewModel with its
    /// handler and argument types, and adds no members of its own.
    /// </summary>
    class CloseRequestEventManager : WeakEventManager<HostWindowViewModel, EventHandler<CloseRequestEventArgs>, CloseRequestEventArgs>
    {
    }

    class ActivateRequestEventManager : WeakEventManager<HostWindowViewModel, EventHandler<EventArgs>, EventArgs>
    {
    }

    class FocusRequestEventManager : WeakEventManager<HostWindowViewModel, EventHandler<FocusRequestEventArgs>, FocusRequestEventArgs>
    {
    }
}
