using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows save-file dialogs.
    /// </summary>
    public interface ISaveFileDialogService
    {
        /// <summary>
        /// Lets the user choose where to save; returns whether a path was chosen.
        /// </summary>
        bool Show(string caption, out string filePath);
        bool Show(string caption, string filter, out string filePath);
        bool Show(string caption, string filter, string initialPath, out string filePath);

        /// <summary>
        /// Awaitable form: the result tells whether a path was chosen and gives it.
        /// </summary>
        Task<SaveFileDialogResult> ShowAsync(string caption);
        Task<SaveFileDialogResult> ShowAsync(string caption, string filter);
        Task<SaveFileDialogResult> ShowAsync(string caption, string filter, string initialPath);
    }
}
