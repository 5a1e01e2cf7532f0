/*
 * Shows the WPF save-file dialog and reports the chosen path, either as a Task or, through the
 * Show overloads, by blocking and filling an out parameter. Every overload ends in the
 * three-argument ShowAsync. That method builds the dialog in an action run on the application
 * dispatcher, inline when the caller is on the UI thread and queued otherwise, and hands the
 * outcome back through a TaskCompletionSource. The folder, file name and filter presets follow the
 * same rules as the open-file dialog, using private copies of GetDefaultExt and GetFilterIndex.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

using Microsoft.Win32;

namespace SelbeVio.Dashboard.Resources.Services;

public class SaveFileDialogService : ISaveFileDialogService
{
    #region Methods

    /// <summary>
    /// A missing filter and initial path are passed on as empty strings.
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
    /// Blocks until the dialog closes; on the UI thread the dialog is shown directly.
    /// </summary>
    public bool Show(string caption, string filter, string initialPath, out string filePath)
    {
        // The save dialog has no multiselect, so the result carries a single path, which is empty
        // when the dialog was cancelled.
        var result = ShowAsync(caption, filter, initialPath).GetAwaiter().GetResult();
        filePath = result.FilePath;
        return result.Success;
    }

    public Task<SaveFileDialogResult> ShowAsync(string caption)
    {
        return ShowAsync(caption, string.Empty, string.Empty);
    }

    public Task<SaveFileDialogResult> ShowAsync(string caption, string filter)
    {
        return ShowAsync(caption, filter, string.Empty);
    }

    public Task<SaveFileDialogResult> ShowAsync(string caption, string filter, string initialPath)
    {
        // Completed only once, at the end of showDialog, after ShowDialog has returned.
        var completion = new TaskCompletionSource<SaveFileDialogResult>();

        var showDialog = new Action(() =>
        {
            // With CheckFileExists off, the dialog accepts a name for a file that does not exist yet.
            var dialog = new SaveFileDialog()
            {
                CheckFileExists = false,
                CheckPathExists = true,
                Filter = filter,
                Title = caption,
            };

            #region Directory

            // The preset extension comes from the first pattern in the filter; for example
            // "CSV|*.csv" gives ".csv". It is empty when the filter is empty.
            dialog.DefaultExt = GetDefaultExt(filter);
            if (string.IsNullOrWhiteSpace(initialPath))
            {
                dialog.InitialDirectory = string.Empty;
                dialog.FileName = string.Empty;
                dialog.FilterIndex = 1;
            }
            else
            {
                // An existing folder opens with a blank name. Any other path is split into a
                // folder and a proposed file name, and the filter whose pattern has the same
                // extension is preselected.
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

            var mainWindow = Application.Current.MainWindow;
            bool? result;
            // The helper wraps only the modal call and is disposed once the dialog closes.
            using (new Win32CenterDialogHelper(new WindowInteropHelper(mainWindow).Handle))
            {
                result = dialog.ShowDialog(mainWindow);
            }

            // Success needs ShowDialog to return true; otherwise the path reported is an empty
            // string.
            completion.SetResult(new SaveFileDialogResult(result != null && (bool)result, result != null && (bool)result ? dialog.FileName : string.Empty));
        });

        // The action runs inline on the UI thread, so the blocking Show overload never waits for
        // work queued to the very thread it is blocking.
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
    /// Parts at odd indices are pattern lists separated by ';', and the first non-empty extension
    /// found is returned.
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
    /// Example: the filter "Text|*.txt|CSV|*.csv" with ".CSV" returns 2; an extension that matches
    /// nothing returns 1.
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
