using System;
using System.Linq;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Outcome of an open-file dialog. FilePath is the first chosen path, or string.Empty when
    /// nothing was chosen.
    /// </summary>
    public class OpenFileDialogResult
    {
        public OpenFileDialogResult(bool success, string[] filePaths)
        {
            Success = success;
            FilePaths = filePaths ?? Array.Empty<string>();
        }

        public bool Success { get; private set; }

        public string[] FilePaths { get; private set; }

        public string FilePath => FilePaths.FirstOrDefault() ?? string.Empty;
    }
}
