/*
 * Puts message boxes, folder browser, open and save file dialogs, update progress windows and the
 * crash report behind one ICommonDialogService. Every message box overload, blocking or awaitable,
 * narrows step by step to a five-argument form. Each step fills in a default: an empty caption,
 * the OK button, no image, and a default result derived from the buttons. The awaitable path ends
 * in ShowMessageBoxCoreAsync, and the blocking path runs that same method through CallSynchronous.
 * The file, folder and most update progress overloads forward to helper services that the instance
 * creates for itself, while the crash report service is looked up in the Splat locator on each
 * call.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;
using Splat;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.ViewModels;
using SelbeVio.Dashboard.Resources.Views;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// The dialogs the tabs use, behind one service: message boxes in the dialog host, the folder,
    /// open and save file dialogs, the update progress window and the crash report.
    /// </summary>
    public class CommonDialogService : ICommonDialogService
    {
        /// <summary>
        /// These four helpers are constructed here with new, not resolved from the locator, so
        /// every call of one kind on this instance goes through the same helper object.
        /// </summary>
        private readonly IFolderBrowserDialogService folderBrowserDialog = new FolderBrowserDialogService();
        private readonly IOpenFileDialogService openFileDialog = new OpenFileDialogService();
        private readonly ISaveFileDialogService saveFileDialog = new SaveFileDialogService();
        private readonly IUpdateProgressService updateProgress = new UpdateProgressService();

        #region Message box

        /// <summary>
        /// All the shorter blocking ShowMessageBox forms end here, and this is the only one that
        /// blocks. Trace for ShowMessageBox("Saved"): caption becomes string.Empty, buttons OK,
        /// image None, and defaultResult comes from GetDefaultResultFromButton(OK); then
        /// CallSynchronous waits for the answer.
        /// </summary>
        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult)
        {
            return CallSynchronous(() => ShowMessageBoxCoreAsync(messageBoxText, caption, buttons, image, defaultResult));
        }

        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image)
        {
            // The default result is not fixed here but derived from the buttons by
            // MessageBoxViewModel, so it follows whatever button set the caller picks.
            return ShowMessageBox(messageBoxText, caption, buttons, image, MessageBoxViewModel.GetDefaultResultFromButton(buttons));
        }

        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption, WpfMessageBoxButton buttons)
        {
            return ShowMessageBox(messageBoxText, caption, buttons, WpfMessageBoxImage.None);
        }

        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption)
        {
            return ShowMessageBox(messageBoxText, caption, WpfMessageBoxButton.OK);
        }

        /// <summary>
        /// Overloads without a caption pass string.Empty, not null, on to the caption-taking forms.
        /// </summary>
        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult)
        {
            return ShowMessageBox(messageBoxText, string.Empty, buttons, image, defaultResult);
        }

        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image)
        {
            return ShowMessageBox(messageBoxText, string.Empty, buttons, image);
        }

        public WpfMessageBoxResult ShowMessageBox(string messageBoxText, WpfMessageBoxButton buttons)
        {
            return ShowMessageBox(messageBoxText, string.Empty, buttons);
        }

        public WpfMessageBoxResult ShowMessageBox(string messageBoxText)
        {
            return ShowMessageBox(messageBoxText, string.Empty);
        }

        /// <summary>
        /// This is the awaitable counterpart of the blocking hub: it returns the task of
        /// ShowMessageBoxCoreAsync directly without waiting, and the shorter async overloads below
        /// fill in defaults exactly as the blocking ones do.
        /// </summary>
        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, caption, buttons, image, defaultResult);
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image)
        {
            return ShowMessageBoxAsync(messageBoxText, caption, buttons, image, MessageBoxViewModel.GetDefaultResultFromButton(buttons));
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons)
        {
            return ShowMessageBoxAsync(messageBoxText, caption, buttons, WpfMessageBoxImage.None);
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption)
        {
            return ShowMessageBoxAsync(messageBoxText, caption, WpfMessageBoxButton.OK);
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult)
        {
            return ShowMessageBoxAsync(messageBoxText, string.Empty, buttons, image, defaultResult);
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image)
        {
            return ShowMessageBoxAsync(messageBoxText, string.Empty, buttons, image);
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, WpfMessageBoxButton buttons)
        {
            return ShowMessageBoxAsync(messageBoxText, string.Empty, buttons);
        }

        public Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText)
        {
            return ShowMessageBoxAsync(messageBoxText, string.Empty);
        }

        /// <summary>
        /// Shows the box in the dialog host on the UI thread; the chosen button's result closes
        /// the dialog and is returned.
        /// </summary>
        private static Task<WpfMessageBoxResult> ShowMessageBoxCoreAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult)
        {
            return UIThreadHelper.RunAsync(async () =>
            {
                var view = new MessageBoxView
                {
                    DataContext = new MessageBoxViewModel(messageBoxText, caption, buttons, image, defaultResult)
                };

                // The host is made visible only while a box is open; the finally block collapses
                // it again even when ShowDialog throws, so a failed dialog does not leave the host
                // showing.
                var dialogHost = DialogHostLocator.GetDialogHost();
                dialogHost.Visibility = Visibility.Visible;
                try
                {
                    // DialogHostEx.ShowDialog completes with the parameter the box was closed
                    // with, and that object is unboxed here into the message box result.
                    return (WpfMessageBoxResult)await DialogHostEx.ShowDialog(dialogHost, view);
                }
                finally
                {
                    dialogHost.Visibility = Visibility.Collapsed;
                }
            });
        }

        #endregion

        #region Folder browser

        /// <summary>
        /// The folder, open file and save file overloads pass their arguments unchanged to the
        /// helper of that kind. Blocking forms report success as a bool with the path in the out
        /// parameter, while awaitable forms return a result object instead.
        /// </summary>
        public bool ShowFolderBrowserDialog(string caption, out string filePath)
        {
            return folderBrowserDialog.Show(caption, out filePath);
        }

        public bool ShowFolderBrowserDialog(string caption, string initialPath, out string directoryPath)
        {
            return folderBrowserDialog.Show(caption, initialPath, out directoryPath);
        }

        public Task<FolderBrowserDialogResult> ShowFolderBrowserDialogAsync(string caption)
        {
            return folderBrowserDialog.ShowAsync(caption);
        }

        public Task<FolderBrowserDialogResult> ShowFolderBrowserDialogAsync(string caption, string initialPath)
        {
            return folderBrowserDialog.ShowAsync(caption, initialPath);
        }

        #endregion

        #region Open file dialog

        public bool ShowOpenFileDialog(string caption, out string filePath)
        {
            return openFileDialog.Show(caption, out filePath);
        }

        public bool ShowOpenFileDialog(string caption, string filter, out string filePath)
        {
            return openFileDialog.Show(caption, filter, out filePath);
        }

        public bool ShowOpenFileDialog(string caption, string filter, string initialPath, out string filePath)
        {
            return openFileDialog.Show(caption, filter, initialPath, out filePath);
        }

        public bool ShowOpenFileDialog(string caption, out string[] filePaths)
        {
            return openFileDialog.Show(caption, out filePaths);
        }

        public bool ShowOpenFileDialog(string caption, string filter, out string[] filePaths)
        {
            return openFileDialog.Show(caption, filter, out filePaths);
        }

        public bool ShowOpenFileDialog(string caption, string filter, string initialPath, out string[] filePaths)
        {
            return openFileDialog.Show(caption, filter, initialPath, out filePaths);
        }

        public Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption)
        {
            return openFileDialog.ShowAsync(caption);
        }

        public Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter)
        {
            return openFileDialog.ShowAsync(caption, filter);
        }

        public Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter, string initialPath)
        {
            return openFileDialog.ShowAsync(caption, filter, initialPath);
        }

        /// <summary>
        /// The multiselect flag exists only in the awaitable forms; the blocking forms choose
        /// single or multiple selection by the type of the out parameter, string or string array.
        /// </summary>
        public Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, bool multiselect)
        {
            return openFileDialog.ShowAsync(caption, multiselect);
        }

        public Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter, bool multiselect)
        {
            return openFileDialog.ShowAsync(caption, filter, multiselect);
        }

        public Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter, string initialPath, bool multiselect)
        {
            return openFileDialog.ShowAsync(caption, filter, initialPath, multiselect);
        }

        #endregion

        #region Save file dialog

        public bool ShowSaveFileDialog(string caption, out string filePath)
        {
            return saveFileDialog.Show(caption, out filePath);
        }

        public bool ShowSaveFileDialog(string caption, string filter, out string filePath)
        {
            return saveFileDialog.Show(caption, filter, out filePath);
        }

        public bool ShowSaveFileDialog(string caption, string filter, string initialPath, out string filePath)
        {
            return saveFileDialog.Show(caption, filter, initialPath, out filePath);
        }

        public Task<SaveFileDialogResult> ShowSaveFileDialogAsync(string caption)
        {
            return saveFileDialog.ShowAsync(caption);
        }

        public Task<SaveFileDialogResult> ShowSaveFileDialogAsync(string caption, string filter)
        {
            return saveFileDialog.ShowAsync(caption, filter);
        }

        public Task<SaveFileDialogResult> ShowSaveFileDialogAsync(string caption, string filter, string initialPath)
        {
            return saveFileDialog.ShowAsync(caption, filter, initialPath);
        }

        #endregion

        #region Update progress

        /// <summary>
        /// All but two update progress overloads forward straight to the helper service; the two
        /// that take button settings go through this class's own six-argument overload below.
        /// </summary>
        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable)
        {
            updateProgress.Show(progressObservable);
        }

        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title)
        {
            updateProgress.Show(progressObservable, title);
        }

        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image)
        {
            updateProgress.Show(progressObservable, image);
        }

        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image)
        {
            updateProgress.Show(progressObservable, title, image);
        }

        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, int timeout)
        {
            updateProgress.Show(progressObservable, timeout);
        }

        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, int timeout)
        {
            updateProgress.Show(progressObservable, title, timeout);
        }

        /// <summary>
        /// This overload passes UpdateProgressImage.None to the local six-argument overload rather
        /// than to updateProgress, so it takes the BeginInvoke path too.
        /// </summary>
        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, int timeout, bool showButton, string buttonText)
        {
            ShowUpdateProgressDialog(progressObservable, title, UpdateProgressImage.None, timeout, showButton, buttonText);
        }

        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image, int timeout)
        {
            updateProgress.Show(progressObservable, image, timeout);
        }

        /// <summary>
        /// Like UpdateProgressService.Show, with the button shown from the start when buttonVisible
        /// is set, labelled buttonText. The window is opened modally later on the dispatcher.
        /// </summary>
        public void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image, int timeout, bool buttonVisible, string buttonText)
        {
            // BeginInvoke queues the work and returns at once, so this method returns before the
            // window exists, and ShowDialog blocks only inside the queued callback, not the
            // caller.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Hidden rather than Collapsed keeps the button's layout space when it is not
                // shown; a null buttonText falls back to the translated Close label.
                var progressView = new UpdateProgressView(new UpdateProgressViewModel(progressObservable, title, image, timeout,
                    buttonVisible ? Visibility.Visible : Visibility.Hidden, buttonText ?? Translations.Close));

                // When there is a main window, the progress window is owned by it and centred on
                // it; otherwise it is centred on the screen.
                var mainWindow = Application.Current?.MainWindow;
                if (mainWindow != null)
                {
                    progressView.Owner = mainWindow;
                    progressView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    progressView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                progressView.ShowDialog();
            }));
        }

        #endregion

        #region Exception

        /// <summary>
        /// Opens the crash report for the exception; closing it closes only its window.
        /// </summary>
        public void ShowExceptionDialog(Exception ex)
        {
            // The service is resolved from the locator at each call, so it has to be registered
            // before the first exception is shown here.
            Locator.Current.GetService<ICrashReportService>().ShowException(ex, CrashReportCloseType.Window);
        }

        public Task ShowExceptionDialogAsync(Exception ex)
        {
            return Locator.Current.GetService<ICrashReportService>().ShowExceptionAsync(ex, CrashReportCloseType.Window);
        }

        #endregion

        /// <summary>
        /// Runs the dialog from a pool thread and blocks until it is answered, as the other dialog
        /// services do; on a thread with a dispatcher a nested dispatcher frame keeps messages
        /// pumping while it waits.
        /// </summary>
        private static TData CallSynchronous<TData>(Func<Task<TData>> action)
        {
            // Task.Run starts the dialog work on a pool thread with no synchronization context, so
            // its awaits do not have to resume on the thread that is now blocked in Wait;
            // ShowMessageBoxCoreAsync moves the UI work itself onto the UI thread.
            return UIThreadHelper.Wait(Task.Run(action));
        }
    }
}
