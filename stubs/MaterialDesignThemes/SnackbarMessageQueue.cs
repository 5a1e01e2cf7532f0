// Stand-in for the MaterialDesignThemes library: only the members this program uses.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A queue of snackbar messages that any thread may fill. A <see cref="Snackbar"/> whose
    /// MessageQueue is this queue shows them one after another.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<SnackbarMessage> messages = new Queue<SnackbarMessage>();
        private readonly object gate = new object();

        public SnackbarMessageQueue() : this(TimeSpan.FromSeconds(3))
        {
        }

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        /// <summary>How long a message stays up when its action is not pressed.</summary>
        public TimeSpan MessageDuration { get; }

        internal event EventHandler MessageEnqueued;

        /// <summary>
        /// Queues content with an action button showing actionContent; pressing the button calls
        /// actionHandler (which may be null) and dismisses the message.
        /// </summary>
        public void Enqueue(object content, object actionContent, Action actionHandler)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            lock (gate)
            {
                messages.Enqueue(new SnackbarMessage(content, actionContent, actionHandler));
            }

            MessageEnqueued?.Invoke(this, EventArgs.Empty);
        }

        internal bool TryDequeue(out SnackbarMessage message)
        {
            lock (gate)
            {
                if (messages.Count > 0)
                {
                    message = messages.Dequeue();
                    return true;
                }
            }

            message = null;
            return false;
        }
    }

    internal class SnackbarMessage
    {
        public SnackbarMessage(object content, object actionContent, Action actionHandler)
        {
            Content = content;
            ActionContent = actionContent;
            ActionHandler = actionHandler;
        }

        public object Content { get; }

        public object ActionContent { get; }

        public Action ActionHandler { get; }
    }
}
