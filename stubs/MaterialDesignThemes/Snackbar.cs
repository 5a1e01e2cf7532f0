// Stand-in for the MaterialDesignThemes library: only the members this program uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows the messages of its MessageQueue one at a time: the content and an action button,
    /// until the button is pressed or the queue's message duration runs out.
    /// </summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, OnMessageQueueChanged));

        private readonly TextBlock text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 4, 8, 4), Foreground = Brushes.White };
        private readonly Button action = new Button { Margin = new Thickness(8, 4, 8, 4) };
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private SnackbarMessage current;

        public Snackbar()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(action, Dock.Right);
            panel.Children.Add(action);
            panel.Children.Add(text);
            Content = new Border { Background = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)), Child = panel };
            Visibility = Visibility.Collapsed;

            action.Click += (sender, e) =>
            {
                var handler = current?.ActionHandler;
                Dismiss();
                handler?.Invoke();
            };
            // The timer keeps running while the pointer is over the message, whereas
            // MaterialDesignThemes keeps a message up while the mouse is over it.
            timer.Tick += (sender, e) => Dismiss();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
            {
                oldQueue.MessageEnqueued -= snackbar.OnMessageEnqueued;
            }

            if (e.NewValue is SnackbarMessageQueue newQueue)
            {
                newQueue.MessageEnqueued += snackbar.OnMessageEnqueued;
                snackbar.ShowNext();
            }
        }

        private void OnMessageEnqueued(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        private void ShowNext()
        {
            if (current != null || MessageQueue == null || !MessageQueue.TryDequeue(out var message))
            {
                return;
            }

            current = message;
            // The content is shown as its ToString text in a fixed TextBlock, so an element passed
            // as content does not appear as itself. MaterialDesignThemes presents the content as
            // given.
            text.Text = message.Content.ToString();
            action.Content = message.ActionContent;
            action.Visibility = message.ActionContent == null ? Visibility.Collapsed : Visibility.Visible;
            Visibility = Visibility.Visible;
            timer.Interval = MessageQueue.MessageDuration;
            timer.Start();
        }

        private void Dismiss()
        {
            timer.Stop();
            current = null;
            Visibility = Visibility.Collapsed;
            ShowNext();
        }
    }
}
