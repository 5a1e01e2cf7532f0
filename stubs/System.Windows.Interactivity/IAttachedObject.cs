// Stand-in for the System.Windows.Interactivity library: only the members this program uses.
namespace System.Windows.Interactivity
{
    /// <summary>An object that is attached to one element at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    internal static class AttachedObjectHelper
    {
        /// <summary>Checks that an object of associatedType may be attached to dependencyObject.</summary>
        public static void CheckAttach(DependencyObject current, DependencyObject dependencyObject, Type associatedType, object attached)
        {
            if (current != null)
            {
                throw new InvalidOperationException($"{attached.GetType().Name} is already attached to an element.");
            }

            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{attached.GetType().Name} can only be attached to a {associatedType.Name}.");
            }
        }
    }
}
