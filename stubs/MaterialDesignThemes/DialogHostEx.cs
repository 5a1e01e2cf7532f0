// Stand-in for the MaterialDesignThemes library: only the members this program uses.
using System.Threading.Tasks;

namespace MaterialDesignThemes.Wpf
{
    public static class DialogHostEx
    {
        /// <summary>
        /// Opens content as the host's dialog; completes with the parameter the dialog is closed
        /// with.
        /// </summary>
        public static Task<object> ShowDialog(this DialogHost dialogHost, object content)
        {
            return dialogHost.ShowDialog(content, null, null);
        }

        public static Task<object> ShowDialog(this DialogHost dialogHost, object content, DialogOpenedEventHandler openedEventHandler, DialogClosingEventHandler closingEventHandler)
        {
            return dialogHost.ShowDialog(content, openedEventHandler, closingEventHandler);
        }
    }
}
