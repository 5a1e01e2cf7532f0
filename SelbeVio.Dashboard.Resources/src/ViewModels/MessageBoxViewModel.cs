/*
 * Backs a message box view. Five settable properties (Content, Title, Button, Image, Result) hold
 * the request. ReactiveUI derives the title and icon visibility, the icon kind, the icon color and
 * the button list from them. The parameterless constructor wires those derivations, and every
 * other constructor chains into it before assigning properties, so assignments made there already
 * flow into the derived values. A missing caption becomes an empty string, a missing image becomes
 * None, and a missing default result comes from GetDefaultResultFromButton.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;
using WPFLocalizeExtension.Extensions;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class MessageBoxViewModel : ReactiveObject
    {
        private string content = string.Empty;
        private string title = string.Empty;
        private WpfMessageBoxButton button;
        private WpfMessageBoxImage image;
        private WpfMessageBoxResult result;

        /// <summary>
        /// Each of these helpers is fed by WhenAnyValue and exposed through a read-only property
        /// below, so views bind to those properties and cannot set them.
        /// </summary>
        private readonly ObservableAsPropertyHelper<Visibility> titleVisibility;
        private readonly ObservableAsPropertyHelper<PackIconKind> imageIcon;
        private readonly ObservableAsPropertyHelper<Brush> imageColor;
        private readonly ObservableAsPropertyHelper<Visibility> imageVisibility;
        private readonly ObservableAsPropertyHelper<ReactiveList<MessageBoxButtonViewModel>> buttonList;

        public MessageBoxViewModel()
        {
            // WhenAnyValue emits the current Title at once and again on each change. The initial
            // value passed to ToProperty covers the moment before that first emission.
            titleVisibility = this
                .WhenAnyValue(mb => mb.Title, t => GetTitleVisibility(t))
                .ToProperty(this, x => x.TitleVisibility, GetTitleVisibility(Title));

            imageIcon = this
                .WhenAnyValue(mb => mb.Image, i => GetImageIcon(i))
                .ToProperty(this, x => x.ImageIcon, GetImageIcon(Image));

            imageColor = this
                .WhenAnyValue(mb => mb.Image, i => GetImageColor(i))
                .ToProperty(this, x => x.ImageColor, GetImageColor(Image));

            imageVisibility = this
                .WhenAnyValue(mb => mb.Image, i => GetImageVisibility(i))
                .ToProperty(this, x => x.ImageVisibility, GetImageVisibility(Image));

            // A Button change builds a fresh list rather than editing the old one, so bound views
            // see ButtonList itself replaced.
            buttonList = this
                .WhenAnyValue(mb => mb.Button, b => GetButtonList(b))
                .ToProperty(this, x => x.ButtonList, GetButtonList(Button));
        }

        /// <summary>
        /// Runs after this(), so the helpers already observe these properties when they are set.
        /// Result is set last and is not observed by any helper.
        /// </summary>
        public MessageBoxViewModel(string messageBoxText, string caption, WpfMessageBoxButton button, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult) : this()
        {
            Content = messageBoxText;
            Title = caption;
            Button = button;
            Image = image;
            Result = defaultResult;
        }

        /// <summary>
        /// The default result is computed from button before chaining. A button value other than
        /// OK, OKCancel, YesNo and YesNoCancel therefore throws ArgumentOutOfRangeException during
        /// construction.
        /// </summary>
        public MessageBoxViewModel(string messageBoxText, string caption, WpfMessageBoxButton button, WpfMessageBoxImage image) :
            this(messageBoxText, caption, button, image, GetDefaultResultFromButton(button))
        {
        }

        public MessageBoxViewModel(string messageBoxText, string caption, WpfMessageBoxButton button) :
            this(messageBoxText, caption, button, WpfMessageBoxImage.None, GetDefaultResultFromButton(button))
        {
        }

        public MessageBoxViewModel(string messageBoxText, string caption) :
            this(messageBoxText, caption, WpfMessageBoxButton.OK, WpfMessageBoxImage.None, GetDefaultResultFromButton(WpfMessageBoxButton.OK))
        {
        }

        public MessageBoxViewModel(string messageBoxText, WpfMessageBoxButton button, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult) :
            this(messageBoxText, string.Empty, button, image, defaultResult)
        {
        }

        public MessageBoxViewModel(string messageBoxText, WpfMessageBoxButton button, WpfMessageBoxImage image) :
            this(messageBoxText, string.Empty, button, image, GetDefaultResultFromButton(button))
        {
        }

        public MessageBoxViewModel(string messageBoxText, WpfMessageBoxButton button) :
            this(messageBoxText, string.Empty, button, WpfMessageBoxImage.None, GetDefaultResultFromButton(button))
        {
        }

        public MessageBoxViewModel(string messageBoxText) :
            this(messageBoxText, string.Empty, WpfMessageBoxButton.OK, WpfMessageBoxImage.None, GetDefaultResultFromButton(WpfMessageBoxButton.OK))
        {
        }


        public string Content
        {
            get { return content; }
            // RaiseAndSetIfChanged notifies only when the value differs, so reassigning the same
            // value triggers no derived update.
            set { this.RaiseAndSetIfChanged(ref content, value); }
        }

        public string Title
        {
            get { return title; }
            set { this.RaiseAndSetIfChanged(ref title, value); }
        }

        public WpfMessageBoxButton Button
        {
            get { return button; }
            set { this.RaiseAndSetIfChanged(ref button, value); }
        }

        public WpfMessageBoxImage Image
        {
            get { return image; }
            set { this.RaiseAndSetIfChanged(ref image, value); }
        }

        /// <summary>
        /// No derivation here reads this value. It holds the default outcome or the one set later,
        /// for whatever shows the box.
        /// </summary>
        public WpfMessageBoxResult Result
        {
            get { return result; }
            set { this.RaiseAndSetIfChanged(ref result, value); }
        }

        public Visibility TitleVisibility => titleVisibility.Value;
        public PackIconKind ImageIcon => imageIcon.Value;
        public Brush ImageColor => imageColor.Value;
        public Visibility ImageVisibility => imageVisibility.Value;
        public ReactiveList<MessageBoxButtonViewModel> ButtonList => buttonList.Value;

        /// <summary>
        /// OK and OKCancel default to OK, and YesNo and YesNoCancel default to Yes, so Cancel is
        /// never the default.
        /// </summary>
        public static WpfMessageBoxResult GetDefaultResultFromButton(WpfMessageBoxButton button)
        {
            switch (button)
            {
                case WpfMessageBoxButton.OK:
                case WpfMessageBoxButton.OKCancel:
                    return WpfMessageBoxResult.OK;
                case WpfMessageBoxButton.YesNo:
                case WpfMessageBoxButton.YesNoCancel:
                    return WpfMessageBoxResult.Yes;
                default:
                    throw new ArgumentOutOfRangeException(nameof(button));
            }
        }

        /// <summary>
        /// None, Asterisk, Information and any unlisted value share the Information icon. For None
        /// the icon is collapsed by GetImageVisibility anyway.
        /// </summary>
        private static PackIconKind GetImageIcon(WpfMessageBoxImage image)
        {
            switch (image)
            {
                case WpfMessageBoxImage.None:
                    return PackIconKind.Information;

                case WpfMessageBoxImage.Asterisk:
                case WpfMessageBoxImage.Information:
                    return PackIconKind.Information;

                case WpfMessageBoxImage.Error:
                case WpfMessageBoxImage.Stop:
                case WpfMessageBoxImage.Hand:
                    return PackIconKind.Block;

                case WpfMessageBoxImage.Exclamation:
                case WpfMessageBoxImage.Warning:
                    return PackIconKind.Warning;

                case WpfMessageBoxImage.Question:
                    return PackIconKind.QuestionMarkCircle;

                default:
                    return PackIconKind.Information;
            }
        }

        /// <summary>
        /// Colors follow the same grouping as GetImageIcon: green for the information group, red
        /// for Error, Stop and Hand, dark goldenrod for the warnings and blue for Question.
        /// </summary>
        private static Brush GetImageColor(WpfMessageBoxImage image)
        {
            switch (image)
            {
                case WpfMessageBoxImage.None:
                    return Brushes.Green;

                case WpfMessageBoxImage.Asterisk:
                case WpfMessageBoxImage.Information:
                    return Brushes.Green;

                case WpfMessageBoxImage.Error:
                case WpfMessageBoxImage.Stop:
                case WpfMessageBoxImage.Hand:
                    return Brushes.Red;

                case WpfMessageBoxImage.Exclamation:
                case WpfMessageBoxImage.Warning:
                    return Brushes.DarkGoldenrod;

                case WpfMessageBoxImage.Question:
                    return Brushes.Blue;

                default:
                    return Brushes.Green;
            }
        }

        /// <summary>
        /// Buttons are appended in a fixed order of OK, Yes, No, Cancel, so YesNoCancel gives Yes,
        /// No, Cancel and OKCancel gives OK, Cancel. An unmatched button value gives an empty list.
        /// Labels are looked up once, when the list is built.
        /// </summary>
        private static ReactiveList<MessageBoxButtonViewModel> GetButtonList(WpfMessageBoxButton button)
        {
            ReactiveList<MessageBoxButtonViewModel> list = new ReactiveList<MessageBoxButtonViewModel>();

            if (button == WpfMessageBoxButton.OK || button == WpfMessageBoxButton.OKCancel)
            {
                list.Add(new MessageBoxButtonViewModel(GetLocalizedText("OK"), WpfMessageBoxResult.OK));
            }

            if (button == WpfMessageBoxButton.YesNo || button == WpfMessageBoxButton.YesNoCancel)
            {
                list.Add(new MessageBoxButtonViewModel(GetLocalizedText("Yes"), WpfMessageBoxResult.Yes));
            }

            if (button == WpfMessageBoxButton.YesNo || button == WpfMessageBoxButton.YesNoCancel)
            {
                list.Add(new MessageBoxButtonViewModel(GetLocalizedText("No"), WpfMessageBoxResult.No));
            }

            if (button == WpfMessageBoxButton.OKCancel || button == WpfMessageBoxButton.YesNoCancel)
            {
                list.Add(new MessageBoxButtonViewModel(GetLocalizedText("Cancel"), WpfMessageBoxResult.Cancel));
            }

            return list;
        }

        /// <summary>
        /// A null or empty title collapses the title area, while a title of only whitespace still
        /// counts as visible.
        /// </summary>
        private static Visibility GetTitleVisibility(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// Only None hides the icon, and every other value, even an unlisted one, shows it.
        /// </summary>
        private static Visibility GetImageVisibility(WpfMessageBoxImage image)
        {
            if (image != WpfMessageBoxImage.None)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// Keys are prefixed with this assembly's Translations resource, so "OK" is looked up as
        /// "SelbeVio.Dashboard.Resources:Translations:OK".
        /// </summary>
        private static string GetLocalizedText(string key)
        {
            return LocExtension.GetLocalizedValue<string>("SelbeVio.Dashboard.Resources:Translations:" + key, null, null);
        }
    }
}
