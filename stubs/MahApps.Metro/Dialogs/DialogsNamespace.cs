// Stand-in for the MahApps.Metro library. The program's Bootstrapper names the namespace
// MahApps.Metro.Controls.Dialogs but calls nothing in it; this type only makes the namespace
// exist.
namespace MahApps.Metro.Controls.Dialogs
{
    internal static class DialogsNamespace
    {
    }
}
