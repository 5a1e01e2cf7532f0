/*
 * Builds the state for a message box with one to four caller-labelled buttons, each tied to a
 * result from Custom1 to Custom4. The constructor copies text, caption, image and default result
 * into change-notifying properties, checks that button texts are supplied without gaps, and fills
 * ButtonList once. Two reactive pipelines then keep derived values in step: TitleVisibility
 * follows Title, and the icon, its brush and its visibility follow Image. Both subscriptions are
 * held in a CompositeDisposable, so Dispose stops them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using ReactiveUI;
using MaterialDesignThemes.Wpf;
using System.Reactive.Disposables;
using SelbeVio.Dashboard.Resources.Services;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class CustomMessageBoxViewModel : ReactiveObject, IDisposable
    {
        private CustomMessageBoxResult result;
        /// <summary>
        /// Backs TitleVisibility and is assigned only through the out parameter of ToProperty in
        /// the constructor, which is why it can be readonly.
        /// </summary>
        private readonly ObservableAsPropertyHelper<Visibility> titleVisibility;

        /// <summary>
        /// These three are written only by the Image subscription through private setters, so
        /// callers change them by setting Image.
        /// </summary>
        private PackIconKind imageIcon;
        private Brush imageForegroundColor;
        private Visibility imageVisibility;

        // Constructors

        [Obsolete("For designer use only")]
        public CustomMessageBoxViewModel() : this("The contents of the infomation that you are working on has changed and will be lost if you exit the program.\n\n" + 
            "Do you wish to save the changes?", "Save Settings", "Button 1", "Button 2", null, null, CustomMessageBoxImage.Information, CustomMessageBoxResult.Custom1)
        {
        }

        /// <summary>
        /// Buttons must be given in order: a null text ends the list, and any later non-null text
        /// throws ArgumentException, as does an empty or whitespace text where a button is
        /// expected. For example, texts ("Save", "Discard", null, null) give two buttons, and a
        /// defaultResult of Custom3 then throws because no third button exists.
        /// </summary>
        public CustomMessageBoxViewModel(string messageBoxText, string caption, string buttonText1, string buttonText2,
                               string buttonText3, string buttonText4, CustomMessageBoxImage image,
                               CustomMessageBoxResult defaultResult)
        {
            Content = messageBoxText;
            Title = caption;
            Image = image;
            Result = defaultResult;

            // The first button is mandatory, so null, empty and whitespace texts all fail here.
            if (string.IsNullOrWhiteSpace(buttonText1))
                throw new ArgumentException("buttonText1");

            ButtonList.Add(new CustomMessageBoxButtonViewModel(buttonText1, CustomMessageBoxResult.Custom1));

            // With one button, texts 3 and 4 must also be null; enum values compare by their
            // underlying numbers, so a default result ordered after Custom1 is rejected.
            if (buttonText2 == null)
            {
                if (buttonText3 != null)
                    throw new ArgumentException("buttonText3");

                if (buttonText4 != null)
                    throw new ArgumentException("buttonText4");

                if (defaultResult > CustomMessageBoxResult.Custom1)
                    throw new ArgumentException("defaultResult");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(buttonText2))
                    throw new ArgumentException("buttonText2");

                ButtonList.Add(new CustomMessageBoxButtonViewModel(buttonText2, CustomMessageBoxResult.Custom2));

                // The same rule one level down: without a third button the fourth must be absent
                // and the default may be at most Custom2.
                if (buttonText3 == null)
                {
                    if (buttonText4 != null)
                        throw new ArgumentException("buttonText4");

                    if (defaultResult > CustomMessageBoxResult.Custom2)
                        throw new ArgumentException("defaultResult");
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(buttonText3))
                        throw new ArgumentException("buttonText3");

                    ButtonList.Add(new CustomMessageBoxButtonViewModel(buttonText3, CustomMessageBoxResult.Custom3));

                    if (buttonText4 == null)
                    {
                        if (defaultResult > CustomMessageBoxResult.Custom3)
                            throw new ArgumentException("defaultResult");
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(buttonText4))
                            throw new ArgumentException("buttonText4");

                        ButtonList.Add(new CustomMessageBoxButtonViewModel(buttonText4, CustomMessageBoxResult.Custom4));
                    }
                }
            }

            // Setup title visibility
            this.WhenAnyValue(mb => mb.Title, t =>
            {
                // A null or empty caption collapses the title, while a whitespace-only caption
                // stays visible because IsNullOrEmpty is used. Unlike the Image pipeline, no
                // ObserveOn is applied, so updates run on the thread that sets Title.
                return string.IsNullOrEmpty(t) ? Visibility.Collapsed : Visibility.Visible;
            }).ToProperty(this, x => x.TitleVisibility, out titleVisibility, Visibility.Visible)
            .DisposeWith(disposables);

            // Handle Image changed
            this.WhenAnyValue(mb => mb.Image)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(img =>
                {
                    // This pipeline observes on RxApp.MainThreadScheduler, so these assignments
                    // may run after the constructor has returned; until then the three image
                    // properties hold their defaults.
                    switch (img)
                    {
                        // None still assigns an icon and brush, but collapses the image so the
                        // view hides it.
                        case CustomMessageBoxImage.None:

                            // No resourece needed (just use square)
                            this.ImageIcon = PackIconKind.Information;

                            this.ImageForegroundColor = Brushes.Blue;

                            this.ImageVisibility = Visibility.Collapsed;
                            break;

                        case CustomMessageBoxImage.Hand:
                        case CustomMessageBoxImage.Stop:
                        case CustomMessageBoxImage.Error:

                            this.ImageIcon = PackIconKind.RemoveCircle;

                            this.ImageForegroundColor = Brushes.Red;

                            this.ImageVisibility = Visibility.Visible;
                            break;

                        case CustomMessageBoxImage.Question:

                            this.ImageIcon = PackIconKind.Help;

                            this.ImageForegroundColor = Brushes.Blue;

                            this.ImageVisibility = Visibility.Visible;
                            break;

                        case CustomMessageBoxImage.Exclamation:
                        case CustomMessageBoxImage.Warning:

                            this.ImageIcon = PackIconKind.ExclamationThick;

                            this.ImageForegroundColor = Brushes.DarkGoldenrod;

                            this.ImageVisibility = Visibility.Visible;
                            break;

                        // Asterisk and any value not listed above fall back to the blue
                        // Information icon, shown.
                        case CustomMessageBoxImage.Asterisk:
                        default:

                            this.ImageIcon = PackIconKind.Information;

                            this.ImageForegroundColor = Brushes.Blue;

                            this.ImageVisibility = Visibility.Visible;
                            break;
                    }
                }).DisposeWith(disposables);
        }

        // Properties

        private string content = string.Empty;
        public string Content
        {
            get { return this.content; }
            set { this.RaiseAndSetIfChanged(ref this.content, value); }
        }

        private string title = string.Empty;
        public string Title
        {
            get { return this.title; }
            set { this.RaiseAndSetIfChanged(ref this.title, value); }
        }

        private CustomMessageBoxImage image = CustomMessageBoxImage.None;
        public CustomMessageBoxImage Image
        {
            get { return this.image; }
            set { this.RaiseAndSetIfChanged(ref this.image, value); }
        }

        /// <summary>
        /// Buttons are added to this collection in the constructor, in order from Custom1 upward.
        /// </summary>
        private ObservableCollection<CustomMessageBoxButtonViewModel> buttonList = new ObservableCollection<CustomMessageBoxButtonViewModel>();
        public CustomMessageBoxResult Result
        {
            get { return this.result; }
            set { this.RaiseAndSetIfChanged(ref this.result, value); }
        }

        public Visibility TitleVisibility
        {
            get { return this.titleVisibility.Value; }
        }

        public PackIconKind ImageIcon
        {
            get { return this.imageIcon; }
            private set { this.RaiseAndSetIfChanged(ref this.imageIcon, value); }
        }

        public Brush ImageForegroundColor
        {
            get { return this.imageForegroundColor; }
            private set { this.RaiseAndSetIfChanged(ref this.imageForegroundColor, value); }
        }

        public Visibility ImageVisibility
        {
            get { return this.imageVisibility; }
            private set { this.RaiseAndSetIfChanged(ref this.imageVisibility, value); }
        }

        public ObservableCollection<CustomMessageBoxButtonViewModel> ButtonList
        {
            get { return this.buttonList; }
            private set { this.RaiseAndSetIfChanged(ref this.buttonList, value); }
        }

        #region Disposable

        // Make the IDisposable chain apparant
        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Guarded by disposed, so repeated calls do nothing. The subscriptions are released only
        /// on an explicit Dispose, because on the finalizer path the CompositeDisposable may
        /// already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                    disposables.Dispose();

                disposed = true;
            }
        }
        /// <summary>
        /// The finalizer runs Dispose(false), which only marks the object disposed.
        /// </summary>
        ~CustomMessageBoxViewModel()
        {
            Dispose(false);
        }
        /// <summary>
        /// After explicit disposal the finalizer is suppressed, since nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;
        #endregion
    }
}
