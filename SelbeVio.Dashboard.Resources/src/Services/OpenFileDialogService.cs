/*
 * Shows the WPF open-file dialog and reports the chosen path or paths, either as a Task or,
 * through the Show overloads, by blocking and filling an out parameter. Every overload ends in the
 * four-argument ShowAsync, which fills in empty strings for a missing filter or initial path and
 * false for multiselect. That method builds the dialog inside an action run on the application
 * dispatcher: at once when the caller is already on the UI thread, otherwise queued. A
 * TaskCompletionSource carries the outcome back to the caller. GetDefaultExt and GetFilterIndex
 * read the same filter string to preset the default extension and the selected filter.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

using Microsoft.Win32;

namespace SelbeVio.Dashboard.Resources.Services;

public class OpenFileDialogService : IOpenFileDialogService
{
    #region Methods

    /// <summary>
    /// Passes an empty filter and initial path on, so the dialog gets no filter entries and no
    /// preset folder or file name.
    /// </summary>
    public bool Show(string caption, out string filePath)
    {
        return Show(caption, string.Empty, string.Empty, out filePath);
    }

    public bool Show(string caption, string filter, out string filePath)
    {
        return Show(caption, filter, string.Empty, out filePath);
    }

    /// <summary>
    /// Blocks the caller until the dialog closes; on the UI thread the dialog is shown directly.
    /// </summary>
    public bool Show(string caption, string filter, string initialPath, out string filePath)
    {
        // Passes multiselect false, so the result holds at most one path, which is read back here
        // through FilePath.
        var result = ShowAsync(caption, filter, initialPath, false).GetAwaiter().GetResult();
        filePath = result.FilePath;
        return result.Success;
    }
    
    public bool Show(string caption, out string[] filePaths)
    {
        return Show(caption, string.Empty, string.Empty, out filePaths);
    }

    public bool Show(string caption, string filter, out string[] filePaths)
    {
        return Show(caption, filter, string.Empty, out filePaths);
    }

    /// <summary>
    /// Same blocking pattern with multiselect true; FilePaths is empty unless the dialog returned
    /// true.
    /// </summary>
    public bool Show(string caption, string filter, string initialPath, out string[] filePaths)
    {
        var result = ShowAsync(caption, filter, initialPath, true).GetAwaiter().GetResult();
        filePaths = result.FilePaths;
        return result.Success;
    }

    public Task<OpenFileDialogResult> ShowAsync(string caption)
    {
        return ShowAsync(caption, string.Empty, string.Empty, false);
    }

    public Task<OpenFileDialogResult> ShowAsync(string caption, string filter)
    {
        return ShowAsync(caption, filter, string.Empty, false);
    }

    public Task<OpenFileDialogResult> ShowAsync(string caption, string filter, string initialPath)
    {
        return ShowAsync(caption, filter, initialPath, false);
    }

    public Task<OpenFileDialogResult> ShowAsync(string caption, bool multiselect)
    {
        return ShowAsync(caption, string.Empty, string.Empty, multiselect);
    }

    public Task<OpenFileDialogResult> ShowAsync(string caption, string filter, bool multiselect)
    {
        return ShowAsync(caption, filter, string.Empty, multiselect);
    }

    public Task<OpenFileDialogResult> ShowAsync(string caption, string filter, string initialPath, bool multiselect)
    {
        // SetResult is called in one place only, at the end of showDialog, so the returned task
        // finishes when the dialog closes, whether the dialog was shown at once or queued.
        var completion = new TaskCompletionSource<OpenFileDialogResult>();

        var showDialog = new Action(() =>
        {
            // CheckFileExists and CheckPathExists make the dialog accept only an existing file in
            // an existing folder.
            var dialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = filter,
                Title = caption,
                Multiselect = multiselect
            };

            #region Directory

            // Example: the filter "Text|*.txt;*.log|All|*.*" gives ".txt", and an empty filter
            // gives an empty DefaultExt.
            dialog.DefaultExt = GetDefaultExt(filter);
            if (string.IsNullOrWhiteSpace(initialPath))
            {
                dialog.InitialDirectory = string.Empty;
                dialog.FileName = string.Empty;
                dialog.FilterIndex = 1;
            }
            else
            {
                // A path naming an existing folder opens there with no file preselected; any other
                // path is split. Example: "data\report.log" gives the folder "data", the name
                // "report.log" and, with the filter above, index 1, because .log is in the first
                // entry.
                if (Directory.Exists(initialPath))
                {
                    dialog.InitialDirectory = initialPath;
                    dialog.FileName = string.Empty;
                    dialog.FilterIndex = 1;
                }
                else
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(initialPath);
                    dialog.FileName = Path.GetFileName(initialPath);
                    dialog.FilterIndex = GetFilterIndex(filter, Path.GetExtension(initialPath));
                }
            }

            #endregion Directory

            // The main window is both the owner of the dialog and the source of the handle given
            // to Win32CenterDialogHelper, which is disposed as soon as ShowDialog returns.
            var mainWindow = Application.Current.MainWindow;
            bool? result;
            using (new Win32CenterDialogHelper(new WindowInteropHelper(mainWindow).Handle))
            {
                result = dialog.ShowDialog(mainWindow);
            }

            OpenFileDialogResult openFileDialogResult;
            if (multiselect)
            {
                // ShowDialog returns true only when the user confirms a choice; null or false
                // gives Success false and an empty array, so the caller gets no paths on cancel.
                openFileDialogResult = new OpenFileDialogResult(result != null && (bool)result, result != null && (bool)result ? dialog.FileNames : Array.Empty<string>());
            }
            else
            {
                openFileDialogResult = new OpenFileDialogResult(result != null && (bool)result, result != null && (bool)result ? new[] { dialog.FileName } : Array.Empty<string>());
            }
            completion.SetResult(openFileDialogResult);
        });

        // On the dispatcher thread the action runs inline. If it were queued there, a blocking
        // Show overload would wait on a task whose action could only run after that wait ended.
        if (Application.Current.Dispatcher.CheckAccess())
        {
            showDialog();
        }
        else
        {
            Application.Current.Dispatcher.BeginInvoke(showDialog);
        }

        return completion.Task;
    }

    /// <summary>
    /// Reads the filter as description|pattern pairs and takes the parts at odd indices. It returns
    /// the first extension found in any pattern. A trailing unpaired part is ignored, because count
    /// is Length / 2.
    /// </summary>
    private static string GetDefaultExt(string filter)
    {
        var filterArray = filter.Split('|');

        var count = filterArray.Length / 2;
        for (var i = 0; i < count; i++)
        {
            var extensions = filterArray[i * 2 + 1].Split(';');
            foreach (var extension in extensions)
            {
                var ext = Path.GetExtension(extension);
                if (!string.IsNullOrEmpty(ext))
                {
                    return ext;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the 1-based position of the first pair whose pattern list holds varExtension,
    /// compared without regard to case, so ".LOG" matches "*.log". With no match, or an empty
    /// filter, it returns 1.
    /// </summary>
    private static int GetFilterIndex(string filter, string varExtension)
    {
        var filterArray = filter.Split('|');
        var count = filterArray.Length / 2;

        for (var i = 0; i < count; i++)
        {
            var extensions = filterArray[i * 2 + 1].Split(';');
            foreach (var extension in extensions)
            {
                if (string.Equals(Path.GetExtension(extension), varExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    // File dialog index is 1 based
                    return i + 1;
                }
            }
        }
        return 1;
    }

    #endregion Methods
}
