/*
 * Converts WPF stylus event arguments into read-only argument objects for a bound command.
 * StylusEventToCommand dispatches on the argument type, adding a button description, a tap count
 * or a system gesture where the event carries one, and falls back to the shared fields otherwise.
 * Each result holds the position relative to InputElement, the in-air and inverted flags, the
 * timestamp, the configured CommandParameter and a collection of stylus points. The points are
 * copied out of WPF's StylusPointCollection only when the StylusPoints switch is on. Otherwise the
 * collection is empty, so consumers never need a null check.
 */
namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Copy of one stylus point reduced to position and pressure, detached from WPF's StylusPoint.
    /// </summary>
    public class StylusEventToCommandPoint : IEquatable<StylusEventToCommandPoint>
    {
        /// <summary>
        /// Points built without a pressure value get 0 as their pressure factor.
        /// </summary>
        public StylusEventToCommandPoint(double x, double y) : this(x, y, 0.0f)
        {
        }

        public StylusEventToCommandPoint(double x, double y, float pressureFactor)
        {
            this.X = x;
            this.Y = y;
            this.PressureFactor = pressureFactor;
        }

        public float PressureFactor { get; private set; }

        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>
        /// Compares pressure, X and Y with exact floating-point equality, so points that differ by
        /// any fraction of a pixel are unequal. A null argument gives false rather than throwing.
        /// </summary>
        public bool Equals(StylusEventToCommandPoint other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.PressureFactor != this.PressureFactor)
            {
                return false;
            }
            if (other.X != this.X)
            {
                return false;
            }
            if (other.Y != this.Y)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Mutable list of converted stylus points. As with Collection&lt;T&gt;, the list-taking
    /// constructor wraps the given list rather than copying it.
    /// </summary>
    public class StylusEventToCommandPointCollection : System.Collections.ObjectModel.Collection<StylusEventToCommandPoint>
    {
        public StylusEventToCommandPointCollection()
        {
        }

        public StylusEventToCommandPointCollection(IList<StylusEventToCommandPoint> list) : base(list)
        {
        }
    }

    /// <summary>
    /// Shared fields of every stylus command argument. When built by StylusEventToCommand,
    /// StylusPoints is never null, since an empty collection is used when points are not requested.
    /// </summary>
    public class StylusEventToCommandArgs
    {
        public StylusEventToCommandArgs(Point point, bool inAir, bool inverted, StylusEventToCommandPointCollection stylusPoints, int timestamp, object commandParameter)
        {
            this.Point = point;
            this.InAir = inAir;
            this.Inverted = inverted;
            this.StylusPoints = stylusPoints;
            this.Timestamp = timestamp;
            this.CommandParameter = commandParameter;
        }

        public Point Point { get; private set; }

        public bool InAir { get; private set; }

        public bool Inverted { get; private set; }

        public StylusEventToCommandPointCollection StylusPoints { get; private set; }

        public int Timestamp { get; private set; }

        public object CommandParameter { get; private set; }
    }

    /// <summary>
    /// Snapshot of the stylus button involved in the event: its Guid, its name and whether it is up
    /// or down.
    /// </summary>
    public class StylusEventButton
    {
        public StylusEventButton(Guid guid, string name, StylusButtonState stylusButtonState)
        {
            this.Guid = guid;
            this.Name = name;
            this.StylusButtonState = stylusButtonState;
        }

        public Guid Guid { get; private set; }

        public string Name { get; private set; }

        public StylusButtonState StylusButtonState { get; private set; }
    }

    public class StylusButtonEventToCommandArgs : StylusEventToCommandArgs
    {
        public StylusButtonEventToCommandArgs(Point point, bool inAir, bool inverted, StylusEventToCommandPointCollection stylusPoints, int timestamp, StylusEventButton stylusButton, object commandParameter) : base(point, inAir, inverted, stylusPoints, timestamp, commandParameter)
        {
            this.StylusButton = stylusButton;
        }

        public StylusEventButton StylusButton { get; private set; }
    }

    /// <summary>
    /// TapCount is copied from StylusDownEventArgs, for example 2 for the second tap of a double
    /// tap.
    /// </summary>
    public class StylusDownEventToCommandArgs : StylusEventToCommandArgs
    {
        public StylusDownEventToCommandArgs(Point point, bool inAir, bool inverted, StylusEventToCommandPointCollection stylusPoints, int timestamp, int tapCount, object commandParameter) : base(point, inAir, inverted, stylusPoints, timestamp, commandParameter)
        {
            this.TapCount = tapCount;
        }

        public int TapCount { get; private set; }
    }

    /// <summary>
    /// Carries the system gesture the platform recognised, such as a tap or a drag.
    /// </summary>
    public class StylusSystemGestureEventToCommandArgs : StylusEventToCommandArgs
    {
        public StylusSystemGestureEventToCommandArgs(Point point, bool inAir, bool inverted, StylusEventToCommandPointCollection stylusPoints, int timestamp, SystemGesture systemGesture, object commandParameter) : base(point, inAir, inverted, stylusPoints, timestamp, commandParameter)
        {
            this.SystemGesture = systemGesture;
        }

        public SystemGesture SystemGesture { get; private set; }
    }

    public class StylusEventToCommand : EventToCommandBase
    {
        /// <summary>
        /// Defaults to false. While false, no points are read from the event and each argument
        /// object gets an empty collection.
        /// </summary>
        public static readonly DependencyProperty StylusPointsProperty = DependencyProperty.Register(nameof(StylusPoints), typeof(bool), typeof(StylusEventToCommand), new PropertyMetadata(false));

        public bool StylusPoints
        {
            get => (bool)this.GetValue(StylusPointsProperty);
            set => this.SetValue(StylusPointsProperty, value);
        }

        /// <summary>
        /// The three specific argument types all derive from StylusEventArgs, so the general branch
        /// must stay last or their extra fields would be lost. Other input yields null.
        /// </summary>
        protected override object BuildCommandParameter(object parameter)
        {
            if(parameter is StylusButtonEventArgs stylusButtonEventArgs)
            {
                return this.CreateStylusButtonEventCommandArgs(stylusButtonEventArgs);
            }
            if(parameter is StylusDownEventArgs stylusDownEventArgs)
            {
                return this.CreateStylusDownEventCommandArgs(stylusDownEventArgs);
            }
            if(parameter is StylusSystemGestureEventArgs stylusSystemGestureEventArgs)
            {
                return this.CreateStylusSystemGestureEventCommandArgs(stylusSystemGestureEventArgs);
            }
            if(parameter is StylusEventArgs stylusEventArgs)
            {
                return this.CreateStylusEventCommandArgs(stylusEventArgs);
            }
            return null;
        }

        private StylusEventToCommandArgs CreateStylusEventCommandArgs(StylusEventArgs args)
        {
            // GetStylusPoints is called only when the switch is on. Otherwise null is passed on,
            // which the converter turns into an empty collection.
            return new StylusEventToCommandArgs(args.GetPosition(this.InputElement), args.InAir, args.Inverted, this.CreateIntermediateStylusPointCollection(this.StylusPoints ? args.GetStylusPoints(this.InputElement) : null), args.Timestamp, this.CommandParameter);
        }
  
        private StylusButtonEventToCommandArgs CreateStylusButtonEventCommandArgs(StylusButtonEventArgs args)
        {
            return new StylusButtonEventToCommandArgs(args.GetPosition(this.InputElement), args.InAir, args.Inverted, this.CreateIntermediateStylusPointCollection(this.StylusPoints ? args.GetStylusPoints(this.InputElement) : null), args.Timestamp, this.CreateStylusButton(args.StylusButton), this.CommandParameter);
        }

        private StylusDownEventToCommandArgs CreateStylusDownEventCommandArgs(StylusDownEventArgs args)
        {
            return new StylusDownEventToCommandArgs(args.GetPosition(this.InputElement), args.InAir, args.Inverted, this.CreateIntermediateStylusPointCollection(this.StylusPoints ? args.GetStylusPoints(this.InputElement) : null), args.Timestamp, args.TapCount, this.CommandParameter);
        }

        private StylusSystemGestureEventToCommandArgs CreateStylusSystemGestureEventCommandArgs(StylusSystemGestureEventArgs args)
        {
            return new StylusSystemGestureEventToCommandArgs(args.GetPosition(this.InputElement), args.InAir, args.Inverted, this.CreateIntermediateStylusPointCollection(this.StylusPoints ? args.GetStylusPoints(this.InputElement) : null), args.Timestamp, args.SystemGesture, this.CommandParameter);
        }        

        /// <summary>
        /// Copies only the Guid, name and state, so the command holds no reference to the WPF
        /// StylusButton.
        /// </summary>
        private StylusEventButton CreateStylusButton(StylusButton button)
        {
            return new StylusEventButton(button.Guid, button.Name, button.StylusButtonState);
        }

        private StylusEventToCommandPoint CreateStylusPoint(StylusPoint point)
        {
            return new StylusEventToCommandPoint(point.X, point.Y, point.PressureFactor);
        }

        /// <summary>
        /// Each StylusPoint becomes a StylusEventToCommandPoint in the same order, keeping only X,
        /// Y and PressureFactor. Three points at (1,2), (3,4) and (5,6) become a three-item
        /// collection with those coordinates.
        /// </summary>
        private StylusEventToCommandPointCollection CreateIntermediateStylusPointCollection(StylusPointCollection points)
        {
            if(points != null)
            {
                return new StylusEventToCommandPointCollection(points.Select(point => this.CreateStylusPoint(point)).ToList());
            }
            return new StylusEventToCommandPointCollection();
        }
    }
}
