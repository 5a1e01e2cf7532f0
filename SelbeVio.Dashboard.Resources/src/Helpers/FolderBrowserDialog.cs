using System.Windows.Forms;

namespace SelbeVio.Dashboard.Resources.Helpers
{
    /// <summary>
    /// Folder picker used by the folder browser service. It wraps the Windows Forms dialog, which
    /// shows the Explorer-style folder picker, with the caption shown as the window title.
    /// </summary>
    public class FolderBrowserDialog
    {
        private readonly System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            UseDescriptionForTitle = true
        };

        /// <summary>
        /// The folder selected first when the dialog opens, and the folder chosen after it closes
        /// with OK.
        /// </summary>
        public string SelectedPath
        {
            get { return dialog.SelectedPath; }
            set { dialog.SelectedPath = value ?? string.Empty; }
        }

        /// <summary>
        /// Text shown in the dialog's title bar.
        /// </summary>
        public string Description
        {
            get { return dialog.Description; }
            set { dialog.Description = value ?? string.Empty; }
        }

        public bool ShowNewFolderButton
        {
            get { return dialog.ShowNewFolderButton; }
            set { dialog.ShowNewFolderButton = value; }
        }

        /// <summary>
        /// Shows the dialog modal to the owner window.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            return dialog.ShowDialog(owner);
        }
    }
}
