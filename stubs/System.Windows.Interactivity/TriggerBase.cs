// Stand-in for the System.Windows.Interactivity library: only the members this program uses.
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>A trigger: when it fires, it invokes each of its Actions.</summary>
    [ContentProperty(nameof(Actions))]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private DependencyObject associatedObject;

        protected TriggerBase()
        {
            Actions = new TriggerActionCollection();
        }

        public TriggerActionCollection Actions { get; }

        protected DependencyObject AssociatedObject => associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject))
            {
                return;
            }

            AttachedObjectHelper.CheckAttach(associatedObject, dependencyObject, typeof(DependencyObject), this);
            associatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
            {
                return;
            }

            OnDetaching();
            Actions.Detach();
            associatedObject = null;
        }

        /// <summary>
        /// This stub calls each action in turn with no other check. The library's TriggerBase first
        /// raises PreviewInvoke and skips the actions when a handler cancels.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>Fires when the associated element raises the event named EventName.</summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnEventNameChanged));

        private EventInfo hookedEvent;
        private Delegate handler;
        private object hookedSource;

        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            HookEvent();
        }

        protected override void OnDetaching()
        {
            UnhookEvent();
            base.OnDetaching();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            trigger.UnhookEvent();
            trigger.HookEvent();
        }

        private void HookEvent()
        {
            // Only the associated element is hooked. The library's EventTrigger can also listen on
            // an element given by SourceObject or SourceName, which this stub does not have.
            var source = AssociatedObject;
            if (source == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }

            var eventInfo = source.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{source.GetType().Name} has no event named {EventName}.");

            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this,
                typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            eventInfo.AddEventHandler(source, handler);
            hookedEvent = eventInfo;
            hookedSource = source;
        }

        private void UnhookEvent()
        {
            if (hookedEvent != null)
            {
                hookedEvent.RemoveEventHandler(hookedSource, handler);
                hookedEvent = null;
                hookedSource = null;
                handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
