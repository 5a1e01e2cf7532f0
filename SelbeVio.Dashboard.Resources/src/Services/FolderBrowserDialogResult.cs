namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Outcome of a folder browser dialog: whether a folder was chosen, and its path.
    /// </summary>
    public class FolderBrowserDialogResult
    {
        public FolderBrowserDialogResult(bool success, string directoryPath)
        {
            Success = success;
            DirectoryPath = directoryPath;
        }

        public bool Success { get; private set; }

        public string DirectoryPath { get; private set; }
    }
}
