/*
 * Shows a folder picker owned by the application's main window and centred over it, then reports
 * whether the user confirmed and which folder was chosen. ShowAsync queues the dialog on the
 * application dispatcher and completes a TaskCompletionSource once the dialog closes. The blocking
 * Show overloads wait on that task and split its result into a bool and an out path. Overloads
 * without an initial path pass an empty string.
 */
using SelbeVio.Dashboard.Resources.Helpers;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Application = System.Windows.Application;
using FolderBrowserDialog = SelbeVio.Dashboard.Resources.Helpers.FolderBrowserDialog;

namespace SelbeVio.Dashboard.Resources.Services
{
    public class FolderBrowserDialogService : IFolderBrowserDialogService
    {
        /// <summary>
        /// Adapts a WPF Window to the WinForms IWin32Window owner type. Handle is read through
        /// WindowInteropHelper each time it is accessed.
        /// </summary>
        private class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(Window owner)
            {
                helper = new WindowInteropHelper(owner);
            }

            public IntPtr Handle
            {
                get { return helper.Handle; }
            }

            private WindowInteropHelper helper = null;
        }

        public bool Show(string caption, out string directoryPath)
        {
            return Show(caption, string.Empty, out directoryPath);
        }

        /// <summary>
        /// This blocks on the task. If it is called on the UI thread, a nested dispatcher frame
        /// is pushed so the BeginInvoke that ShowAsync queues can run while that thread waits.
        /// </summary>
        public bool Show(string caption, string initialPath, out string directoryPath)
        {
            var fbdResult = UIThreadHelper.Wait(ShowAsync(caption, initialPath));

            directoryPath = fbdResult.DirectoryPath;

            return fbdResult.Success;
        }

        public Task<FolderBrowserDialogResult> ShowAsync(string caption)
        {
            return ShowAsync(caption, string.Empty);
        }

        public Task<FolderBrowserDialogResult> ShowAsync(string caption, string initialPath)
        {
            var completion = new TaskCompletionSource<FolderBrowserDialogResult>();

            // BeginInvoke queues the dialog, so ShowAsync returns before the dialog appears, and
            // the task completes only after the user closes it.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                var dialog = new FolderBrowserDialog
                {
                    SelectedPath = initialPath,
                    Description = caption,
                    ShowNewFolderButton = true
                };

                bool result;

                var win32Window = new Win32Window(System.Windows.Application.Current.MainWindow);

                // The centring helper is created with the owner handle and disposed as soon as
                // ShowDialog returns.
                using (new Win32CenterDialogHelper(win32Window.Handle))
                {
                    result = dialog.ShowDialog(win32Window) == DialogResult.OK;
                }

                // Any answer other than OK yields an empty path, so the initial path is never
                // handed back as a selection.
                completion.SetResult(new FolderBrowserDialogResult(result, result ? dialog.SelectedPath : string.Empty));
            }));

            return completion.Task;
        }
    }
}
