/*
 * Converts WPF touch event arguments into read-only argument objects for a bound command. The
 * touch point reported for InputElement is reduced to its action, bounds and position. When
 * IntermediatePoints is on, the intermediate points WPF collected since the previous touch event
 * are converted the same way; otherwise that collection is empty. Arguments of any other type
 * produce null.
 */
namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Snapshot of a single touch contact. Equality compares position, bounds and action exactly
    /// and treats a null argument as unequal.
    /// </summary>
    public class TouchEventToCommandPoint : IEquatable<TouchEventToCommandPoint>
    {
        public TouchEventToCommandPoint(TouchAction action, Rect bounds, Point position)
        {
            this.Action = action;
            this.Bounds = bounds;
            this.Position = position;
        }

        public TouchAction Action { get; private set; }

        public Rect Bounds { get; private set; }

        public Point Position { get; private set; }

        /// <summary>
        /// Derived from Bounds on each read. A contact with bounds at (10, 20) sized 4 by 6 reports
        /// a Size of 4 by 6.
        /// </summary>
        public Size Size => this.Bounds.Size;

        public bool Equals(TouchEventToCommandPoint other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.Position != this.Position)
            {
                return false;
            }
            if (other.Bounds != this.Bounds)
            {
                return false;
            }
            if (other.Action != this.Action)
            {
                return false;
            }

            return true;
        }
    }

    public class TouchEventToCommandPointCollection : System.Collections.ObjectModel.Collection<TouchEventToCommandPoint>
    {
        public TouchEventToCommandPointCollection()
        {
        }

        public TouchEventToCommandPointCollection(IList<TouchEventToCommandPoint> list) : base(list)
        {
        }
    }

    /// <summary>
    /// When built by TouchEventToCommand, IntermediatePoints is never null, only empty.
    /// </summary>
    public class TouchEventToCommandArgs
    {
        public TouchEventToCommandArgs(TouchEventToCommandPoint point, TouchEventToCommandPointCollection intermediatePoints, int timestamp, object commandParameter)
        {
            this.Point = point;
            this.IntermediatePoints = intermediatePoints;
            this.Timestamp = timestamp;
            this.CommandParameter = commandParameter;
        }

        public TouchEventToCommandPoint Point { get; private set; }

        public TouchEventToCommandPointCollection IntermediatePoints { get; private set; }

        public int Timestamp { get; private set; }

        public object CommandParameter { get; private set; }
    }

    public class TouchEventToCommand : EventToCommandBase
    {
        /// <summary>
        /// Defaults to false, in which case GetIntermediateTouchPoints is never called.
        /// </summary>
        public static readonly DependencyProperty IntermediatePointsProperty = DependencyProperty.Register(nameof(IntermediatePoints), typeof(bool), typeof(TouchEventToCommand), new PropertyMetadata(false));

        public bool IntermediatePoints
        {
            get => (bool)GetValue(IntermediatePointsProperty);
            set => SetValue(IntermediatePointsProperty, value);
        }

        protected override object BuildCommandParameter(object parameter)
        {
            if(parameter is TouchEventArgs touchEventArgs)
            {
                return this.CreateTouchEventCommandArgs(touchEventArgs);
            }
            return null;
        }

        private TouchEventToCommandArgs CreateTouchEventCommandArgs(TouchEventArgs args)
        {
            // The main point and the intermediate points are both taken relative to InputElement,
            // so they share one coordinate space.
            return new TouchEventToCommandArgs(this.CreateTouchPoint(args.GetTouchPoint(this.InputElement)), this.CreateIntermediateTouchPointCollection(this.IntermediatePoints? args.GetIntermediateTouchPoints(this.InputElement) : null), args.Timestamp, this.CommandParameter);
        }

        private TouchEventToCommandPoint CreateTouchPoint(TouchPoint point)
        {
            return new TouchEventToCommandPoint(point.Action, point.Bounds, point.Position);
        }

        /// <summary>
        /// Keeps the order of the source collection. A null source, which the caller passes when
        /// IntermediatePoints is false, gives an empty collection.
        /// </summary>
        private TouchEventToCommandPointCollection CreateIntermediateTouchPointCollection(TouchPointCollection points)
        {
            if(points != null)
            {
                return new TouchEventToCommandPointCollection(points.Select(point => this.CreateTouchPoint(point)).ToList());
            }
            return new TouchEventToCommandPointCollection();
        }
    }
}
