/*
 * Setting the MouseDown attached property to true on a UIElement marks each MouseDown event that
 * reaches it as handled, so handlers further along the route that do not ask for handled events
 * never run; setting it back to false removes that handler.
 */
namespace SelbeVio.Dashboard.Resources.AttachedProperties
{
    using System.Windows;
    using System.Windows.Input;

    public static class StopEvents
    {
        #region MouseDown

        public static readonly DependencyProperty MouseDownProperty =
            DependencyProperty.RegisterAttached("MouseDown", typeof(bool), typeof(StopEvents), new PropertyMetadata(false, OnChangedMouseDown));

        public static void SetMouseDown(DependencyObject element, bool value)
        {
            element.SetValue(MouseDownProperty, value);
        }

        public static bool GetMouseDown(DependencyObject element)
        {
            return (bool)element.GetValue(MouseDownProperty);
        }

        private static void OnChangedMouseDown(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var element = obj as UIElement;
            // Objects that are not a UIElement are ignored, so setting the property on them has no
            // effect.
            if (element == null || !(args.NewValue is bool))
            {
                return;
            }

            // The callback runs only when the value actually changes, so setting true twice adds
            // the handler once.
            if ((bool)args.NewValue)
            {
                element.MouseDown += OnMouseDown;
            }
            else
            {
                element.MouseDown -= OnMouseDown;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs args)
        {
            // This only sets Handled; the mouse button and click count are not checked.
            args.Handled = true;
        }

        #endregion
    }
}
