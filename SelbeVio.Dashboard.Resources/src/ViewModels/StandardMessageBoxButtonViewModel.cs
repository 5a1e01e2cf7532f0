/*
 * Pairs a button caption with the StandardMessageBoxResult it stands for, so a message box view
 * can bind each button's text and result; both setters raise change notification only when the new
 * value differs.
 */
using System.Reactive;
using ReactiveUI;
using System.Windows;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class StandardMessageBoxButtonViewModel : ReactiveObject
    {
        public StandardMessageBoxButtonViewModel(string text, StandardMessageBoxResult result)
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

        StandardMessageBoxResult result;
        public StandardMessageBoxResult Result
        {
            get => result;
            set => this.RaiseAndSetIfChanged(ref result, value);
        }
    }
}
