namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using MaterialDesignThemes.Wpf;

    /// <summary>
    /// Finds the dialog host that message boxes and hosted dialogs are shown in: the first one in
    /// the active window, else the first one in the main window. Must be called on the UI thread.
    /// </summary>
    public static class DialogHostLocator
    {
        public static DialogHost GetDialogHost()
        {
            var app = Application.Current
                ?? throw new InvalidOperationException("No application is running.");

            var active = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);

            var dialogHost = FindDialogHost(active) ?? FindDialogHost(app.MainWindow);

            return dialogHost ?? throw new InvalidOperationException("No DialogHost was found in the active or main window.");
        }

        private static DialogHost FindDialogHost(DependencyObject parent)
        {
            if (parent == null)
            {
                return null;
            }

            if (parent is DialogHost dialogHost)
            {
                return dialogHost;
            }

            // A collapsed host has no visual children of its own yet, so the logical tree is
            // searched as well as the visual one.
            var count = parent is Visual ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            for (var i = 0; i < count; i++)
            {
                var found = FindDialogHost(VisualTreeHelper.GetChild(parent, i));
                if (found != null)
                {
                    return found;
                }
            }

            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                var found = FindDialogHost(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
