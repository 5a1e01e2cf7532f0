/*
 * Keeps two views of one screen mask in step: a percent inset mask (Input, with left, top, right
 * and bottom each from 0 to 100) and a pixel rectangle (Screen) drawn inside a fixed 200×200
 * Border. Edits on either side go through reactive handlers. Each handler rounds the value to two
 * decimals, checks or clamps it, and then writes the matching values on the other side. A shared
 * Locked flag is held for the length of each handler, so the Screen handlers ignore the writes the
 * handlers make themselves. The prev* fields keep the last accepted inset per edge for undoing
 * rejected input, and the stored settings mask resets both the rectangle and those fields.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using static SelbeVio.Dashboard.Core.ConfigurationViewMode;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class CharmsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Last accepted inset for each edge, in percent. A rejected Input edit puts the edge back
        /// to this value. Set by the Input handlers on success and by the ScreenMask handler.
        /// </summary>
        private double prevInputLeft;
        private double prevInputTop;
        private double prevInputRight;
        private double prevInputBottom;

        /// <summary>
        /// Backs ShowItem. Created by ToProperty at the end of the constructor and disposed with
        /// the other subscriptions.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showItem;

        /// <summary>
        /// Guards Dispose so the subscriptions are released at most once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// It is recommended to use the other constructor instead unless you want to support Design mode.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public CharmsViewModel()
            : this(new DeviceSupports(true), Observable.Return(Engine), new SelbeVioSettings()) { }

        /// <summary>
        /// Starts true, so the first values WhenAnyValue emits on subscribing are dropped by the
        /// Input SkipWhile and Screen Where filters while the constructor is still wiring things
        /// up.
        /// </summary>
        private bool locked = true;

        /// <summary>
        /// Owns every subscription made in the constructor, including showItem's helper. Released
        /// in Dispose.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public CharmsViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            : base(settings)
        {
            Group = SettingsGroup.Configuration;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Charms");
            Icon = PackIconKind.Tablet;
            // Border and Screen both start as the full 200×200 area, so Screen first covers the
            // whole Border. All percent-to-pixel conversions use Border's size.
            Border = new ReactiveScreenRect(0, 0, 200, 200);
            Screen = new ReactiveScreenRect(0, 0, 200, 200);
            // Input is taken from the settings once. Later ScreenMask changes do not reassign it;
            // only the ScreenMask handler below reacts to them.
            Input = SelbeVioSettings.ScreenMask;

            #region Scale both rectangular

            // SkipWhile drops values only until Locked first reads false, which happens once the
            // constructor finishes; after that every change reaches the Input handlers whatever
            // Locked holds. The Screen handlers use Where instead, so they take only outside moves
            // and not the Screen writes the handlers make while Locked.
            this.WhenAnyValue(vm => vm.Input.Left)
                .SkipWhile(_ => Locked)
                .Subscribe(
                    newInputLeft =>
                    {
                        // Held true during the handler so the Screen writes below are filtered out
                        // by the Screen handlers' Where.
                        Locked = true;
                        newInputLeft = Math.Round(newInputLeft, 2, MidpointRounding.AwayFromZero);
                        // Rejects values outside 0–100 and any Left that reaches the right inset.
                        // For example, with Right 20, a Left of 80 leaves no width (80 >= 100 -
                        // 20) and is reverted.
                        if (newInputLeft < 0.0 || newInputLeft > 100.0 || newInputLeft >= 100 - Input.Right)
                        {
                            Input.Left = prevInputLeft;
                        }
                        else
                        {
                            prevInputLeft = newInputLeft;
                            // Example with a Border 200 wide at 0: Left 10 and Right 20 give
                            // Screen.Left 20 and a Width of ScaleToScreenWidth(70) = 140.
                            var newScreenLeft = ScaleToScreenWidth(newInputLeft) + Border.Left;
                            var newScreenWidth = ScaleToScreenWidth(100 - Input.Right - newInputLeft);
                            Input.Left = newInputLeft;
                            Screen.Left = newScreenLeft;
                            Screen.Width = newScreenWidth;
                        }

                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Input.Top)
                .SkipWhile(_ => Locked)
                .Subscribe(
                    newInputTop =>
                    {
                        Locked = true;
                        newInputTop = Math.Round(newInputTop, 2, MidpointRounding.AwayFromZero);
                        if (newInputTop < 0.0 || newInputTop > 100.0 || newInputTop >= 100 - Input.Bottom)
                        {
                            Input.Top = prevInputTop;
                        }
                        else
                        {
                            // Same scaling as for Left, done vertically. The top inset moves
                            // Screen.Top, and the height is what remains between the top and
                            // bottom insets.
                            var newScreenTop = ScaleToScreenHeight(newInputTop) + Border.Top;
                            var newScreenHeight = ScaleToScreenHeight(100 - Input.Bottom - newInputTop);
                            Input.Top = prevInputTop = newInputTop;
                            Screen.Top = newScreenTop;
                            Screen.Height = newScreenHeight;
                        }

                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Input.Right)
                .SkipWhile(_ => Locked)
                .Subscribe(
                    newInputRight =>
                    {
                        Locked = true;
                        newInputRight = Math.Round(newInputRight, 2, MidpointRounding.AwayFromZero);
                        if (newInputRight < 0.0 || newInputRight > 100.0 || newInputRight >= 100 - Input.Left)
                        {
                            Input.Right = prevInputRight;
                        }
                        else
                        {
                            // Right only changes the width, since Screen.Left stays put. For
                            // example, Left 10 and Right 30 on a 200 border give a Width of 120.
                            var newScreenWidth = ScaleToScreenWidth(100 - Input.Left - newInputRight);
                            Input.Right = prevInputRight = newInputRight;
                            Screen.Width = newScreenWidth;
                        }

                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Input.Bottom)
                .SkipWhile(_ => Locked)
                .Subscribe(
                    newInputBottom =>
                    {
                        Locked = true;
                        newInputBottom = Math.Round(newInputBottom, 2, MidpointRounding.AwayFromZero);
                        if (newInputBottom < 0.0 || newInputBottom > 100.0 || newInputBottom >= 100 - Input.Top)
                        {
                            Input.Bottom = prevInputBottom;
                        }
                        else
                        {
                            // Height is the space left between the top and bottom insets.
                            // Screen.Top is not touched.
                            var newScreenHeight = ScaleToScreenHeight(100 - Input.Top - newInputBottom);
                            Input.Bottom = prevInputBottom = newInputBottom;
                            Screen.Height = newScreenHeight;
                        }

                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Screen.Left)
                .Where(_ => !Locked)
                .Subscribe(
                    newScreenLeft =>
                    {
                        Locked = true;
                        newScreenLeft = Math.Round(newScreenLeft, 2, MidpointRounding.AwayFromZero);
                        // Keeps the rectangle inside Border. First it is held at Border's left
                        // edge, then pulled back so its right edge does not pass Border's.
                        if (newScreenLeft < Border.Left)
                        {
                            newScreenLeft = Border.Left;
                        }

                        if (newScreenLeft + Screen.Width > Border.Left + Border.Width)
                        {
                            // Example: Border 0–200, Width 140, dragged to Left 80 gives 220 >
                            // 200, so Left becomes 60 and Input.Left becomes 60 * 100 / 200 = 30.
                            newScreenLeft = RoundScreenWidth(Border.Left + Border.Width - Screen.Width);
                        }

                        Screen.Left = newScreenLeft;
                        // Converts the pixel offset from Border's left edge back to a percent
                        // inset.
                        Input.Left = ScaleToInputWidth(newScreenLeft - Border.Left);
                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Screen.Top)
                .Where(_ => !Locked)
                .Subscribe(
                    newScreenTop =>
                    {
                        Locked = true;
                        newScreenTop = Math.Round(newScreenTop, 2, MidpointRounding.AwayFromZero);
                        if (newScreenTop < Border.Top)
                        {
                            newScreenTop = Border.Top;
                        }

                        // Same clamp done vertically. The bottom edge may not pass Border's top
                        // plus its height.
                        if (newScreenTop + Screen.Height > Border.Top + Border.Height)
                        {
                            newScreenTop = RoundScreenHeight(Border.Top + Border.Height - Screen.Height);
                        }

                        Screen.Top = newScreenTop;
                        Input.Top = ScaleToInputHeight(newScreenTop - Border.Top);

                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Screen.Width)
                .Where(_ => !Locked)
                .Subscribe(
                    newScreenWidth =>
                    {
                        Locked = true;
                        newScreenWidth = Math.Round(newScreenWidth, 2, MidpointRounding.AwayFromZero);
                        // Negative widths become zero. A width that would pass Border's right edge
                        // is cut to the space left after Screen.Left.
                        if (newScreenWidth < 0)
                        {
                            newScreenWidth = 0d;
                        }

                        if (Screen.Left + newScreenWidth > Border.Left + Border.Width)
                        {
                            newScreenWidth = RoundScreenWidth(Border.Left + Border.Width - Screen.Left);
                        }

                        Screen.Width = newScreenWidth;
                        // The right inset is the gap between the rectangle's right edge and
                        // Border's, in percent. For example, Left 20 and Width 150 give (200 - 20
                        // - 150) * 100 / 200 = 15.
                        Input.Right = ScaleToInputWidth(Border.Left + Border.Width - Screen.Left - newScreenWidth);

                        Locked = false;
                    })
                .DisposeWith(disposables);

            this.WhenAnyValue(vm => vm.Screen.Height)
                .Where(_ => !Locked)
                .Subscribe(
                    newScreenHeight =>
                    {
                        Locked = true;
                        newScreenHeight = Math.Round(newScreenHeight, 2, MidpointRounding.AwayFromZero);
                        if (newScreenHeight < 0)
                        {
                            newScreenHeight = 0;
                        }

                        // Height is also capped at Border.Height before the check against
                        // Border.Bottom.
                        if (newScreenHeight > Border.Height)
                        {
                            newScreenHeight = Border.Height;
                        }

                        if (Screen.Top + newScreenHeight > Border.Bottom)
                        {
                            newScreenHeight = RoundScreenHeight(Border.Bottom - Screen.Top);
                        }

                        Screen.Height = newScreenHeight;
                        // Example: Top 0 and Height 180 on a 200 border give a bottom inset of
                        // (200 - 0 - 180) * 100 / 200 = 10.
                        Input.Bottom = ScaleToInputHeight(Border.Top + Border.Height - Screen.Top - newScreenHeight);

                        Locked = false;
                    })
                .DisposeWith(disposables);

            // Clears the flag only after every handler is subscribed, so outside edits start to
            // flow from here on.
            Locked = false;

            #endregion

            // Subscribed after Locked is cleared, so its current value passes SkipWhile at once.
            // Once moved to the UI thread, that value sets up Screen and the prev* values from the
            // stored mask.
            this.WhenAnyValue(x => x.SelbeVioSettings.ScreenMask)
                .SkipWhile(_ => Locked)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(newInput =>
                {
                    Locked = true;
                    // A null or non-ReactiveScreenMask value fails the type test. It resets to the
                    // full 200×200 rectangle with zero insets.
                    if (newInput is ReactiveScreenMask)
                    {
                        prevInputLeft = newInput.Left;
                        prevInputTop = newInput.Top;
                        prevInputRight = newInput.Right;
                        prevInputBottom = newInput.Bottom;
                        // Example: insets Left 10, Top 10, Right 20, Bottom 20 on the 200×200
                        // border give Screen at 20,20 sized 140×140.
                        Screen.Left = ScaleToScreenHeight(newInput.Left) + Border.Left;
                        Screen.Top = ScaleToScreenHeight(newInput.Top) + Border.Top;
                        Screen.Width = ScaleToScreenHeight(100 - newInput.Right - newInput.Left);
                        Screen.Height = ScaleToScreenHeight(100 - newInput.Bottom - newInput.Top);
                    }
                    else
                    {
                        prevInputLeft = 0;
                        prevInputTop = 0;
                        prevInputRight = 0;
                        prevInputBottom = 0;
                        Screen.Left = 0;
                        Screen.Top = 0;
                        Screen.Width = 200;
                        Screen.Height = 200;
                    }
                    Locked = false;
                })
                .DisposeWith(disposables);

            // ShowItem mirrors ScreenMaskData on the UI thread. It starts false until the first
            // value arrives.
            ds.WhenAnyValue(x => x.ScreenMaskData)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem, initialValue: false)
                .DisposeWith(disposables);
        }
        public ReactiveScreenRect Border { get; private set; }
        public ReactiveScreenRect Screen { get; private set; }
        public ReactiveScreenMask Input { get; private set; }

        #region Property Locked

        /// <summary>
        /// Raises a change notification through RaiseAndSetIfChanged. Read by the handler filters
        /// and set around each handler body.
        /// </summary>
        private bool Locked {
            get => locked;
            set => this.RaiseAndSetIfChanged(ref locked, value);
        }

        #endregion

        /// <summary>
        /// Returns the latest ScreenMaskData value held by the helper.
        /// </summary>
        public override bool ShowItem => showItem.Value;

        /// <summary>
        /// Rounds to two decimals away from zero, then clamps to 0 up to the Border size. For
        /// example, 0.125 becomes 0.13, -3 becomes 0, and 250 on a 200 border becomes 200.
        /// </summary>
        private double RoundScreenWidth(double value) => Math.Min(Math.Max(Math.Round(value, 2, MidpointRounding.AwayFromZero), 0), Border.Width);
        private double RoundScreenHeight(double value) => Math.Min(Math.Max(Math.Round(value, 2, MidpointRounding.AwayFromZero), 0), Border.Height);

        /// <summary>
        /// Same rounding, clamped to the 0–100 percent range.
        /// </summary>
        private double RoundInputWidth(double value) => Math.Min(Math.Max(Math.Round(value, 2, MidpointRounding.AwayFromZero), 0.0), 100.0);
        private double RoundInputHeight(double value) => Math.Min(Math.Max(Math.Round(value, 2, MidpointRounding.AwayFromZero), 0.0), 100.0);

        /// <summary>
        /// Percent to pixels and back, each through the matching clamp. For example, 25 percent on
        /// a 200 border is 50 pixels, and 50 pixels is 25 percent.
        /// </summary>
        private double ScaleToScreenWidth(double value) => RoundScreenWidth(value / 100 * Border.Width);
        private double ScaleToScreenHeight(double value) => RoundScreenHeight(value / 100 * Border.Height);
        private double ScaleToInputWidth(double value) => RoundInputWidth(value * 100 / Border.Width);
        private double ScaleToInputHeight(double value) => RoundInputHeight(value * 100 / Border.Height);

        /// <summary>
        /// Only a disposing call releases the subscriptions. The flag is set either way, so later
        /// calls return at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                disposables.Dispose();
            }

            disposed = true;
        }
    }
}
