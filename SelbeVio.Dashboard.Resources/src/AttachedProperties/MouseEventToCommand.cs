/*
 * Turns WPF mouse event arguments into read-only argument objects for a bound command.
 * MouseEventToCommand picks the most specific shape the incoming arguments allow: button arguments
 * add the button state, the changed button and the click count, and wheel arguments add the delta.
 * Any other mouse arguments get only the shared fields. Every shape carries the pointer position
 * measured against InputElement, the state of all five buttons, the event timestamp and the
 * action's CommandParameter. A command therefore receives the event data and the configured
 * parameter in one object.
 */
namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Base snapshot of a mouse event; every property is set once in the constructor and has a
    /// private setter, so a command sees fixed values.
    /// </summary>
    public class MouseEventToCommandArgs
    {
        public MouseEventToCommandArgs(Point point, MouseButtonState leftButton, MouseButtonState middleButton, MouseButtonState rightButton, MouseButtonState xButton1, MouseButtonState xButton2, int timestamp, object commandParameter)
        {
            this.Point = point;
            this.LeftButton = leftButton;
            this.MiddleButton = middleButton;
            this.RightButton = rightButton;
            this.XButton1 = xButton1;
            this.XButton2 = xButton2;
            this.Timestamp = timestamp;
            this.CommandParameter = commandParameter;
        }

        public Point Point { get; private set; }

        public MouseButtonState LeftButton { get; private set; }

        public MouseButtonState MiddleButton { get; private set; }

        public MouseButtonState RightButton { get; private set; }

        public MouseButtonState XButton1 { get; private set; }

        public MouseButtonState XButton2 { get; private set; }

        public int Timestamp { get; private set; }

        public object CommandParameter { get; private set; }
    }

    /// <summary>
    /// Adds the fields of a press or release: the ButtonState of the changed button, which button
    /// changed, and ClickCount, for example 2 on the second press of a double click.
    /// </summary>
    public class MouseButtonEventToCommandArgs : MouseEventToCommandArgs
    {
        public MouseButtonEventToCommandArgs(Point point, MouseButtonState leftButton, MouseButtonState middleButton, MouseButtonState rightButton, MouseButtonState xButton1, MouseButtonState xButton2, int timestamp, MouseButtonState buttonState, MouseButton changedButton, int clickCount, object commandParameter) : base(point, leftButton, middleButton, rightButton, xButton1, xButton2, timestamp, commandParameter)
        {
            this.ButtonState = buttonState;
            this.ChangedButton = changedButton;
            this.ClickCount = clickCount;
        }

        public MouseButtonState ButtonState { get; private set; }

        public MouseButton ChangedButton { get; private set; }

        public int ClickCount { get; private set; }
    }
    /// <summary>
    /// Delta is the wheel amount copied unchanged from the event, with its sign giving the scroll
    /// direction.
    /// </summary>
    public class MouseWheelEventToCommandArgs : MouseEventToCommandArgs
    {
        public MouseWheelEventToCommandArgs(Point point, MouseButtonState leftButton, MouseButtonState middleButton, MouseButtonState rightButton, MouseButtonState xButton1, MouseButtonState xButton2, int timestamp, int delta, object commandParameter) : base(point, leftButton, middleButton, rightButton, xButton1, xButton2, timestamp, commandParameter)
        {
            this.Delta = delta;
        }

        public int Delta { get; private set; }
    }

    public class MouseEventToCommand : EventToCommandBase
    {
        /// <summary>
        /// Order matters: MouseButtonEventArgs and MouseWheelEventArgs both derive from
        /// MouseEventArgs, so the general check must come last or the richer arguments would lose
        /// their extra fields. Anything that is not mouse input yields null.
        /// </summary>
        protected override object BuildCommandParameter(object parameter)
        {
            if(parameter is MouseButtonEventArgs mouseButtonEventArgs)
            {
                return this.CreateMouseButtonEventCommandArgs(mouseButtonEventArgs);
            }
            if(parameter is MouseWheelEventArgs mouseWheelEventArgs)
            {
                return this.CreateMouseWheelEventCommandArgs(mouseWheelEventArgs);
            }
            if(parameter is MouseEventArgs mouseEventArgs)
            {
                return this.CreateMouseEventCommandArgs(mouseEventArgs);
            }
            return null;
        }

        private MouseButtonEventToCommandArgs CreateMouseButtonEventCommandArgs(MouseButtonEventArgs args)
        {
            // Position comes from GetPosition(InputElement). With InputElement bound to a panel, a
            // click 10 pixels right of that panel's left edge reports X = 10.
            return new MouseButtonEventToCommandArgs(args.GetPosition(this.InputElement), args.LeftButton, args.MiddleButton, args.RightButton, args.XButton1, args.XButton2, args.Timestamp, args.ButtonState, args.ChangedButton, args.ClickCount, this.CommandParameter);
        }

        private MouseWheelEventToCommandArgs CreateMouseWheelEventCommandArgs(MouseWheelEventArgs args)
        {
            return new MouseWheelEventToCommandArgs(args.GetPosition(this.InputElement), args.LeftButton, args.MiddleButton, args.RightButton, args.XButton1, args.XButton2, args.Timestamp, args.Delta, this.CommandParameter);
        }

        private MouseEventToCommandArgs CreateMouseEventCommandArgs(MouseEventArgs args)
        {
            // Wraps plain MouseEventArgs, such as those of move, enter or leave events, which
            // carry no button or wheel details.
            return new MouseEventToCommandArgs(args.GetPosition(this.InputElement), args.LeftButton, args.MiddleButton, args.RightButton, args.XButton1, args.XButton2, args.Timestamp, this.CommandParameter);
        }
    }
}
