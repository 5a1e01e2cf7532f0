// Stand-in for the MaterialDesignThemes library: only the members this program uses.
using System;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// One open dialog of a <see cref="DialogHost"/>. Closing it ends the dialog, and the
    /// parameter becomes the result of the awaited show call.
    /// </summary>
    public class DialogSession
    {
        private readonly DialogHost owner;

        internal DialogSession(DialogHost owner, object content)
        {
            this.owner = owner;
            Content = content;
        }

        public object Content { get; }

        public bool IsEnded { get; internal set; }

        public void Close()
        {
            Close(null);
        }

        public void Close(object parameter)
        {
            if (IsEnded)
            {
                throw new InvalidOperationException("The dialog session has ended.");
            }

            owner.CloseSession(this, parameter);
        }
    }

    public class DialogOpenedEventArgs : EventArgs
    {
        public DialogOpenedEventArgs(DialogSession session)
        {
            Session = session;
        }

        public DialogSession Session { get; }
    }

    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

    /// <summary>
    /// Raised before a dialog closes. A handler that calls <see cref="Cancel"/> keeps the dialog
    /// open.
    /// </summary>
    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(DialogSession session, object parameter)
        {
            Session = session;
            Parameter = parameter;
        }

        public DialogSession Session { get; }

        public object Parameter { get; }

        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            IsCancelled = true;
        }
    }

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);
}
