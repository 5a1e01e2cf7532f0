namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Outcome of a save-file dialog: whether a path was chosen, and the path.
    /// </summary>
    public class SaveFileDialogResult
    {
        public SaveFileDialogResult(bool success, string filePath)
        {
            Success = success;
            FilePath = filePath;
        }

        public bool Success { get; private set; }

        public string FilePath { get; private set; }
    }
}
