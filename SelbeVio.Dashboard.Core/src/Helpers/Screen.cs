using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// A display, found for a WPF element or a window handle; wraps System.Windows.Forms.Screen.
    /// </summary>
    public class Screen
    {
        private readonly System.Windows.Forms.Screen screen;

        private Screen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        public static Screen PrimaryScreen => new Screen(System.Windows.Forms.Screen.PrimaryScreen);

        /// <summary>
        /// The display that holds most of the window the visual is in, or the primary one when the
        /// visual is not shown.
        /// </summary>
        public static Screen FromVisual(Visual visual)
        {
            var source = visual == null ? null : PresentationSource.FromVisual(visual) as HwndSource;
            return source == null ? PrimaryScreen : FromHandle(source.Handle);
        }

        public static Screen FromHandle(IntPtr handle)
        {
            return new Screen(System.Windows.Forms.Screen.FromHandle(handle));
        }

        /// <summary>
        /// The display's area in physical pixels.
        /// </summary>
        public Rect Bounds => new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
    }
}
