/*
 * Forms the shared base for trigger actions that forward a UI event to an ICommand. The command's
 * CanExecute, evaluated with CommandParameter, drives the associated element's IsEnabled. That
 * check is re-run on attach, on any change of Command, CommandParameter or InputElement, and
 * whenever the command raises CanExecuteChanged. When the trigger fires, Invoke hands the raw
 * event arguments to the subclass's BuildCommandParameter and executes the command with the object
 * it returns.
 */
namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    public abstract class EventToCommandBase : TriggerAction<UIElement>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EventToCommandBase), new PropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(EventToCommandBase), new PropertyMetadata(null, OnCommandParameterChanged));

        /// <summary>
        /// Only re-runs the enable check here; subclasses use InputElement as the element that
        /// positions and points are measured against.
        /// </summary>
        public static readonly DependencyProperty InputElementProperty = DependencyProperty.Register(nameof(InputElement), typeof(IInputElement), typeof(EventToCommandBase), new PropertyMetadata(null, OnInputElementChanged));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Moves the CanExecuteChanged subscription from the old command to the new one, so a
        /// replaced command no longer toggles this element. It then refreshes the enabled state at
        /// once.
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var targetObject = d as EventToCommandBase;

            if (e.OldValue is ICommand oldCommand)
            {
                oldCommand.CanExecuteChanged -= targetObject.OnCommandCanExecuteChanged;
            }
            if (e.NewValue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += targetObject.OnCommandCanExecuteChanged;
            }

            targetObject.EnableDisableElement();
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as EventToCommandBase;
            behavior.EnableDisableElement();
        }

        public IInputElement InputElement
        {
            get { return (IInputElement)GetValue(InputElementProperty); }
            set { SetValue(InputElementProperty, value); }
        }

        private static void OnInputElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as EventToCommandBase;
            behavior.EnableDisableElement();
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.EnableDisableElement();
        }

        /// <summary>
        /// Subclasses turn the trigger's event arguments into the object passed to Execute.
        /// Returning null for unrecognised arguments still executes the command, with null.
        /// </summary>
        protected abstract object BuildCommandParameter(object parameter);

        protected override void Invoke(object parameter)
        {
            // A disabled element, or no element at all, swallows the event even if the command
            // could run.
            if (this.AssociatedObject?.IsEnabled != true)
            {
                return;
            }

            // CanExecute sees the plain CommandParameter while Execute receives the built object,
            // so the two calls get different arguments.
            if (this.Command is ICommand command && command.CanExecute(this.CommandParameter))
            {
                command.Execute(this.BuildCommandParameter(parameter));
            }
        }

        private void OnCommandCanExecuteChanged(object sender, EventArgs e)
        {
            this.EnableDisableElement();
        }

        /// <summary>
        /// Before attachment AssociatedObject is null and nothing happens; afterwards, with no
        /// command bound, the element is forced disabled rather than left as it was.
        /// </summary>
        private void EnableDisableElement()
        {
            if (!(this.AssociatedObject is UIElement element))
            {
                return;
            }

            if (this.Command is ICommand command)
            {
                element.IsEnabled = command.CanExecute(this.CommandParameter);
            }
            else
            {
                element.IsEnabled = false;
            }
        }
    }
}
