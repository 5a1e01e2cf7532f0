/*
 * Shows a modal message box with one to four caller-named buttons, an optional caption and image,
 * and a default result. It offers two kinds of call: forms that block until the user answers, and
 * forms that return an awaitable task. Each public overload only fills the fixed eight-argument
 * list of the private core method. A missing caption or button becomes null and a missing image
 * becomes CustomMessageBoxImage.None. The core method builds the view model and view, makes the
 * shared dialog host visible, awaits the dialog, collapses the host and casts the close value to
 * the result enum.
 */
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.ViewModels;
using SelbeVio.Dashboard.Resources.Views;
using System;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Every overload funnels into ShowMessageBoxCoreAsync, so buttons, caption, image and default
    /// result are handled in one place. Unused button slots are passed as null; the number in the
    /// method name is how many button texts are supplied, in order.
    /// </summary>
    public class CustomMessageBoxService : ICustomMessageBoxService
    {
        /// <summary>
        /// When no default result is supplied, Custom1 is passed, tying the default to the first
        /// button.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string buttonText1)
        {
            // The blocking forms run the dialog through CallSynchronous, which starts it on a
            // thread-pool thread and blocks the caller until the user answers.
            return CallSynchronous(async () =>
            {
                // Only the text and the first button are filled. For example,
                // ShowMessageBox1("Saved", "OK") reaches the core as text "Saved", caption null,
                // buttons "OK", null, null, null, image None and default Custom1.
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, null, null, null,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// The compiler picks this over ShowMessageBox1(text, caption, buttonText1) because the
        /// third argument is a CustomMessageBoxImage, not a string. The image is forwarded and the
        /// caption slot stays null.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string buttonText1,
            CustomMessageBoxImage image)
        {
            // The async lambda gives CallSynchronous the Func<Task<T>> it expects, and the call
            // returns only when that task has a result.
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, null, null, null,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This takes three strings, the same shape as ShowMessageBox2(text, buttonText1,
        /// buttonText2). Only the method name decides whether the second string is a caption or a
        /// button. For example, ShowMessageBox1("Delete?", "Confirm", "OK") shows one button "OK"
        /// with "Confirm" as caption.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string caption, string buttonText1)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, null, null, null,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the fullest one-button blocking form. No ShowMessageBox1 overload takes a
        /// defaultResult, so in this family the default is always Custom1.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string caption, string buttonText1,
            CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, null, null, null,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// The awaitable forms return the core task directly, without the extra Task.Run hop the
        /// blocking forms take.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string buttonText1)
        {
            // The core task is returned as is, so the caller awaits the same task the UI-thread
            // work produces and gets its result without another wrapper.
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, null, null, null,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This is the awaitable twin of the blocking text, button and image form, with the caption
        /// left null.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string buttonText1,
            CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, null, null, null,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This has three strings like the blocking caption form, so the same care applies: the
        /// second string is the caption, not a button.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string caption,
            string buttonText1)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, null, null, null,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This is the fullest awaitable one-button form. Caption, button and image are passed
        /// through and the default stays Custom1.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string caption,
            string buttonText1, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, null, null, null,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// With two buttons and no explicit default result, Custom1 is still used, so the first
        /// button stays the default.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string buttonText1, string buttonText2)
        {
            // For example, ShowMessageBox2("Overwrite?", "Yes", "No") reaches the core with
            // buttons "Yes", "No", null, null, caption null and image None.
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, null, null,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// The compiler picks this over ShowMessageBox2(text, caption, buttonText1, buttonText2)
        /// because the fourth argument is an image, not a string.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string buttonText1, string buttonText2,
            CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, null, null,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// The defaultResult passed here goes unchanged to the view model, so the caller must
        /// choose a value that matches one of the buttons shown.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string buttonText1, string buttonText2,
            CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () =>
            {
                // defaultResult is forwarded without any check here against the two buttons given.
                // A value such as Custom3 still reaches the view model even though only two button
                // texts were supplied.
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, null, null,
                    image, defaultResult
                );
            });
        }

        /// <summary>
        /// This takes four strings: text, caption, then two buttons. ShowMessageBox3(text,
        /// buttonText1, buttonText2, buttonText3) has the same four-string shape, so the method
        /// name again decides what the second string means.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string caption, string buttonText1,
            string buttonText2)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, null, null,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// Caption and image are both forwarded here, and the default result is fixed to Custom1.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string caption, string buttonText1,
            string buttonText2, CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, null, null,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the fullest two-button blocking form. Each other ShowMessageBox2 overload
        /// matches it with caption null, image None or default Custom1 filled in.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string caption, string buttonText1,
            string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, null, null,
                    image, defaultResult
                );
            });
        }

        /// <summary>
        /// This is the awaitable form of the plain two-button call: no caption, image None and
        /// default Custom1.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string buttonText1,
            string buttonText2)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, null, null,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This is like the form above, but the image is passed through instead of None.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string buttonText1,
            string buttonText2, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, null, null,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable form forwards defaultResult without change, like its blocking twin.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string buttonText1,
            string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, null, null,
                image, defaultResult
            );
        }

        /// <summary>
        /// This is awaitable with a caption. Its four strings are text, caption and two buttons, in
        /// that order.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, null, null,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable form has a caption and an image, and the default stays Custom1.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, null, null,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This is the fullest awaitable two-button form, with each of the eight core arguments
        /// taken from the caller except the two unused button slots.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, null, null,
                image, defaultResult
            );
        }

        /// <summary>
        /// The three-button forms pass null for the fourth button slot, keeping the argument order
        /// the same as the four-button forms.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string buttonText1, string buttonText2,
            string buttonText3)
        {
            return CallSynchronous(async () =>
            {
                // Three buttons fill slots one to three and slot four stays null. For example,
                // ShowMessageBox3("Save changes?", "Save", "Discard", "Cancel") reaches the core
                // as "Save", "Discard", "Cancel", null, with default Custom1.
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, buttonText3, null,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// The image selects this overload over the caption form, which would need a fifth string.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string buttonText1, string buttonText2,
            string buttonText3, CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, buttonText3, null,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the three-button form with an explicit default result and no caption.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string buttonText1, string buttonText2,
            string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, buttonText3, null,
                    image, defaultResult
                );
            });
        }

        /// <summary>
        /// This takes five strings: text, caption and three buttons. ShowMessageBox4(text,
        /// buttonText1, buttonText2, buttonText3, buttonText4) also takes five strings, and there
        /// the second string would be a button.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string caption, string buttonText1,
            string buttonText2, string buttonText3)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, buttonText3, null,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the caption and image form. The default result stays Custom1.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string caption, string buttonText1,
            string buttonText2, string buttonText3, CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, buttonText3, null,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the fullest three-button blocking form. Only the fourth button slot is fixed, to
        /// null.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string caption, string buttonText1,
            string buttonText2, string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, buttonText3, null,
                    image, defaultResult
                );
            });
        }

        /// <summary>
        /// This is the awaitable form of the plain three-button call.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string buttonText1,
            string buttonText2, string buttonText3)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, buttonText3, null,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable three-button form has an image and no caption.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string buttonText1,
            string buttonText2, string buttonText3, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, buttonText3, null,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable three-button form takes an explicit default and no caption.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string buttonText1,
            string buttonText2, string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, buttonText3, null,
                image, defaultResult
            );
        }

        /// <summary>
        /// This awaitable form takes five strings, the caption being the second.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, buttonText3, null,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable three-button form has a caption and an image, and the default stays
        /// Custom1.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, buttonText3, null,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This is the fullest awaitable three-button form.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image,
            CustomMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, buttonText3, null,
                image, defaultResult
            );
        }

        /// <summary>
        /// The four-button forms fill every slot, so all four button texts are passed through as
        /// given.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string buttonText1, string buttonText2,
            string buttonText3, string buttonText4)
        {
            return CallSynchronous(async () =>
            {
                // Every button slot is filled from the caller. For example,
                // ShowMessageBox4("Choose", "A", "B", "C", "D") passes buttons "A" to "D" in
                // order, with caption null.
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, buttonText3, buttonText4,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the four-button form with an image and no caption.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string buttonText1, string buttonText2,
            string buttonText3, string buttonText4, CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, buttonText3, buttonText4,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the four-button form with an explicit default result and no caption.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string buttonText1, string buttonText2,
            string buttonText3, string buttonText4, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, null, buttonText1, buttonText2, buttonText3, buttonText4,
                    image, defaultResult
                );
            });
        }

        /// <summary>
        /// This takes six strings: text, caption and four buttons. No other method in this class
        /// takes six strings.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string caption, string buttonText1,
            string buttonText2, string buttonText3, string buttonText4)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, buttonText3, buttonText4,
                    CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This form has a caption and an image, and the default stays Custom1.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string caption, string buttonText1,
            string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, buttonText3, buttonText4,
                    image, CustomMessageBoxResult.Custom1
                );
            });
        }

        /// <summary>
        /// This is the fullest blocking form of all, and no core argument is fixed here.
        /// </summary>
        public CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string caption, string buttonText1,
            string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image,
            CustomMessageBoxResult defaultResult)
        {
            return CallSynchronous(async () =>
            {
                return await ShowMessageBoxCoreAsync(
                    messageBoxText, caption, buttonText1, buttonText2, buttonText3, buttonText4,
                    image, defaultResult
                );
            });
        }

        /// <summary>
        /// This is the awaitable form of the plain four-button call.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string buttonText1,
            string buttonText2, string buttonText3, string buttonText4)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, buttonText3, buttonText4,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable four-button form has an image and no caption.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string buttonText1,
            string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, buttonText3, buttonText4,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable four-button form takes an explicit default and no caption.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string buttonText1,
            string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image,
            CustomMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, null, buttonText1, buttonText2, buttonText3, buttonText4,
                image, defaultResult
            );
        }

        /// <summary>
        /// This awaitable four-button form has a caption, image None and default Custom1.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3, string buttonText4)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, buttonText3, buttonText4,
                CustomMessageBoxImage.None, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This awaitable form has a caption and an image, and the default stays Custom1.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, buttonText3, buttonText4,
                image, CustomMessageBoxResult.Custom1
            );
        }

        /// <summary>
        /// This is the fullest awaitable form, and the caller supplies each core argument.
        /// </summary>
        public Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image,
            CustomMessageBoxResult defaultResult)
        {
            return ShowMessageBoxCoreAsync(
                messageBoxText, caption, buttonText1, buttonText2, buttonText3, buttonText4,
                image, defaultResult
            );
        }

        /// <summary>
        /// This is the single path that builds and shows the message box. All of it runs through
        /// UIThreadHelper.RunAsync, because the view and the dialog host are WPF elements that have
        /// to be created and touched on the UI thread.
        /// </summary>
        private Task<CustomMessageBoxResult> ShowMessageBoxCoreAsync(string messageBoxText, string caption,
            string buttonText1, string buttonText2, string buttonText3, string buttonText4,
            CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            // The view model, the view and both visibility changes are all made inside this one
            // lambda. They happen in the order shown: create, show the host, await the dialog,
            // hide the host, cast the result.
            return UIThreadHelper.RunAsync(async () =>
            {
                // The view model is disposed when the dialog closes, so nothing may keep hold of
                // it after the result is returned.
                using (var vm = new CustomMessageBoxViewModel(messageBoxText, caption, buttonText1, buttonText2,
                    buttonText3, buttonText4, image, defaultResult))
                {
                    // A new view is created for each call and given this call's view model as
                    // DataContext, so two calls never share a view instance.
                    var view = new CustomMessageBoxView
                    {
                        DataContext = vm
                    };

                    // The dialog host is shown only while the dialog is open and collapsed again
                    // afterwards, so the overlay is hidden whenever no dialog is active.
                    var dh = DialogHostLocator.GetDialogHost();

                    // The host is made visible before the dialog is awaited, because the await
                    // does not return until the dialog has closed.
                    dh.Visibility = System.Windows.Visibility.Visible;

                    // If ShowDialog throws, the line that collapses the host is skipped and the
                    // host stays visible.
                    var result = await DialogHostEx.ShowDialog(dh, view);

                    // This line runs only after the awaited dialog has produced its close value,
                    // so the host is hidden only once the user has answered.
                    dh.Visibility = System.Windows.Visibility.Collapsed;

                    // This is a direct cast, so the close parameter must be a
                    // CustomMessageBoxResult. A null or other value throws here instead of mapping
                    // to a default.
                    return (CustomMessageBoxResult) result;
                }
            });
        }

        /// <summary>
        /// Task.Run moves the work off the calling thread. When the caller owns a dispatcher (such
        /// as the UI thread), a nested dispatcher frame keeps pumping messages while waiting, so the
        /// dialog's work queued to that thread can still run.
        /// </summary>
        protected static TData CallSynchronous<TData>(Func<Task<TData>> action)
        {
            // The Func<Task<TData>> overload of Task.Run returns a proxy task that completes with
            // the inner task's result. Wait therefore receives the dialog's answer itself, not a
            // task that wraps it.
            return UIThreadHelper.Wait(Task.Run(action));
        }
    }
}
