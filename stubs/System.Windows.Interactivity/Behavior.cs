// Stand-in for the System.Windows.Interactivity library: only the members this program uses.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Adds behaviour to the element it is attached to (through Interaction.GetBehaviors):
    /// OnAttached runs once it is attached, OnDetaching before it is taken off.
    /// </summary>
    public abstract class Behavior : Freezable, IAttachedObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType)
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

    /// <summary>A behavior for elements of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
