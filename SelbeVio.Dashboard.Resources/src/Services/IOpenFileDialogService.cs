using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows open-file dialogs.
    /// </summary>
    public interface IOpenFileDialogService
    {
        /// <summary>
        /// Lets the user choose one file; returns whether one was chosen.
        /// </summary>
        bool Show(string caption, out string filePath);
        bool Show(string caption, string filter, out string filePath);
        bool Show(string caption, string filter, string initialPath, out string filePath);

        /// <summary>
        /// Lets the user choose several files; returns whether any were chosen.
        /// </summary>
        bool Show(string caption, out string[] filePaths);
        bool Show(string caption, string filter, out string[] filePaths);
        bool Show(string caption, string filter, string initialPath, out string[] filePaths);

        /// <summary>
        /// Awaitable form: the result tells whether a file was chosen and gives the path or paths.
        /// </summary>
        Task<OpenFileDialogResult> ShowAsync(string caption);
        Task<OpenFileDialogResult> ShowAsync(string caption, string filter);
        Task<OpenFileDialogResult> ShowAsync(string caption, string filter, string initialPath);
        Task<OpenFileDialogResult> ShowAsync(string caption, bool multiselect);
        Task<OpenFileDialogResult> ShowAsync(string caption, string filter, bool multiselect);
        Task<OpenFileDialogResult> ShowAsync(string caption, string filter, string initialPath, bool multiselect);
    }
}
