// Stand-in for the System.Windows.Interactivity library: only the members this program uses.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger (for example an EventTrigger in Interaction.GetTriggers) invokes
    /// with the trigger's parameter, such as the event args.
    /// </summary>
    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal TriggerAction(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject => associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject))
            {
                return;
            }

            AttachedObjectHelper.CheckAttach(associatedObject, dependencyObject, associatedType, this);
            associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
            {
                return;
            }

            OnDetaching();
            associatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>An action for elements of type T.</summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
