/*
 * Builds the state for a message box whose buttons come from a preset choice (OK, OKCancel, YesNo,
 * YesNoCancel) rather than from caller text. The constructor copies text, caption, button set,
 * image and default result into change-notifying properties. Three reactive pipelines then derive
 * the rest: TitleVisibility from Title, the icon, brush and visibility from Image, and a freshly
 * built ButtonList from Button. Button captions are looked up through GetLocalizedText. All
 * subscriptions live in one CompositeDisposable that Dispose releases.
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
using System.ComponentModel;
using System.Windows.Controls;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class StandardMessageBoxViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Backing fields for the settable inputs; the icon, brush and visibility fields below are
        /// written only by the constructor's pipelines.
        /// </summary>
        private StandardMessageBoxButton button;
        private StandardMessageBoxImage image;
        private StandardMessageBoxResult result;
        /// <summary>
        /// Assigned only through the out parameter of ToProperty in the constructor, which is why
        /// it can be readonly.
        /// </summary>
        private readonly ObservableAsPropertyHelper<Visibility> titleVisibility;

        private PackIconKind imageIcon;
        private Brush imageForegroundColor;
        private Visibility imageVisibility;

        // Constructors

        [Obsolete("For designer use only")]
        public StandardMessageBoxViewModel() : this("The contents of the infomation that you are working on has changed and will be lost if you exit the program.\n\n" + 
            "Do you wish to save the changes?", "Save Settings", StandardMessageBoxButton.YesNo, StandardMessageBoxImage.Information, StandardMessageBoxResult.No)
        {
        }

        /// <summary>
        /// No argument is checked here: defaultResult is stored as given, whatever Button is, for
        /// example Cancel with YesNo.
        /// </summary>
        public StandardMessageBoxViewModel(string messageBoxText, string caption,
            StandardMessageBoxButton button, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult)
        {
            Content = messageBoxText;
            Title = caption;
            Button = button;
            Image = image;
            Result = defaultResult;

            // Setup title visibility
            this.WhenAnyValue(mb => mb.Title, t =>
            {
                // A null or empty caption collapses the title. This pipeline observes on
                // RxApp.MainThreadScheduler before ToProperty, so TitleVisibility can read its
                // initial Visible until the first value is delivered.
                return string.IsNullOrEmpty(t) ? Visibility.Collapsed : Visibility.Visible;
            }).ObserveOn(RxApp.MainThreadScheduler)
            .ToProperty(this, x => x.TitleVisibility, out titleVisibility, Visibility.Visible)
            .DisposeWith(disposables);

            // Handle Image changed
            this.WhenAnyValue(mb => mb.Image)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(img =>
                {
                    // Runs on the main-thread scheduler. A later change to Image re-runs this
                    // switch, so all three image properties are reassigned together.
                    switch (img)
                    {
                        // None still assigns an icon and brush, but collapses the image so the
                        // view hides it.
                        case StandardMessageBoxImage.None:

                            // No resourece needed (just use square)
                            this.ImageIcon = PackIconKind.InformationOutline;

                            this.ImageForegroundColor = Brushes.Green;

                            this.ImageVisibility = Visibility.Collapsed;
                            break;

                        case StandardMessageBoxImage.Hand:
                        case StandardMessageBoxImage.Stop:
                        case StandardMessageBoxImage.Error:

                            this.ImageIcon = PackIconKind.RemoveCircle;

                            this.ImageForegroundColor = Brushes.Red;

                            this.ImageVisibility = Visibility.Visible;
                            break;

                        case StandardMessageBoxImage.Question:

                            this.ImageIcon = PackIconKind.Help;

                            this.ImageForegroundColor = Brushes.Blue;

                            this.ImageVisibility = Visibility.Visible;
                            break;

                        case StandardMessageBoxImage.Exclamation:
                        case StandardMessageBoxImage.Warning:

                            this.ImageIcon = PackIconKind.ExclamationThick;

                            this.ImageForegroundColor = Brushes.DarkGoldenrod;

                            this.ImageVisibility = Visibility.Visible;
                            break;

                        // Information and any value not listed above give the blue Information
                        // icon, shown.
                        case StandardMessageBoxImage.Information:
                        default:

                            this.ImageIcon = PackIconKind.Information;

                            this.ImageForegroundColor = Brushes.Blue;

                            this.ImageVisibility = Visibility.Visible;
                            break;
                    }
                }).DisposeWith(disposables);

            // Handle Button changed
            this.WhenAnyValue(mb => mb.Button)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(btn =>
                {
                    // A new collection is built on each Button change and swapped in whole, so the
                    // view receives one ButtonList change notification rather than item-by-item
                    // updates.
                    var l = new ObservableCollection<StandardMessageBoxButtonViewModel>();
                    // Buttons are added in a fixed order: OK or Yes, then No, then Cancel. For
                    // example, YesNoCancel yields Yes, No, Cancel; OKCancel yields OK, Cancel; a
                    // value matching none of these tests gives an empty list.
                    if ((btn == StandardMessageBoxButton.OK) || (btn == StandardMessageBoxButton.OKCancel))
                    {
                        l.Add(new StandardMessageBoxButtonViewModel(GetLocalizedText("OK"), StandardMessageBoxResult.OK));
                    }
                    if ((btn == StandardMessageBoxButton.YesNo) || (btn == StandardMessageBoxButton.YesNoCancel))
                    {
                        l.Add(new StandardMessageBoxButtonViewModel(GetLocalizedText("Yes"), StandardMessageBoxResult.Yes));
                    }
                    if ((btn == StandardMessageBoxButton.YesNo) || (btn == StandardMessageBoxButton.YesNoCancel))
                    {
                        l.Add(new StandardMessageBoxButtonViewModel(GetLocalizedText("No"), StandardMessageBoxResult.No));
                    }
                    if ((btn == StandardMessageBoxButton.OKCancel) || (btn == StandardMessageBoxButton.YesNoCancel))
                    {
                        // The Cancel caption is looked up under the key CancelSmall, not Cancel.
                        l.Add(new StandardMessageBoxButtonViewModel(GetLocalizedText("CancelSmall"), StandardMessageBoxResult.Cancel));
                    }

                    // Set the list of buttons on the message-box
                    this.ButtonList = l;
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

        public StandardMessageBoxButton Button
        {
            get { return this.button; }
            set { this.RaiseAndSetIfChanged(ref this.button, value); }
        }

        public StandardMessageBoxImage Image
        {
            get { return this.image; }
            set { this.RaiseAndSetIfChanged(ref this.image, value); }
        }

        /// <summary>
        /// Starts empty and is replaced by the Button pipeline, so a bound view must follow the
        /// ButtonList property rather than keep the first instance.
        /// </summary>
        private ObservableCollection<StandardMessageBoxButtonViewModel> buttonList = new ObservableCollection<StandardMessageBoxButtonViewModel>();
        public StandardMessageBoxResult Result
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

        public ObservableCollection<StandardMessageBoxButtonViewModel> ButtonList
        {
            get { return this.buttonList; }
            private set { this.RaiseAndSetIfChanged(ref this.buttonList, value); }
        }

        /// <summary>
        /// Maps a preset to the result of its first button: OK and OKCancel give OK, YesNo and
        /// YesNoCancel give Yes, and any other value throws ArgumentOutOfRangeException. Being
        /// static, it can pick a default before a view model exists.
        /// </summary>
        public static StandardMessageBoxResult GetDefaultResultFromButton(StandardMessageBoxButton button)
        {
            switch (button)
            {
                case StandardMessageBoxButton.OK:

                case StandardMessageBoxButton.OKCancel:
                    return StandardMessageBoxResult.OK;

                case StandardMessageBoxButton.YesNo:
                case StandardMessageBoxButton.YesNoCancel:
                    return StandardMessageBoxResult.Yes;

                default:
                    throw new ArgumentOutOfRangeException("button");
            }
        }

        /// <summary>
        /// At design time the key itself is returned, so the designer shows "OK", "Yes" and so on.
        /// At run time the key is looked up in the Translations dictionary of the
        /// SelbeVio.Dashboard.Resources assembly; for example, "Yes" becomes
        /// "SelbeVio.Dashboard.Resources:Translations:Yes".
        /// </summary>
        private static string GetLocalizedText(string res)
        {
            // GetIsInDesignMode needs a DependencyObject, and a static method has none of its own,
            // so a fresh one is created just for this query.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return res;
            }
            else
            {
                return WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("SelbeVio.Dashboard.Resources:Translations:" + res);
            }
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
        ~StandardMessageBoxViewModel()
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
