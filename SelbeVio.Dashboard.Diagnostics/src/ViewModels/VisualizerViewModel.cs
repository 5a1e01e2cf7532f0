/*
 * View model for a touch drawing and diagnostics surface. It exposes pen colours, sizes and
 * toggles, four rectangles of region coordinates, and a fullscreen mode that reopens this same
 * view model in a borderless, maximized host window. Construction reads the initial toggle states
 * from DashboardSettings.Diagnostics, and most toggles write their new state back there, so that
 * settings object is shared state kept in step with the UI. The stencil popup model and the
 * SelbeVio settings are fetched from the Splat locator rather than passed in. Commands and
 * subscriptions are all collected in one CompositeDisposable, which is released before the base
 * class disposes.
 */
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using Splat;
using System.Linq;
using System.Windows;

using SelbeVio.Dashboard.Core.Helpers;
using System.Reflection;
using System.Windows.Media.Animation;
using System.Threading;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class VisualizerViewModel : HostWindowViewModel, IEnableLogger, IDisposable
    {
        /// <summary>
        /// This is the largest entry in the pen size list; the initial selection is the smallest
        /// size, not this one.
        /// </summary>
        private const double DEFAULT_PEN_SIZE = 20;
        private ReactiveList<Color> colors;
        private ReactiveList<double> penSizes;
        private ReactiveList<DrawMode> penModes;
        private Color eraserColor;
        private double selectedSize;
        /// <summary>
        /// The constructor overwrites this initial value with the first palette entry.
        /// </summary>
        private Color selectedColor = Color.FromRgb(231, 76, 60);
        private Color penColor;
        private double penSize;
        private int pointerCount;

        private bool thicknessEnabled;
        private bool penEnabled;
        private bool penModeEnabled;
        private bool autoColorSelectionEnabled;
        private bool isFullscreen;
        private bool touchCountEnable;

        /// <summary>
        /// ToggleFullScreen switches this between "Fullscreen" and "FullscreenExit", so the icon
        /// shows the action that the next toggle performs. It starts in the windowed state.
        /// </summary>
        private string fullScreenIcon = "Fullscreen";

        #region Touch Stream Settings

        /// <summary>
        /// Loaded from settings.Diagnostics.RegionVisualizationEnabled in the constructor, and
        /// written back there on every change by a subscription.
        /// </summary>
        private bool zoneVisualizationEnabled;

        /// <summary>
        /// Separate from StencilPopupViewModel.StencilPopUpOpen. The Fullscreen command closes the
        /// popup through the child model, not through this flag.
        /// </summary>
        private bool stencilPopUpOpen;

        /// <summary>
        /// Visual zone properties
        /// </summary>
        private double region1RectX;

        private double region1RectY;

        private double region1RectWidth;

        private double region1RectHeight;

        private double region2RectX;

        private double region2RectY;

        private double region2RectWidth;

        private double region2RectHeight;

        private double region3RectX;

        private double region3RectY;

        private double region3RectWidth;

        private double region3RectHeight;

        private double region4RectX;

        private double region4RectY;

        private double region4RectWidth;

        private double region4RectHeight;

        #endregion

        #region Disposable settings

        private CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        #endregion

        /// <summary>
        /// Used only by ToggleFullScreen to open the fullscreen host window with this view model.
        /// </summary>
        IHostWindowService hostWindow;
        /// <summary>
        /// The toggle commands and the zone subscription write directly into this instance, so
        /// changes land in the settings object the caller passed in.
        /// </summary>
        public readonly DashboardSettings settings;

        #region Commands

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PenToggle { get; protected set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AutoColorSelectionToggle { get; protected set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ThicknessToggle { get; protected set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Fullscreen { get; protected set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Clear { get; protected set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> TouchCountToggle { get; private set; }

        #endregion

        #region Public Properties

        public IReactiveDeviceMonitor Monitor { get; private set; }

        public SelbeVioSettings SelbeVio { get; private set; }

        public int PointerCount
        {
            get => pointerCount;
            set => this.RaiseAndSetIfChanged(ref pointerCount, value);
        }

        public bool ThicknessEnabled
        {
            get => thicknessEnabled;
            set => this.RaiseAndSetIfChanged(ref thicknessEnabled, value);
        }

        public bool PenEnabled
        {
            get => penEnabled;
            set => this.RaiseAndSetIfChanged(ref penEnabled, value);
        }

        public bool PenModeEnabled
        {
            get => penModeEnabled;
            set => this.RaiseAndSetIfChanged(ref penModeEnabled, value);
        }

        public bool AutoColorSelectionEnabled
        {
            get => autoColorSelectionEnabled;
            set => this.RaiseAndSetIfChanged(ref autoColorSelectionEnabled, value);
        }

        public bool IsFullscreen
        {
            get => isFullscreen;
            set => this.RaiseAndSetIfChanged(ref isFullscreen, value);
        }

        public string FullScreenIcon
        {
            get => fullScreenIcon;
            set => this.RaiseAndSetIfChanged(ref fullScreenIcon, value);
        }

        public bool TouchCountEnable
        {
            get => touchCountEnable;
            set => this.RaiseAndSetIfChanged(ref touchCountEnable, value);
        }

        public bool ZoneVisualizationEnabled
        {
            get => zoneVisualizationEnabled;
            set => this.RaiseAndSetIfChanged(ref zoneVisualizationEnabled, value);
        }

        /// <summary>
        /// The list reference never changes, but item 0 is swapped in place by the theme
        /// subscription, so views bound to the list see that entry change.
        /// </summary>
        public ReactiveList<Color> PenColors
        {
            get => colors;
        }

        /// <summary>
        /// Created empty in the constructor and not filled anywhere in this class.
        /// </summary>
        public ReactiveList<DrawMode> PenModes
        {
            get => penModes;
        }

        public ReactiveList<double> PenSizes
        {
            get => penSizes;
        }

        public double SelectedSize
        {
            get => selectedSize;
            set => this.RaiseAndSetIfChanged(ref selectedSize, value);
        }

        public Color EraserColor
        {
            get => eraserColor;
            set => this.RaiseAndSetIfChanged(ref eraserColor, value);
        }

        public Color SelectedColor
        {
            get => selectedColor;
            set => this.RaiseAndSetIfChanged(ref selectedColor, value);
        }

        public StencilPopupViewModel StencilPopupViewModel { get; private set; }

        public bool StencilPopUpOpen
        {
            get => stencilPopUpOpen;
            set => this.RaiseAndSetIfChanged(ref stencilPopUpOpen, value);
        }

        public double Region1RectX
        {
            get => region1RectX;
            set => this.RaiseAndSetIfChanged(ref region1RectX, value);
        }

        public double Region1RectY
        {
            get => region1RectY;
            set => this.RaiseAndSetIfChanged(ref region1RectY, value);
        }

        public double Region1RectWidth
        {
            get => region1RectWidth;
            set => this.RaiseAndSetIfChanged(ref region1RectWidth, value);
        }

        public double Region1RectHeight
        {
            get => region1RectHeight;
            set => this.RaiseAndSetIfChanged(ref region1RectHeight, value);
        }

        public double Region2RectX
        {
            get => region2RectX;
            set => this.RaiseAndSetIfChanged(ref region2RectX, value);
        }

        public double Region2RectY
        {
            get => region2RectY;
            set => this.RaiseAndSetIfChanged(ref region2RectY, value);
        }

        public double Region2RectWidth
        {
            get => region2RectWidth;
            set => this.RaiseAndSetIfChanged(ref region2RectWidth, value);
        }

        public double Region2RectHeight
        {
            get => region2RectHeight;
            set => this.RaiseAndSetIfChanged(ref region2RectHeight, value);
        }

        public double Region3RectX
        {
            get => region3RectX;
            set => this.RaiseAndSetIfChanged(ref region3RectX, value);
        }

        public double Region3RectY
        {
            get => region3RectY;
            set => this.RaiseAndSetIfChanged(ref region3RectY, value);
        }

        public double Region3RectWidth
        {
            get => region3RectWidth;
            set => this.RaiseAndSetIfChanged(ref region3RectWidth, value);
        }

        public double Region3RectHeight
        {
            get => region3RectHeight;
            set => this.RaiseAndSetIfChanged(ref region3RectHeight, value);
        }

        public double Region4RectX
        {
            get => region4RectX;
            set => this.RaiseAndSetIfChanged(ref region4RectX, value);
        }

        public double Region4RectY
        {
            get => region4RectY;
            set => this.RaiseAndSetIfChanged(ref region4RectY, value);
        }

        public double Region4RectWidth
        {
            get => region4RectWidth;
            set => this.RaiseAndSetIfChanged(ref region4RectWidth, value);
        }

        public double Region4RectHeight
        {
            get => region4RectHeight;
            set => this.RaiseAndSetIfChanged(ref region4RectHeight, value);
        }

        #endregion

        /// <summary>
        /// Requires StencilPopupViewModel and SelbeVioSettings to be registered with Splat.
        /// GetService returns null otherwise, and Fullscreen dereferences the popup model.
        /// </summary>
        public VisualizerViewModel(IReactiveDeviceMonitor monitor, IHostWindowService hw, DashboardSettings dashboardSettings)
        {
            Monitor = monitor;
            // Replaces the field-initialized CompositeDisposable before anything is registered, so
            // every command and subscription below goes into this instance.
            disposables = new CompositeDisposable();
            hostWindow = hw;
            settings = dashboardSettings;
            StencilPopupViewModel = Locator.Current.GetService<StencilPopupViewModel>();
            SelbeVio = Locator.Current.GetService<SelbeVioSettings>();
            // Initial toggle states are copied from the persisted diagnostics settings before any
            // command exists.
            AutoColorSelectionEnabled = settings.Diagnostics.DrawingModeColorEnable;
            ThicknessEnabled = settings.Diagnostics.DrawingThicknessEnable;
            TouchCountEnable = settings.Diagnostics.TouchCountMessageEnable;
            ZoneVisualizationEnabled = settings.Diagnostics.RegionVisualizationEnabled;

            colors = new ReactiveList<Color>
            {
                Colors.Black,
                Colors.RoyalBlue,
                Colors.GreenYellow,
                Colors.Yellow,
                Colors.Orange,
                Colors.Red,
                Colors.Purple,
                Colors.Maroon,
                Colors.Peru,
                Colors.Gold,
                Colors.Purple,
                Colors.Sienna,
                Colors.SlateBlue,
                Colors.SpringGreen,
                Colors.Teal,
                Colors.Tomato,
                Colors.Turquoise,
                Colors.Violet,
                Colors.Yellow,
                Colors.YellowGreen,
                Colors.Fuchsia,
                Colors.Indigo,
                Colors.MidnightBlue,
                Colors.SteelBlue,
                Colors.SpringGreen,
                Colors.MediumBlue,
                Colors.MediumOrchid,
                Colors.MediumPurple,
                Colors.MediumSeaGreen,
                Colors.MediumSlateBlue,
            };

            // WhenAnyValue emits the current AppTheme as soon as it is subscribed, so colors[0] is
            // already theme-adjusted when SelectedColor reads it below. A later theme change
            // rewrites only the list entry; SelectedColor and penColor keep their earlier values.
            dashboardSettings.WhenAnyValue(x => x.AppTheme).Subscribe(_ =>
            {
                // Only the exact string "Dark" selects WhiteSmoke; any other theme value restores
                // black.
                if (dashboardSettings.AppTheme == "Dark")
                {
                    colors[0] = Colors.WhiteSmoke;
                }
                else
                {
                    colors[0] = Colors.Black;
                }
            }).DisposeWith(disposables);

            // Takes the theme-adjusted first entry, for example WhiteSmoke under the "Dark" theme.
            SelectedColor = colors.FirstOrDefault();

            penSizes = new ReactiveList<double>
            {
                1,
                3,
                6,
                10,
                15,
                DEFAULT_PEN_SIZE,
            };

            // Starts with the thinnest pen, size 1, rather than DEFAULT_PEN_SIZE.
            SelectedSize = penSizes[0];
            penSize = penSizes[0];
            penColor = colors[0];

            penModes = new ReactiveList<DrawMode>();

            // Flips only the local flag; unlike the other toggles, nothing is written to settings.
            PenToggle = ReactiveCommand.Create(() =>
            {
                PenEnabled = !PenEnabled;
            }).DisposeWith(disposables);

            AutoColorSelectionToggle = ReactiveCommand.Create(() =>
            {
                AutoColorSelectionEnabled = !AutoColorSelectionEnabled;
                // Persists the value that was just flipped, so the property and the setting stay
                // equal after each execution.
                settings.Diagnostics.DrawingModeColorEnable = AutoColorSelectionEnabled;
            }).DisposeWith(disposables);

            ThicknessToggle = ReactiveCommand.Create(() =>
            {
                ThicknessEnabled = !ThicknessEnabled;
                settings.Diagnostics.DrawingThicknessEnable = ThicknessEnabled;
            }).DisposeWith(disposables);

            // Clear is assigned after this command, but the lambda reads it only when executed, by
            // which time it is set. Subscribing to Clear.Execute() is what actually runs it.
            Fullscreen = ReactiveCommand.Create(() =>
            {
                Clear.Execute().Subscribe();
                // The popup is closed through the child model before the window switches.
                StencilPopupViewModel.StencilPopUpOpen = false;
                ToggleFullScreen();
            }).DisposeWith(disposables);

            Clear = ReactiveCommand.Create(() =>
            {
            }).DisposeWith(disposables);

            // Does not flip TouchCountEnable. It copies the property's current value into
            // settings, so the property must already hold the new state when the command runs.
            TouchCountToggle = ReactiveCommand.Create(() =>
            {
                settings.Diagnostics.TouchCountMessageEnable = TouchCountEnable;
            }).DisposeWith(disposables);

            // Emits the current value immediately and then every change, writing each value
            // through to settings without needing a command call.
            this.WhenAnyValue(x => x.ZoneVisualizationEnabled)
            .Subscribe(x => settings.Diagnostics.RegionVisualizationEnabled = x)
            .DisposeWith(disposables);
        }

        /// <summary>
        /// Switches between the normal window and a chrome-less, topmost, maximized host window
        /// that shows this same view model. FullScreenIcon follows the state.
        /// </summary>
        public void ToggleFullScreen()
        {
            if (IsFullscreen)
            {
                IsFullscreen = false;
                // The close request is raised through the base view model after the flag is
                // cleared, so anything reading IsFullscreen during the close already sees false.
                RaiseCloseRequest();
                FullScreenIcon = "Fullscreen";
            }
            else
            {
                IsFullscreen = true;
                // The target screen is chosen from the application's main window.
                Screen screen = Screen.FromVisual(System.Windows.Application.Current.MainWindow);

                // Reads non-public static DPI properties of SystemParameters by reflection. The
                // int casts below require those properties to hold int values.
                PropertyInfo forWidth = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo forHeight = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                int hostDpiW = (int)forWidth.GetValue(null, null);
                int hostDpiH = (int)forHeight.GetValue(null, null);

                // Min and max sizes are set to the same converted screen dimensions, which fixes
                // the window at the screen size in 96-per-inch units. For example, a screen 2560
                // pixels wide at 144 DPI gives 2560 × 96 / 144 ≈ 1706.7.
                hostWindow.Show(new HostWindowSettings()
                {
                    Topmost = true,
                    WindowState = WindowState.Maximized,
                    IgnoreTaskbarOnMaximize = true,

                    IsWindowDraggable = false,
                    TitlebarHeight = 0,

                    ShowTitleBar = false,
                    ShowIconOnTitleBar = false,
                    ShowCloseButton = false,
                    ShowMinButton = false,
                    ShowMaxRestoreButton = false,

                    MinHeight = MMToWPFPixel(screen.Bounds.Height, hostDpiW),
                    MinWidth = MMToWPFPixel(screen.Bounds.Width, hostDpiH),
                    MaxHeight = MMToWPFPixel(screen.Bounds.Height, hostDpiW),
                    MaxWidth = MMToWPFPixel(screen.Bounds.Width, hostDpiH),
                }, this);

                FullScreenIcon = "FullscreenExit";
            }
        }

        /// <summary>
        /// HostWindow does not operate based on device pixels.
        /// Here we use a generic "96" DPI value and scale
        /// the values with the host DPI.
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="dpiHost"></param>
        /// <returns></returns>
        private double MMToWPFPixel(double screen, int dpiHost)
        {
            // The division happens in double arithmetic. For example, 1920 at 96 DPI stays 1920,
            // while 1920 at 120 DPI becomes 1536. A DPI of zero would give infinity rather than
            // throw.
            return (screen * 96) / dpiHost;
        }

        /// <summary>
        /// Releases this class's commands and subscriptions only once, then calls base.Dispose on
        /// every call, including repeats.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }

}
