using System.Windows;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Resources.Helpers
{
    /// <summary>
    /// Searches the visual tree.
    /// </summary>
    public static class VisualUtility
    {
        /// <summary>
        /// The first element below parent, depth first, whose Name is childName; null when there
        /// is none.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject parent, string childName)
        {
            if (parent == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement element && element.Name == childName)
                {
                    return child;
                }

                var found = FindChild(child, childName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
