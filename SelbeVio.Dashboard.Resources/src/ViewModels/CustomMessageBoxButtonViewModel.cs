using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    /// <summary>
    /// One button of a custom message box: the caller's caption and the result (Custom1 to
    /// Custom4) the message box returns when it is chosen.
    /// </summary>
    public class CustomMessageBoxButtonViewModel : ReactiveObject
    {
        public CustomMessageBoxButtonViewModel(string text, CustomMessageBoxResult result)
        {
            Text = text;
            Result = result;
        }

        string text = string.Empty;
        public string Text
        {
            get => text;
            set => this.RaiseAndSetIfChanged(ref text, value);
        }

        CustomMessageBoxResult result;
        public CustomMessageBoxResult Result
        {
            get => result;
            set => this.RaiseAndSetIfChanged(ref result, value);
        }
    }
}
