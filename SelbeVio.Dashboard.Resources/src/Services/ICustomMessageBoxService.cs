/*
 * Declares message boxes with one to four buttons whose labels the caller supplies. Each button
 * count comes in a blocking form and an awaitable form with the same parameters. Within each
 * count, the overloads add an optional caption before the labels, an image after them and, for two
 * to four buttons, a default result last. Results name buttons by position, Custom1 for the first
 * label, so callers map an answer back through the order in which they passed the labels.
 * Captions, images and defaults that an overload omits are chosen by the implementing service.
 */
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows message boxes whose one to four buttons carry caller-supplied
    /// labels. The result names the button chosen, Custom1 for the first.
    /// </summary>
    public interface ICustomMessageBoxService
    {
        /// <summary>
        /// Blocking form: a message box with 1 caller-labelled button, answered with Custom1.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string buttonText1);
        /// <summary>
        /// This is the same box with an icon; in every overload the image follows the button
        /// labels.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string buttonText1, CustomMessageBoxImage image);
        /// <summary>
        /// The three-string form reads as text, caption, label, since ShowMessageBox1 has only one
        /// button. For example, ShowMessageBox1("Done", "Export", "OK") shows the caption Export
        /// and one button labelled OK.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string caption, string buttonText1);
        CustomMessageBoxResult ShowMessageBox1(string messageBoxText, string caption, string buttonText1, CustomMessageBoxImage image);

        /// <summary>
        /// Awaitable form: a message box with 1 caller-labelled button, answered with Custom1.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string buttonText1);
        /// <summary>
        /// The awaitable forms keep exactly the parameter order of the blocking ones, so switching
        /// between them changes only the method name and the Task return type.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string buttonText1, CustomMessageBoxImage image);
        Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string caption, string buttonText1);
        Task<CustomMessageBoxResult> ShowMessageBox1Async(string messageBoxText, string caption, string buttonText1, CustomMessageBoxImage image);

        /// <summary>
        /// Blocking form: a message box with 2 caller-labelled buttons, answered with Custom1 to Custom2.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string buttonText1, string buttonText2);
        /// <summary>
        /// Two labels followed by an image; no caption is passed, so the three strings are the text
        /// and the two labels.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string buttonText1, string buttonText2, CustomMessageBoxImage image);
        /// <summary>
        /// The two-button forms add defaultResult, which the one-button forms lack because their
        /// only answer is Custom1; it names a button by position, such as Custom2 for the second
        /// label.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string buttonText1, string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
        /// <summary>
        /// Count the strings: ShowMessageBox2("Save?", "Yes", "No") gives buttons Yes and No with
        /// no caption, while ShowMessageBox2("Save?", "Title", "Yes", "No") adds the caption Title.
        /// Leaving out a label turns the intended caption into the first button label.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string caption, string buttonText1, string buttonText2);
        CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string caption, string buttonText1, string buttonText2, CustomMessageBoxImage image);
        /// <summary>
        /// This is the longest two-button form, with every optional part given: caption first and
        /// default last.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox2(string messageBoxText, string caption, string buttonText1, string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);

        /// <summary>
        /// Awaitable form: a message box with 2 caller-labelled buttons, answered with Custom1 to Custom2.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string buttonText1, string buttonText2);
        Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string buttonText1, string buttonText2, CustomMessageBoxImage image);
        Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string buttonText1, string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
        /// <summary>
        /// As in the blocking form, three strings mean the text and two labels, while four mean the
        /// text, a caption and two labels.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string caption, string buttonText1, string buttonText2);
        Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string caption, string buttonText1, string buttonText2, CustomMessageBoxImage image);
        Task<CustomMessageBoxResult> ShowMessageBox2Async(string messageBoxText, string caption, string buttonText1, string buttonText2, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);

        /// <summary>
        /// Blocking form: a message box with 3 caller-labelled buttons, answered with Custom1 to Custom3.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string buttonText1, string buttonText2, string buttonText3);
        CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image);
        CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
        /// <summary>
        /// With three labels, the caption-less form takes four strings and the caption form takes
        /// five, so a four-string call is never read as having a caption.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3);
        CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image);
        CustomMessageBoxResult ShowMessageBox3(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);

        /// <summary>
        /// Awaitable form: a message box with 3 caller-labelled buttons, answered with Custom1 to Custom3.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string buttonText1, string buttonText2, string buttonText3);
        Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image);
        /// <summary>
        /// Both the answer and the default are counted by label position, so reordering the labels
        /// at a call site also means renumbering its default.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
        Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3);
        Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image);
        Task<CustomMessageBoxResult> ShowMessageBox3Async(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);

        /// <summary>
        /// Blocking form: a message box with 4 caller-labelled buttons, answered with Custom1 to Custom4.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, string buttonText4);
        CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image);
        CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
        /// <summary>
        /// Four labels plus a caption make six string parameters in a row; the compiler catches a
        /// wrong count of strings but not labels passed in the wrong order.
        /// </summary>
        CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, string buttonText4);
        CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image);
        CustomMessageBoxResult ShowMessageBox4(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);

        /// <summary>
        /// Awaitable form: a message box with 4 caller-labelled buttons, answered with Custom1 to Custom4.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, string buttonText4);
        Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image);
        /// <summary>
        /// The awaitable four-button form with image and default but no caption takes five strings:
        /// the text and four labels.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
        Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, string buttonText4);
        Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image);
        /// <summary>
        /// This is the largest overload of the interface: text, caption, four labels, image and
        /// default, in that order.
        /// </summary>
        Task<CustomMessageBoxResult> ShowMessageBox4Async(string messageBoxText, string caption, string buttonText1, string buttonText2, string buttonText3, string buttonText4, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult);
    }
}
