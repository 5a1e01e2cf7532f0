// Stand-in for the MaterialDesignThemes library: only the members this program uses.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its Content and, while open, a dialog over it: DialogContent in a centred panel on a
    /// dimmed overlay. A dialog is closed by its session, by CloseDialogCommand from inside the
    /// dialog (the command parameter is the result) or by setting IsOpen to false (result null).
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private DialogSession session;
        private TaskCompletionSource<object> completion;
        private DialogClosingEventHandler closingHandler;
        private bool ownsContent;
        private object previousContent;

        static DialogHost()
        {
            // The template built here has no visual states, so the dialog appears and disappears
            // at once, whereas MaterialDesignThemes animates opening and closing.
            TemplateProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand,
                (sender, e) => { session?.Close(e.Parameter); e.Handled = true; },
                (sender, e) => { e.CanExecute = session != null; e.Handled = true; }));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Opens content as the dialog and completes with the parameter it is closed with. Only
        /// one dialog can be open at a time.
        /// </summary>
        public Task<object> ShowDialog(object content, DialogOpenedEventHandler openedEventHandler, DialogClosingEventHandler closingEventHandler)
        {
            if (session != null)
            {
                throw new InvalidOperationException("DialogHost is already open.");
            }

            var task = OpenSession(content, true, closingEventHandler);
            SetCurrentValue(IsOpenProperty, true);
            openedEventHandler?.Invoke(this, new DialogOpenedEventArgs(session));

            return task;
        }

        internal void CloseSession(DialogSession closing, object parameter)
        {
            if (!ReferenceEquals(closing, session))
            {
                return;
            }

            var args = new DialogClosingEventArgs(closing, parameter);
            // Only the handlers passed to ShowDialog run. This stub raises no DialogOpened or
            // DialogClosing routed events, which MaterialDesignThemes raises when a dialog opens
            // and closes.
            closingHandler?.Invoke(this, args);
            if (args.IsCancelled)
            {
                return;
            }

            EndSession(parameter);
        }

        private Task<object> OpenSession(object content, bool setsContent, DialogClosingEventHandler closingEventHandler)
        {
            session = new DialogSession(this, content);
            completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            closingHandler = closingEventHandler;
            ownsContent = setsContent;
            if (setsContent)
            {
                previousContent = DialogContent;
                SetCurrentValue(DialogContentProperty, content);
            }

            return completion.Task;
        }

        private void EndSession(object parameter)
        {
            var ended = session;
            var done = completion;
            session = null;
            completion = null;
            closingHandler = null;
            ended.IsEnded = true;

            if (ownsContent)
            {
                SetCurrentValue(DialogContentProperty, previousContent);
                previousContent = null;
            }

            SetCurrentValue(IsOpenProperty, false);
            done.TrySetResult(parameter);
        }

        // Opening through IsOpen (for example bound, with DialogContent set in XAML) also starts
        // a session, so CloseDialogCommand inside that content closes it.
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue && host.session == null)
            {
                // A dialog opened through IsOpen runs no opened or closing handler, since its
                // closing handler is null, and nothing can cancel its close. In
                // MaterialDesignThemes, a DialogClosing event handler can cancel it.
                host.OpenSession(host.DialogContent, false, null);
            }
            else if (!(bool)e.NewValue && host.session != null)
            {
                host.EndSession(null);
            }
        }

        private static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(Grid));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            root.AppendChild(content);

            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            var panel = new FrameworkElementFactory(typeof(Border));
            panel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            panel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);

            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent))
            {
                RelativeSource = RelativeSource.TemplatedParent
            });
            panel.AppendChild(dialog);
            overlay.AppendChild(panel);
            root.AppendChild(overlay);

            return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        }
    }
}
