namespace SelbeVio.Dashboard.Resources.Services
{
    using ReactiveUI;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Reactive;
    using System.Windows.Controls;
    using SelbeVio.Dashboard.Resources.Helpers;
    using SelbeVio.Dashboard.Resources.ViewModels;

    /// <summary>
    /// Window ViewModel
    /// </summary>
    /// <seealso cref="ReactiveUI.ReactiveObject" />
    /// <seealso cref="System.IDisposable" />
    public class HostWindowViewModel : ReactiveObject, IDisposable
    {
        #region Constructors & Finalizers

        /// <summary>
        /// Initializes a new instance of the <see cref="HostWindowViewModel"/> class.
        /// </summary>
        public HostWindowViewModel()
        {
        }

        #endregion


        #region Event Handler: Operations

            #region Data

            /// <summary>
            /// Event is raised to request the window/view to activate
            /// </summary>
            public event EventHandler<EventArgs> ActivateRequested
            {
                // Handlers are kept by WeakEventManager against this instance, not in a delegate
                // field. Each closed generic type has its own static state, so add, remove and
                // DeliverEvent must use the same three type arguments or the handlers will never
                // be reached.
                add { WeakEventManager<HostWindowViewModel, EventHandler<EventArgs>, EventArgs>.AddHandler(this, value); }
                remove { WeakEventManager<HostWindowViewModel, EventHandler<EventArgs>, EventArgs>.RemoveHandler(this, value); }
            }

            /// <summary>
            /// Event is raised when the window/view should close
            /// </summary>
            public event EventHandler<CloseRequestEventArgs> CloseRequested
            {
                add { WeakEventManager<HostWindowViewModel, EventHandler<CloseRequestEventArgs>, CloseRequestEventArgs>.AddHandler(this, value); }
                remove { WeakEventManager<HostWindowViewModel, EventHandler<CloseRequestEventArgs>, CloseRequestEventArgs>.RemoveHandler(this, value); }
            }

            /// <summary>
            /// Event is raised when a specified properties associated UI element should attempt to gain focus. By default they will only be focused if enabled and visible.
            /// </summary>
            public event EventHandler<FocusRequestEventArgs> FocusRequested
            {
                add { WeakEventManager<HostWindowViewModel, EventHandler<FocusRequestEventArgs>, FocusRequestEventArgs>.AddHandler(this, value); }
                remove { WeakEventManager<HostWindowViewModel, EventHandler<FocusRequestEventArgs>, FocusRequestEventArgs>.RemoveHandler(this, value); }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Used to trigger the <see cref="ActivateRequested"/> event 
            /// </summary>
            public void RaiseActivateRequest()
            {
                // Delivery goes through UIThreadHelper.Run so that window handlers run on the UI
                // thread, whichever thread raised the request.
                UIThreadHelper.Run(() =>
                {
                    WeakEventManager<HostWindowViewModel, EventHandler<EventArgs>, EventArgs>.DeliverEvent(this, new EventArgs());
                });
            }

            /// <summary>
            /// Used to trigger the <see cref="CloseRequested"/> event without notifying the view/window of a DialogResult
            /// </summary>
            public void RaiseCloseRequest()
            {
                // A call with no arguments binds to this overload, because C# prefers the
                // candidate that needs no default-filled parameters. Either way the window
                // receives a null DialogResult.
                UIThreadHelper.Run(() =>
                {
                    WeakEventManager<HostWindowViewModel, EventHandler<CloseRequestEventArgs>, CloseRequestEventArgs>.DeliverEvent(this, new CloseRequestEventArgs(null));
                });
            }

            /// <summary>
            /// Used to trigger the <see cref="CloseRequested"/> event 
            /// </summary>
            public void RaiseCloseRequest(bool? dialogResult = null)
            {
                UIThreadHelper.Run(() =>
                {
                    WeakEventManager<HostWindowViewModel, EventHandler<CloseRequestEventArgs>, CloseRequestEventArgs>.DeliverEvent(this, new CloseRequestEventArgs(dialogResult));
                });
            }

            /// <summary>
            /// Used to trigger the <see cref="FocusRequested"/> event.
            /// </summary>
            /// <param name="focusProperty">The property (<see cref="Control"/>) of the control to focus. See <see cref="FocusRequestEventArgs.FocusProperty"/></param>
            public void RaiseFocusRequest(string focusProperty)
            {
                UIThreadHelper.Run(() =>
                {
                    WeakEventManager<HostWindowViewModel, EventHandler<FocusRequestEventArgs>, FocusRequestEventArgs>.DeliverEvent(this, new FocusRequestEventArgs(focusProperty));
                });
            }

            #endregion

        #endregion


        #region Clean up

        /// <summary>
        /// disposing is true when called from Dispose() and false when called from the finalizer.
        /// Overrides should touch managed objects only when it is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        ~HostWindowViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from running Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion

    }


}
