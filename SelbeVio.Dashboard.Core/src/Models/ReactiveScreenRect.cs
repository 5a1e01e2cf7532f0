/*
 * Keeps a rectangle's position and size as change-notifying properties, and each new value can
 * pass through an optional per-side function before it is stored. Right and Bottom are derived
 * from these values and raise no notifications of their own. The check functions are fixed at
 * construction, and the shorter constructors chain down to the eight-argument one with null
 * checks.
 */
using System;
using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// A rectangle on screen. Each side may be given a check that every new value passes through
    /// before it is stored, e.g. to keep the rectangle inside a canvas.
    /// </summary>
    public class ReactiveScreenRect : ReactiveObject
    {
        private readonly Func<double, double> checkLeft;
        private readonly Func<double, double> checkTop;
        private readonly Func<double, double> checkWidth;
        private readonly Func<double, double> checkHeight;

        private double left;
        private double top;
        private double width;
        private double height;

        public ReactiveScreenRect() : this(0, 0, 0, 0)
        {
        }

        public ReactiveScreenRect(double left, double top, double width, double height)
            : this(left, top, width, height, null, null, null, null)
        {
        }

        /// <summary>
        /// The starting values are stored directly and bypass the checks, so a rectangle starts as
        /// given even if a check would have changed it.
        /// </summary>
        public ReactiveScreenRect(double left, double top, double width, double height,
            Func<double, double> checkLeft, Func<double, double> checkTop, Func<double, double> checkWidth, Func<double, double> checkHeight)
        {
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
            this.checkLeft = checkLeft;
            this.checkTop = checkTop;
            this.checkWidth = checkWidth;
            this.checkHeight = checkHeight;
        }

        public double Left
        {
            get => left;
            // The checked value is what gets compared and stored. If a check clamps to 100 and
            // Left is already 100, setting 150 stores nothing and raises nothing.
            set => this.RaiseAndSetIfChanged(ref left, checkLeft != null ? checkLeft(value) : value);
        }

        public double Top
        {
            get => top;
            set => this.RaiseAndSetIfChanged(ref top, checkTop != null ? checkTop(value) : value);
        }

        public double Width
        {
            get => width;
            set => this.RaiseAndSetIfChanged(ref width, checkWidth != null ? checkWidth(value) : value);
        }

        public double Height
        {
            get => height;
            set => this.RaiseAndSetIfChanged(ref height, checkHeight != null ? checkHeight(value) : value);
        }

        public double Right => left + width;

        public double Bottom => top + height;
    }
}
