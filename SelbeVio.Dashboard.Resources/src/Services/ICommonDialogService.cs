namespace SelbeVio.Dashboard.Resources.Services
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Each dialog has a blocking form and a Task form. Overloads with fewer arguments leave
    /// caption, buttons, image, default result, filter or initial path to the implementation.
    /// </summary>
    public interface ICommonDialogService
    {
        #region Message box

        /// <summary>
        /// The overloads without a caption take the message text first, followed directly by the
        /// buttons.
        /// </summary>
        WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption, WpfMessageBoxButton buttons);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText, string caption);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText, WpfMessageBoxButton buttons);

        WpfMessageBoxResult ShowMessageBox(string messageBoxText);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons, WpfMessageBoxImage image);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, WpfMessageBoxButton buttons);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, WpfMessageBoxButton buttons, WpfMessageBoxImage image);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, WpfMessageBoxButton buttons);

        Task<WpfMessageBoxResult> ShowMessageBoxAsync(string messageBoxText);

        #endregion

        #region Folder browser

        /// <summary>
        /// The blocking file and folder methods return whether the user confirmed. The out
        /// parameter must be assigned even when false is returned, so check the bool before using
        /// the path.
        /// </summary>
        bool ShowFolderBrowserDialog(string caption, out string filePath);

        bool ShowFolderBrowserDialog(string caption, string initialPath, out string directoryPath);

        Task<FolderBrowserDialogResult> ShowFolderBrowserDialogAsync(string caption);

        Task<FolderBrowserDialogResult> ShowFolderBrowserDialogAsync(string caption, string initialPath);
        #endregion

        #region Open file dialog

        bool ShowOpenFileDialog(string caption, out string filePath);

        bool ShowOpenFileDialog(string caption, string filter, out string filePath);

        bool ShowOpenFileDialog(string caption, string filter, string initialPath, out string filePath);

        /// <summary>
        /// These overloads differ from the single-path ones only by the out type. Declaring a
        /// string[] variable selects them.
        /// </summary>
        bool ShowOpenFileDialog(string caption, out string[] filePaths);

        bool ShowOpenFileDialog(string caption, string filter, out string[] filePaths);

        bool ShowOpenFileDialog(string caption, string filter, string initialPath, out string[] filePaths);

        /// <summary>
        /// A Task cannot carry out parameters, so the async forms return a result object instead.
        /// Multi-selection is requested through the multiselect flag.
        /// </summary>
        Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption);

        Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter);

        Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter, string initialPath);

        Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, bool multiselect);

        Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter, bool multiselect);

        Task<OpenFileDialogResult> ShowOpenFileDialogAsync(string caption, string filter, string initialPath, bool multiselect);
        #endregion

        #region Save file dialog

        bool ShowSaveFileDialog(string caption, out string filePath);

        bool ShowSaveFileDialog(string caption, string filter, out string filePath);

        bool ShowSaveFileDialog(string caption, string filter, string initialPath, out string filePath);

        Task<SaveFileDialogResult> ShowSaveFileDialogAsync(string caption);

        Task<SaveFileDialogResult> ShowSaveFileDialogAsync(string caption, string filter);

        Task<SaveFileDialogResult> ShowSaveFileDialogAsync(string caption, string filter, string initialPath);
        #endregion

        /// <summary>
        /// Display a dialog containing the updater package state and the progress of file download.
        /// </summary>
        /// <param name="progressObservable"> Observable to updater's package state and download progress.</param>
        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable);

        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title);

        /// <summary>
        /// Display a dialog containing the updater package state and the progress of file download.
        /// </summary>
        /// <param name="progressObservable"> Observable to updater's package state and download progress.</param>
        /// <param name="image"> Image of window. </param>
        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image);

        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image);

        /// <summary>
        /// Display a dialog containing the updater package state and the progress of file download.
        /// </summary>
        /// <param name="progressObservable"> Observable to updater's package state and download progress.</param>
        /// <param name="timeout"> A timeout for quit the dialog automatly, unit is second.</param>
        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, int timeout);

        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, int timeout);

        /// <summary>
        /// buttonText labels the button governed by the preceding bool. Only these two longest
        /// overloads take a button at all.
        /// </summary>
        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, int timeout, bool showButton, string buttonText);

        /// <summary>
        /// Display a dialog containing the updater package state and the progress of file download.
        /// </summary>
        /// <param name="progressObservable"> Observable to updater's package state and download progress.</param>
        /// <param name="image"> Image of window. </param>
        /// <param name="timeout"> A timeout for quit the dialog automatly, unit is second.</param>
        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image, int timeout);

        /// <summary>
        /// This is the fullest overload, combining title, image, timeout and button settings.
        /// </summary>
        void ShowUpdateProgressDialog(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image, int timeout, bool buttonVisible, string buttonText);

        /// <summary>
        /// Display a dialog containing the exception information.
        /// </summary>
        /// <param name="ex"> Exception instance. </param>
        void ShowExceptionDialog(Exception ex);

        /// <summary>
        /// Display a dialog containing the exception information.
        /// </summary>
        /// <param name="ex"> Exception instance. </param>
        Task ShowExceptionDialogAsync(Exception ex);
    }
}
