/*
 * Lets a binding close a window by pushing a nullable bool into an attached property. The change
 * callback copies the new value to Window.DialogResult, and setting that property on a window
 * shown as a dialog closes it.
 */
namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
    using System;
    using System.Windows;

    public class CloseWindowHelper
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult",
            typeof(bool?),
            typeof(CloseWindowHelper),
            new PropertyMetadata(null, OnDialogResultChanged));

        /// <summary>
        /// Throws ArgumentNullException for a null target instead of returning null.
        /// </summary>
        public static bool? GetDialogResult(DependencyObject dp)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            return (bool?)dp.GetValue(DialogResultProperty);
        }

        public static void SetDialogResult(DependencyObject dp, object value)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            dp.SetValue(DialogResultProperty, value);
        }

        /// <summary>
        /// Runs only when the value actually changes, so with the default of null a first
        /// assignment of null does nothing. On any target other than a Window the value is stored
        /// but ignored.
        /// </summary>
        private static void OnDialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Window win))
            {
                return;
            }
            win.DialogResult = (bool?)e.NewValue;
        }
    }

}
