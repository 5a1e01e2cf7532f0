/*
 * Drives a progress dialog from a stream of UpdateProgress values, copying each value's text and
 * percentage into bindable properties. Title and Image are the source properties, and WhenAnyValue
 * derives the title visibility, icon, brush and image visibility from them, so changing Image
 * restyles the dialog. An error shows the exception message with the error image and a close
 * button. Completion either shows the close button or sets DialogResult at once, and with a
 * positive timeout it also starts a one-shot timer. DialogResult becomes true from the close
 * command, the timer tick or completion with a negative timeout, and Dispose ends a subscription
 * that is still live.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class UpdateProgressViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Holds the live subscription; OnError and OnCompleted set it to null so Dispose only
        /// disposes a subscription that has not yet ended.
        /// </summary>
        private IDisposable progressDisposable;
        private string title = string.Empty;
        private string text = string.Empty;
        private readonly ObservableAsPropertyHelper<Visibility> titleVisibility;
        private UpdateProgressImage image;
        private Visibility buttonVisibility = Visibility.Hidden;
        private string buttonText = Translations.Close;
        /// <summary>
        /// Milliseconds for the auto-close timer, and its sign also picks the completion behaviour:
        /// negative sets DialogResult immediately, zero or positive shows the close button.
        /// </summary>
        private int timeout;
        private readonly ObservableAsPropertyHelper<PackIconKind> imageIcon;
        private readonly ObservableAsPropertyHelper<Brush> imageColor;
        private readonly ObservableAsPropertyHelper<Visibility> imageVisibility;
        private double percentage;
        /// <summary>
        /// Null unless the constructor got a positive timeout, so every use must allow for null.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Stays null until the command, the timer or OnCompleted sets it to true.
        /// </summary>
        private bool? dialogResult;


        public ReactiveCommand<Unit, Unit> CloseDialogCommand { get; protected set; }

        /// <summary>
        /// The shorter constructors fill in defaults: empty title, no image, timeout 0 (no timer,
        /// close button shown on completion), hidden button and the Close caption.
        /// </summary>
        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable)
            : this(progressObservable, string.Empty, UpdateProgressImage.None, 0, Visibility.Hidden, Translations.Close)
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, string title)
            : this(progressObservable, title, UpdateProgressImage.None, 0, Visibility.Hidden, Translations.Close)
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image)
            : this(progressObservable, string.Empty, image, 0, Visibility.Hidden, Translations.Close)
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image)
            : this(progressObservable, title, image, 0, Visibility.Hidden, Translations.Close)
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, int timeout)
            : this(progressObservable, string.Empty, UpdateProgressImage.None, timeout, Visibility.Hidden, Translations.Close)
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, string title, int timeout)
            : this(progressObservable, title, UpdateProgressImage.None, timeout, Visibility.Hidden, Translations.Close)
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image, int timeout)
            : this(progressObservable, string.Empty, image, timeout, Visibility.Hidden, Translations.Close)
        {
        }

        /// <summary>
        /// The flag maps to Visible or Hidden.
        /// </summary>
        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image, int timeout, bool showButton)
            :this(progressObservable, string.Empty, image, timeout, showButton ? Visibility.Visible : Visibility.Hidden, Translations.Close)            
        {
        }

        public UpdateProgressViewModel(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image, int timeout, Visibility buttonVisibility, string buttonText)
        {
            // The derived properties are wired before the fields are assigned, so their initial
            // values come from the field defaults, and the later Title and Image assignments flow
            // through these pipelines.
            this.WhenAnyValue(mb => mb.Title, t => GetTitleVisibility(t))
                .ToProperty(this, x => x.TitleVisibility, out titleVisibility, GetTitleVisibility(Title));
            this.WhenAnyValue(mb => mb.Image, i => GetImageIcon(i))
                .ToProperty(this, x => x.ImageIcon, out imageIcon, GetImageIcon(Image));
            this.WhenAnyValue(mb => mb.Image, i => GetImageColor(i))
                .ToProperty(this, x => x.ImageColor, out imageColor, GetImageColor(Image));
            this.WhenAnyValue(mb => mb.Image, i => GetImageVisibility(i))
                .ToProperty(this, x => x.ImageVisibility, out imageVisibility, GetImageVisibility(Image));

            // The timer is created here but only started in OnCompleted, so the countdown runs
            // from completion. For example, 3000 sets DialogResult to true three seconds after the
            // stream completes unless the dialog was closed first.
            if (timeout > 0)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(timeout);
                timer.Tick += OnConnectTimerTick;

            }

            // Stopping the timer and removing its handler keeps a later tick from setting
            // DialogResult again after a manual close.
            CloseDialogCommand = ReactiveCommand.Create(() =>
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Tick -= OnConnectTimerTick;
                }

                DialogResult = true;
            });

            // ObserveOn moves every notification onto the main thread scheduler, so the bound
            // properties change on that thread.
            progressDisposable = progressObservable.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(p => OnNext(p), e => OnError(e), () => OnCompleted());
            Title = title;
            Image = image;
            Timeout = timeout;
            ButtonVisibility = buttonVisibility;
            ButtonText = buttonText;
        }

        public string Title
        {
            get { return title; }
            set { this.RaiseAndSetIfChanged(ref title, value); }
        }

        /// <summary>
        /// Collapsed for a null or empty title, otherwise Visible.
        /// </summary>
        public Visibility TitleVisibility
        {
            get { return titleVisibility.Value; }
        }

        public UpdateProgressImage Image
        {
            get { return image; }
            set { this.RaiseAndSetIfChanged(ref image, value); }
        }

        public int Timeout
        {
            get { return timeout; }
            set { this.RaiseAndSetIfChanged(ref timeout, value); }
        }

        public PackIconKind ImageIcon
        {
            get { return imageIcon.Value; }
        }

        public Brush ImageColor
        {
            get { return imageColor.Value; }
        }

        public Visibility ImageVisibility
        {
            get { return imageVisibility.Value; }
        }

        public string Text
        {
            get { return text; }
            set { this.RaiseAndSetIfChanged(ref text, value); }
        }

        public double Percentage
        {
            get { return percentage; }
            set { this.RaiseAndSetIfChanged(ref percentage, value); }
        }

        public Visibility ButtonVisibility
        {
            get { return buttonVisibility; }
            set { this.RaiseAndSetIfChanged(ref buttonVisibility, value); }
        }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set { this.RaiseAndSetIfChanged(ref dialogResult, value); }
        }

        public string ButtonText
        {
            get { return buttonText; }
            set { this.RaiseAndSetIfChanged(ref buttonText, value); }
        }

        /// <summary>
        /// Copies the values as given; Percentage is not checked against any range.
        /// </summary>
        private void OnNext(UpdateProgress p)
        {
            Text = p.Text;
            Percentage = p.Percentage;
        }

        /// <summary>
        /// Switching Image to Error turns the icon into the red error glyph through the derived
        /// properties. The timer is not started here, so after an error the dialog waits for the
        /// close button.
        /// </summary>
        private void OnError(Exception e)
        {
            Text = e.Message;
            Image = UpdateProgressImage.Error;
            progressDisposable = null;
            ButtonText = Translations.Close;
            ButtonVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Reads the Timeout property, which can differ from the constructor argument that decided
        /// whether a timer exists. For example, -1 sets DialogResult to true, 0 shows the close
        /// button, and 5000 shows the button and starts the timer.
        /// </summary>
        private void OnCompleted()
        {
            progressDisposable = null;
            if (Timeout >= 0)
            {
                ButtonText = Translations.Close;
                ButtonVisibility = Visibility.Visible;
            }
            else
            {
                DialogResult = true;
            }

            // No effect when no timer was created, which includes every timeout of zero or below.
            timer?.Start();
        }

        /// <summary>
        /// One-shot: the timer stops and detaches on its first tick before setting DialogResult.
        /// </summary>
        private void OnConnectTimerTick(object o, EventArgs e)
        {
            timer.Stop();
            timer.Tick -= OnConnectTimerTick;
            DialogResult = true;
        }

        private static Visibility GetTitleVisibility(string title)
        {
            return string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// None, Information and any other value give Check; only Error gives the error glyph.
        /// </summary>
        private static PackIconKind GetImageIcon(UpdateProgressImage image)
        {
            switch (image)
            {
                case UpdateProgressImage.None:
                case UpdateProgressImage.Information:
                    return PackIconKind.Check;
                case UpdateProgressImage.Error:
                    return PackIconKind.Error;
            }
            return PackIconKind.Check;
        }

        /// <summary>
        /// Green for every image except Error, which gives red.
        /// </summary>
        private static Brush GetImageColor(UpdateProgressImage image)
        {
            switch (image)
            {
                case UpdateProgressImage.None:
                case UpdateProgressImage.Information:
                    return Brushes.Green;
                case UpdateProgressImage.Error:
                    return Brushes.Red;
            }
            return Brushes.Green;
        }
        /// <summary>
        /// With None the image is collapsed, so the Check and green mapping for None is never
        /// visible.
        /// </summary>
        private static Visibility GetImageVisibility(UpdateProgressImage image)
        {
            return image == UpdateProgressImage.None ? Visibility.Collapsed : Visibility.Visible;
        }



        /// <summary>
        /// After an error or completion the field is already null, so this does nothing.
        /// </summary>
        public void Dispose()
        {
            progressDisposable?.Dispose();
            progressDisposable = null;
        }
    }
}
