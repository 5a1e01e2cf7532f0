/*
 * Drives a control's visual state from a bindable string. Setting CurrentState calls
 * VisualStateManager.GoToState on the associated control, with UseTransitions choosing animated or
 * immediate transitions. A state set before the behavior attaches is applied in OnAttached, since
 * the change callback skips while there is no associated control.
 */
namespace SelbeVio.Dashboard.Resources.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    public class VisualStateBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty CurrentStateProperty =
            DependencyProperty.RegisterAttached("CurrentState", typeof(string), typeof(VisualStateBehavior),
                new UIPropertyMetadata(null, OnCurrentStateChanged));

        /// <summary>
        /// Defaults to true, so transitions play unless they are turned off.
        /// </summary>
        public static readonly DependencyProperty UseTransitionsProperty =
            DependencyProperty.RegisterAttached("UseTransitions", typeof(bool), typeof(VisualStateBehavior),
                new UIPropertyMetadata(true));

        public string CurrentState
        {
            get { return (string)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        public bool UseTransitions
        {
            get { return (bool)GetValue(UseTransitionsProperty); }
            set { SetValue(UseTransitionsProperty, value); }
        }

        /// <summary>
        /// Null or empty state names are ignored, so clearing the property leaves the control in
        /// its last state. Changing only UseTransitions reapplies nothing; it takes effect on the
        /// next state change.
        /// </summary>
        private static void OnCurrentStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VisualStateBehavior behavior = (VisualStateBehavior)sender;
            if (behavior.AssociatedObject == null || string.IsNullOrEmpty(behavior.CurrentState))
                return;

            VisualStateManager.GoToState((FrameworkElement)behavior.AssociatedObject,
                behavior.CurrentState, behavior.UseTransitions);
        }

        /// <summary>
        /// Catches up on a CurrentState that was set before attachment, such as a value assigned in
        /// markup before the behavior was attached to its control.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            if (string.IsNullOrEmpty(CurrentState))
                return;

            VisualStateManager.GoToState((FrameworkElement)this.AssociatedObject, CurrentState, UseTransitions);
        }
    }
}
