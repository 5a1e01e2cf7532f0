namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media;

	/// <summary>
	/// Provides attached properties to an element that allow easy access to its
	/// absolute screen coordinates.
	/// </summary>
	public static class ScreenCoordinates
	{
        /// <summary>
        /// Holds one element and recomputes its screen rectangle. The instance is stored on the
        /// element through TrackerProperty, so turning tracking off can detach the same handlers it
        /// attached.
        /// </summary>
        private class ScreenCoordinatesTracker
        {
            /// <summary>
            /// ClientToScreen rewrites the point in place, from window client pixels to screen
            /// pixels. Its return value is not read here.
            /// </summary>
            [DllImport("User32", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Auto)]
            private static extern int ClientToScreen(IntPtr hWnd, [In, Out] POINT pt);

            /// <summary>
            /// POINT is a class rather than a struct, so it is passed by reference. With [In, Out],
            /// the native write-back lands in the same instance that TransformToScreen reads
            /// afterwards.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class POINT
            {
#pragma warning disable 169
                /// <summary>
                /// Field order x then y must stay, because sequential layout maps them onto the
                /// native point.
                /// </summary>
                public int x;

                public int y;
#pragma warning restore 169
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ScreenCoordinatesTracker"/> class.
            /// </summary>
            /// <param name="e">The element to track the coordinates for.</param>
            public ScreenCoordinatesTracker(FrameworkElement e)
            {
                this.Element = e;
            }

            public readonly FrameworkElement Element;

            /// <summary>
            /// Handler for window's <see cref="Window.LocationChanged"/> event.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="args">The arguments.</param>
            public void OnWindowLocationChanged(object sender, EventArgs args)
            {
                this.UpdateCoordinates(sender as Window);
            }

            /// <summary>
            /// Handler for window's <see cref="Window.SizeChanged"/> event.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
            public void OnWindowSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
            {
                this.UpdateCoordinates(sender as Window);
            }

            /// <summary>
            /// Updates the coordinates using the relative location and size of the element,
            /// relative to its <see cref="Window"/> container.
            /// </summary>
            /// <param name="window">The window.</param>
            public void UpdateCoordinates(Window window)
            {
                if (this.Element == null)
                {
                    return;
                }

                // Determine absolute screen coordinates.

                var relativePoint = TransformToScreen(new Point(0, 0), this.Element);
                var deviceSize = new Vector(this.Element.ActualWidth, this.Element.ActualHeight);
                var presentationSource = PresentationSource.FromVisual(this.Element);
                if (presentationSource != null && presentationSource.CompositionTarget != null)
                {
                    deviceSize = presentationSource.CompositionTarget.TransformToDevice.Transform(deviceSize);
                }

                // Left and Top come from ClientToScreen in device pixels. Right and Bottom add
                // ActualWidth and ActualHeight converted to device pixels. Example at a 1.5 scale
                // factor: Left 300 and ActualWidth 200 give Right 600.
                SetLeft(this.Element, relativePoint.X);
                SetTop(this.Element, relativePoint.Y);
                SetRight(this.Element, relativePoint.X + deviceSize.X);
                SetBottom(this.Element, relativePoint.Y + deviceSize.Y);
                SetWidth(this.Element, this.Element.ActualWidth);
                SetHeight(this.Element, this.Element.ActualHeight);
            }

            /// <summary>
            /// Determines the absolute screen coordinates of the point and target.
            /// </summary>
            /// <param name="point">The point on the target.</param>
            /// <param name="relativeTo">The visual target element.</param>
            /// <returns>The absolute screen coordinates of the point on the target element.</returns>
            private static Point TransformToScreen(Point point, Visual relativeTo)
            {
                // An element not yet shown in a window has no HwndSource. It then gets (0,0), so
                // Left and Top become 0 and Right and Bottom equal the element's size.
                var source = PresentationSource.FromVisual(relativeTo) as HwndSource;
                if (source == null)
                {
                    return new Point(0, 0);
                }

                var target = source.RootVisual;
                // The origin of the element expressed in the coordinates of the root visual.
                var pointToTarget = relativeTo.TransformToAncestor(target).Transform(point);
                // Applies the root visual's own transform and offset, so the point ends up
                // relative to the window's client area.
                var matrix = Matrix.Identity;
                var transform = VisualTreeHelper.GetTransform(target);
                if (transform != null)
                {
                    matrix = Matrix.Multiply(matrix, transform.Value);
                }

                var visualOffset = VisualTreeHelper.GetOffset(target);
                matrix.Translate(visualOffset.X, visualOffset.Y);
                var pointTransformed = matrix.Transform(pointToTarget);
                // TransformToDevice converts WPF units to physical pixels. At a 1.5 scale factor,
                // 100 becomes 150.
                pointTransformed = source.CompositionTarget.TransformToDevice.Transform(pointTransformed);
                // Rounds half away from zero before the truncating cast: 2.5 gives 3, -2.5 gives
                // -3, 2.4 gives 2.
                var pt = new POINT()
                {
                    x = pointTransformed.X > 0 ? (int)(pointTransformed.X + 0.5) : (int)(pointTransformed.X - 0.5),
                    y = pointTransformed.Y > 0 ? (int)(pointTransformed.Y + 0.5) : (int)(pointTransformed.Y - 0.5)
                };
                // Example: client point (10,20) in a window whose client origin is at (100,200) on
                // screen becomes (110,220).
                ClientToScreen(source.Handle, pt); // updates point
                return new Point(pt.x, pt.y);
            }
        }

        // This is to simplify getting to the Tracker instance stored in the DependencyObject
        private static readonly DependencyProperty TrackerProperty = DependencyProperty.RegisterAttached(
            "Tracker",
            typeof(ScreenCoordinatesTracker),
            typeof(ScreenCoordinates),
            new PropertyMetadata(null));

        // Private setter to help encapsulate the tracker instance
        private static void SetTracker(DependencyObject element, ScreenCoordinatesTracker value)
        {
            element.SetValue(TrackerProperty, value);
        }

        // Private getter to retrieve the tracker
        private static ScreenCoordinatesTracker GetTracker(DependencyObject element)
        {
            return (ScreenCoordinatesTracker)element.GetValue(TrackerProperty);
        }

        /// <summary>
        /// True or False, determines if the element is tracked.
        /// </summary>
        public static readonly DependencyProperty TrackingProperty =
            DependencyProperty.RegisterAttached("Tracking", typeof(bool), typeof(ScreenCoordinates), new PropertyMetadata(false, OnTrackingChanged));

        /// <summary>
        /// True subscribes to the parent window's LocationChanged and SizeChanged and computes the
        /// coordinates once. False removes both handlers.
        /// </summary>
        public static void SetTracking(DependencyObject element, bool value)
        {
            element.SetValue(TrackingProperty, value);
        }

        public static bool GetTracking(DependencyObject element)
        {
            return (bool)element.GetValue(TrackingProperty);
        }

        /// <summary>
        /// This runs only when the value actually changes, so setting true twice creates no second
        /// tracker. If the element is not yet under a Window in the visual tree, nothing is
        /// attached and no tracker is stored.
        /// </summary>
        private static void OnTrackingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Make sure it's a FrameworkElement
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Find the parent Window
            var parentWindow = FindParentWindow(d);
            if (parentWindow != null)
            {
                if ((bool)e.NewValue)
                {
                    ScreenCoordinatesTracker tracker = new ScreenCoordinatesTracker(element);
                    parentWindow.LocationChanged += new EventHandler(tracker.OnWindowLocationChanged);
                    parentWindow.SizeChanged += new SizeChangedEventHandler(tracker.OnWindowSizeChanged);
                    // The tracker is stored so the false branch can find it. Removing a new
                    // delegate with `-=` works because delegate equality compares the target and
                    // the method.
                    SetTracker(d, tracker);

                    // Update for the first time
                    tracker.UpdateCoordinates(parentWindow);
                }
                else
                {
                    var tracker = GetTracker(d);
                    if (tracker != null)
                    {
                        parentWindow.LocationChanged -= new EventHandler(tracker.OnWindowLocationChanged);
                        parentWindow.SizeChanged -= new SizeChangedEventHandler(tracker.OnWindowSizeChanged);
                        SetTracker(d, null);
                    }
                }
            }
        }

        /// <summary>
        /// The <see cref="Window"/> that is the parent of the specified child.
        /// </summary>
        /// <param name="child">The child whose parent <see cref="Window"/> is sought.</param>
        /// <returns>A <see cref="Window"/> for the specified element.</returns>
        public static Window FindParentWindow(DependencyObject child)
        {
            // The search starts at the parent, so the element itself is never returned. Only
            // visual parents are walked. Null comes back when no Window is found above the
            // element.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                if (parent is Window)
                {
                    return (Window)parent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Top in screen coordinates.
        /// </summary>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(ScreenCoordinates), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Top and the other five coordinate properties default to NaN. UpdateCoordinates
        /// overwrites all six together.
        /// </summary>
        public static void SetTop(DependencyObject element, double value)
        {
            element.SetValue(TopProperty, value);
        }

        public static double GetTop(DependencyObject element)
        {
            return (double)element.GetValue(TopProperty);
        }

        /// <summary>
        /// Left in screen coordinates.
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(ScreenCoordinates), new PropertyMetadata(double.NaN));

        public static void SetLeft(DependencyObject element, double value)
        {
            element.SetValue(LeftProperty, value);
        }

        public static double GetLeft(DependencyObject element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        /// <summary>
        /// Bottom in screen coordinates.
        /// </summary>
        public static readonly DependencyProperty BottomProperty =
            DependencyProperty.RegisterAttached("Bottom", typeof(double), typeof(ScreenCoordinates), new PropertyMetadata(double.NaN));

        public static void SetBottom(DependencyObject element, double value)
        {
            element.SetValue(BottomProperty, value);
        }

        public static double GetBottom(DependencyObject element)
        {
            return (double)element.GetValue(BottomProperty);
        }

        /// <summary>
        /// Right in screen coordinates.
        /// </summary>
        public static readonly DependencyProperty RightProperty =
            DependencyProperty.RegisterAttached("Right", typeof(double), typeof(ScreenCoordinates), new PropertyMetadata(double.NaN));

        public static void SetRight(DependencyObject element, double value)
        {
            element.SetValue(RightProperty, value);
        }

        public static double GetRight(DependencyObject element)
        {
            return (double)element.GetValue(RightProperty);
        }

        /// <summary>
        /// Width.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width", typeof(double), typeof(ScreenCoordinates), new PropertyMetadata(double.NaN));

        public static void SetWidth(DependencyObject element, double value)
        {
            element.SetValue(WidthProperty, value);
        }

        public static double GetWidth(DependencyObject element)
        {
            return (double)element.GetValue(WidthProperty);
        }

        /// <summary>
        /// Height.
        /// </summary>
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.RegisterAttached("Height", typeof(double), typeof(ScreenCoordinates), new PropertyMetadata(double.NaN));

        public static void SetHeight(DependencyObject element, double value)
        {
            element.SetValue(HeightProperty, value);
        }

        public static double GetHeight(DependencyObject element)
        {
            return (double)element.GetValue(HeightProperty);
        }
    }
}
