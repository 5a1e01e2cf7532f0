/*
 * Shows a themed message box inside a MaterialDesign DialogHost and returns the result the user
 * chose. Every ShowMessageBox and ShowMessageBoxAsync overload forwards to
 * ShowMessageBoxCoreAsync. For each argument left out, the overloads use an empty caption, the OK
 * button, no image, or the default result that StandardMessageBoxViewModel derives from the
 * button. The async overloads return the core task directly. The synchronous ones hand it to
 * CallSynchronous, which starts it through Task.Run and blocks on UIThreadHelper.Wait until the
 * dialog closes. ShowMessageBoxCoreAsync passes all of its view, view model and dialog-host work
 * to UIThreadHelper.RunAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

using MaterialDesignThemes.Wpf;

using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.ViewModels;
using SelbeVio.Dashboard.Resources.Views;

namespace SelbeVio.Dashboard.Resources.Services
{
    public class StandardMessageBoxService : IStandardMessageBoxService
    {
        #region Methods

        /// <summary>
        /// The lambda only awaits the core task, so CallSynchronous returns the same result that
        /// ShowMessageBoxAsync would give.
        /// </summary>
        public StandardMessageBoxResult ShowMessageBox(string messageBoxText)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, string.Empty, StandardMessageBoxButton.OK, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(StandardMessageBoxButton.OK)));
        }

        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton button)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, string.Empty, button, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(button)));
        }

        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton button, StandardMessageBoxImage image)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, string.Empty, button, image, StandardMessageBoxViewModel.GetDefaultResultFromButton(button)));
        }

        /// <summary>
        /// An explicit defaultResult replaces the one GetDefaultResultFromButton would give for the
        /// button.
        /// </summary>
        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton button, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, string.Empty, button, image, defaultResult));
        }

        /// <summary>
        /// With a caption but no button, the box shows OK and uses the default result for OK.
        /// </summary>
        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, caption, StandardMessageBoxButton.OK, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(StandardMessageBoxButton.OK)));
        }

        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton button)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, caption, button, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(button)));
        }

        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton button, StandardMessageBoxImage image)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, caption, button, image, StandardMessageBoxViewModel.GetDefaultResultFromButton(button)));
        }

        public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton button, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () => await ShowMessageBoxCoreAsync(messageBoxText, caption, button, image, defaultResult));
        }

        /// <summary>
        /// Returns the core task as it is, so the caller awaits the dialog without blocking any
        /// thread.
        /// </summary>
        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, string.Empty, StandardMessageBoxButton.OK, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(StandardMessageBoxButton.OK));
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton button)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, string.Empty, button, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(button));
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton button, StandardMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, string.Empty, button, image, StandardMessageBoxViewModel.GetDefaultResultFromButton(button));
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton button, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, string.Empty, button, image, defaultResult);
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, caption, StandardMessageBoxButton.OK, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(StandardMessageBoxButton.OK));
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton button)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, caption, button, StandardMessageBoxImage.None, StandardMessageBoxViewModel.GetDefaultResultFromButton(button));
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton button, StandardMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, caption, button, image, StandardMessageBoxViewModel.GetDefaultResultFromButton(button));
        }

        public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton button, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(messageBoxText, caption, button, image, defaultResult);

        }
        /// <summary>
        /// Takes every option explicitly and applies no defaults of its own; the overloads above
        /// supply them.
        /// </summary>
        public Task<StandardMessageBoxResult> ShowMessageBoxCoreAsync(string messageBoxText, string caption, StandardMessageBoxButton button, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult)
        {
            return UIThreadHelper.RunAsync(async () =>
            {
                // The view model lives only while the dialog is open. It is built before the view
                // that binds to it and disposed once the awaited result has come back.
                using (var vm = new StandardMessageBoxViewModel(messageBoxText, caption, button, image, defaultResult))
                {
                    var v = new StandardMessageBoxView { DataContext = vm };
                    // The host is made visible just before the dialog is shown and collapsed right
                    // after it closes, in that order around the await.
                    var dialogHost = DialogHostLocator.GetDialogHost();
                    dialogHost.Visibility = System.Windows.Visibility.Visible;
                    // DialogHostEx.ShowDialog completes when the dialog closes, giving the value
                    // passed on closing. That value is unboxed to StandardMessageBoxResult, so the
                    // cast throws if the dialog closes with any other value, including null.
                    var result = (StandardMessageBoxResult)await DialogHostEx.ShowDialog(dialogHost, v);
                    dialogHost.Visibility = System.Windows.Visibility.Collapsed;
                    return result;
                }
            });
        }

        #endregion Methods

        #region Aid methods

        /// <summary>
        /// Task.Run moves the work off the calling thread. When the caller owns a dispatcher (such
        /// as the UI thread), a nested dispatcher frame keeps pumping messages while waiting, so the
        /// dialog's work queued to that thread can still run.
        /// </summary>
        protected static TData CallSynchronous<TData>(Func<Task<TData>> action)
        {
            // TData is the message box result for every synchronous overload, each of which passes
            // a lambda that awaits ShowMessageBoxCoreAsync.
            return UIThreadHelper.Wait(Task.Run(action));
        }

        #endregion Aid methods
    }
}
