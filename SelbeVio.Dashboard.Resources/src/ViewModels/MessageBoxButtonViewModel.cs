using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    /// <summary>
    /// One button of a <see cref="MessageBoxViewModel"/>: its caption and the result the message
    /// box returns when it is chosen.
    /// </summary>
    public class MessageBoxButtonViewModel : ReactiveObject
    {
        public MessageBoxButtonViewModel(string text, WpfMessageBoxResult result)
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

        WpfMessageBoxResult result;
        public WpfMessageBoxResult Result
        {
            get => result;
            set => this.RaiseAndSetIfChanged(ref result, value);
        }
    }
}
