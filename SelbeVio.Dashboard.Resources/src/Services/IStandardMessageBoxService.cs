using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows message boxes with standard text, buttons, and icon.
    /// </summary>
    public interface IStandardMessageBoxService
    {
        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText);

        /// <summary>
        /// Displays a message box that has a message, title, and buttons, and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton buttons);

        /// <summary>
        /// The ShowMessageBox method calls the Show method to display a message box that has a specified message.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image);

        /// <summary>
        /// The ShowMessageBox method calls the Show method to display a message box that has a specified message, title bar caption, button, and icon; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <param name="defaultResult">A <see cref="StandardMessageBoxResult"/> value that specifies the default result of the message box.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult);

        /// <summary>
        /// The ShowMessageBox method calls the Show method to display a message box that has a specified message and title bar caption.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption);

        /// <summary>
        /// The ShowMessageBox method calls the Show method to display a message box that has a message, title bar caption, and button.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton buttons);

        /// <summary>
        /// The ShowMessageBox method calls the Show method to display a message box that has a message and title bar caption and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image);

        /// <summary>
        /// The ShowMessageBox method calls the Show method to display a message box that has a specified message, title bar caption, button, and icon; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <param name="defaultResult">A <see cref="StandardMessageBoxResult"/> value that specifies the default result of the message box.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult);

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText);

        /// <summary>
        /// Displays a message box that has a message, title, and buttons, and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton buttons);

        /// <summary>
        /// The ShowMessageBoxAsync method calls the Show method to display a message box that has a specified message.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image);

        /// <summary>
        /// The ShowMessageBoxAsync method calls the Show method to display a message box that has a specified message, title bar caption, button, and icon; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <param name="defaultResult">A <see cref="StandardMessageBoxResult"/> value that specifies the default result of the message box.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult);

        /// <summary>
        /// The ShowMessageBoxAsync method calls the Show method to display a message box that has a specified message and title bar caption.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption);

        /// <summary>
        /// The ShowMessageBoxAsync method calls the Show method to display a message box that has a message, title bar caption, and button.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton buttons);

        /// <summary>
        /// The ShowMessageBoxAsync method calls the Show method to display a message box that has a message and title bar caption and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image);

        /// <summary>
        /// The ShowMessageBoxAsync method calls the Show method to display a message box that has a specified message, title bar caption, button, and icon; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> containing the message to display.</param>
        /// <param name="caption">A <see cref="string"/> containing the title bar caption to display.</param>
        /// <param name="buttons">A <see cref="StandardMessageBoxButton"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="StandardMessageBoxImage"/> value that specifies the icon to display.</param>
        /// <param name="defaultResult">A <see cref="StandardMessageBoxResult"/> value that specifies the default result of the message box.</param>
        /// <returns>A <see cref="StandardMessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult);
    }

    /// <summary>
    /// Specifies the set of buttons displayed on a message box. Used as an argument of the <see cref="IStandardMessageBoxService"/>.
    /// </summary>
    public enum StandardMessageBoxButton
    {
        /// <summary>
        /// The message box displays an OK button.
        /// </summary>
        OK,
        /// <summary>
        /// The message box displays OK and Cancel buttons.
        /// </summary>
        OKCancel,
        /// <summary>
        /// The message box displays Yes and No buttons.
        /// </summary>
        YesNo,
        /// <summary>
        /// The message box displays Yes, No, and Cancel buttons.
        /// </summary>
        YesNoCancel
    }

    /// <summary>
    /// Specifies the result value returned by a <see cref="IStandardMessageBoxService"/>.
    /// </summary>
    public enum StandardMessageBoxResult
    {
        /// <summary>
        /// The message box returns no result.
        /// </summary>
        None,
        /// <summary>
        /// The result value of the message box is OK.
        /// </summary>
        OK,
        /// <summary>
        /// The result value of the message box is Cancel.
        /// </summary>
        Cancel,
        /// <summary>
        /// The result value of the message box is Yes.
        /// </summary>
        Yes,
        /// <summary>
        /// The result value of the message box is No.
        /// </summary>
        No
    }
}
