/*
 * Remembers which element has keyboard focus and later gives that element focus again after
 * activating the main window. Both steps are passed to UIThreadHelper.Run and share one
 * saved-element field, so Save must come before Restore.
 */
using System.Windows;
using System.Windows.Input;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.Helpers
{
    class SelbeVioFocus : ISelbeVioFocus
    {
        private IInputElement keyboardFocus;

        public void Save()
        {
            UIThreadHelper.Run(() =>
            {
                keyboardFocus = Keyboard.FocusedElement;
            });
        }

        public void Restore()
        {
            UIThreadHelper.Run(() =>
            {
                Application.Current?.MainWindow?.Activate();
                
                if (keyboardFocus != null &&
                    Keyboard.FocusedElement != keyboardFocus)
                {
                    Keyboard.Focus(keyboardFocus);
                }

                // Clearing the element means each Save is restored at most once.
                keyboardFocus = null;
            });
        }
    }
}
