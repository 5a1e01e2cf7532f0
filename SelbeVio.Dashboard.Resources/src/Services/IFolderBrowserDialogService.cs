using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows <see cref="System.Windows.Forms.FolderBrowserDialog"/> dialogs.
    /// </summary>
    public interface IFolderBrowserDialogService
    {
        /// <summary>
        /// Shows the folder browser dialog.
        /// </summary>
        /// <param name="caption">A <see cref="string"/> containing the caption to display in the title bar of the dialog.</param>
        /// <param name="filePath">A <see cref="string"/> containing the path to the directory that is selected in the folder browser dialog box. If no directory is selected, this property returns the initial directory specified by RootFolder; if RootFolder is not specified, the property return s Desktop folders.</param>
        /// <returns><b>true</b> if the user selects a directory; otherwise <b>false</b></returns>
        bool Show(string caption, out string filePath);

        /// <summary>
        /// Shows the folder browser dialog.
        /// </summary>
        /// <param name="caption">A <see cref="string"/> containing the caption to display in the title bar of the dialog.</param>
        /// <param name="initialPath">A <see cref="string"/> containing the directory path to be selected in the folder browser dialog box.</param>
        /// <param name="directoryPath">A <see cref="string"/> containing the path to the directory that is selected in the folder browser dialog box. If no directory is selected, this property returns the initial directory specified by RootFolder; if RootFolder is not specified, the property return s Desktop folders.</param>
        /// <returns><b>true</b> if the user selects a directory; otherwise <b>false</b></returns>
        bool Show(string caption, string initialPath, out string directoryPath);

        /// <summary>
        /// Shows the folder browser dialog.
        /// </summary>
        /// <param name="caption">A <see cref="string"/> containing the caption to display in the title bar of the dialog.</param>
        Task<FolderBrowserDialogResult> ShowAsync(string caption);

        /// <summary>
        /// Shows the folder browser dialog.
        /// </summary>
        /// <param name="caption">A <see cref="string"/> containing the caption to display in the title bar of the dialog.</param>
        /// <param name="initialPath">A <see cref="string"/> containing the directory path to be selected in the folder browser dialog box.</param>
        Task<FolderBrowserDialogResult> ShowAsync(string caption, string initialPath);
    }
}
