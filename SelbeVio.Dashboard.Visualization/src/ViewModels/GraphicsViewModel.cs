/*
 * Hosts a visualization view model and switches it between windowed and fullscreen display, while
 * exposing a calibration brush and a frame-rate value for binding. FullscreenToggle reads and
 * writes the Fullscreen flag on the shared VisualizationViewModel to decide the direction. Leaving
 * fullscreen raises the base class's close request. Entering it builds borderless, topmost,
 * maximized host-window settings sized from the current screen and DPI, then shows this view model
 * through the host window service. Owned disposables are released by Dispose or by the finalizer.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using SelbeVio.Data;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using ReactiveUI;
using Screen = System.Windows.Forms.Screen;

using System.Reflection;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class GraphicsViewModel : HostWindowViewModel, IDisposable
    {
        public ReactiveCommand<Unit, Unit> Fullscreen;
        private IHostWindowService hostWnd;
        private VisualizationViewModel vVM;
        private Brush calibrated;
        private double fpsCounter;
        private readonly CompositeDisposable disposables;

        public GraphicsViewModel(VisualizationViewModel vm, IHostWindowService hostWindow)
        {
            VVM = vm;
            hostWnd = hostWindow;
            disposables = new CompositeDisposable();
        }

        /// <summary>
        /// VVM.Fullscreen is the only state consulted: when set, the close request goes out and the
        /// flag is cleared; otherwise a host window is opened and the flag is set, so each call
        /// flips between the two modes.
        /// </summary>
        public void FullscreenToggle()
        {
            //toggle fullscreen via config automatization
            if (VVM.Fullscreen)
            {
                //changes fullscreen state
               RaiseCloseRequest();
                VVM.Fullscreen = false;
            }
            else
            {
                var screen = SelbeVio.Dashboard.Core.Helpers.Screen.FromVisual(Application.Current.MainWindow);
                // DpiX and Dpi are non-public static properties of SystemParameters, so they are
                // read through reflection and cast to int.
                PropertyInfo prop = typeof(SystemParameters).GetProperty("DpiX",
                    BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo prop2 = typeof(SystemParameters).GetProperty("Dpi",
                    BindingFlags.NonPublic | BindingFlags.Static);
                int dpiX = (int)prop.GetValue(null, null);
                int dpiY = (int)prop2.GetValue(null, null);
                // The minimum and maximum sizes are pinned to the same converted screen
                // dimensions, so the maximized window cannot be resized.
                var fsconfig = new HostWindowSettings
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
                    MinHeight = MMToWPFPixel(screen.Bounds.Height, dpiX),
                    MinWidth = MMToWPFPixel(screen.Bounds.Width, dpiY),
                    MaxHeight=MMToWPFPixel(screen.Bounds.Height, dpiX),
                    MaxWidth = MMToWPFPixel(screen.Bounds.Width, dpiY),
                };
                hostWnd.Show(fsconfig, this);
                VVM.Fullscreen = true;
            }
        }

        /// <summary>
        /// Scales a device length to 96-per-inch units; for example, 1920 at 144 dpi gives 1920 *
        /// 96 / 144 = 1280.
        /// </summary>
        private double MMToWPFPixel(double laptop, double dpiHost)
        {
            return (laptop * 96 / dpiHost);
        }
        ~GraphicsViewModel()
        {
            disposables.Dispose();
        }

        /// <summary>
        /// Falls back to the primary screen when no window is given or no screen is found for its
        /// handle.
        /// </summary>
        private Screen GetActiveScreen(Window window)
        {
            Screen screen = null;
            if (window != null)
            {
                screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
            }
            if (screen == null)
            {
                screen = Screen.PrimaryScreen;
            }
            return screen;
        }

        public VisualizationViewModel VVM
        {
            get => vVM;
            // Unlike Calibrated and FpsCounter, this setter raises no change notification.
            set => vVM = value;
        }

        public Brush Calibrated
        {
            get => calibrated;
            // RaiseAndSetIfChanged notifies bindings only when the new value differs.
            set => this.RaiseAndSetIfChanged(ref calibrated, value);
        }

        public double FpsCounter
        {
            get => fpsCounter;
            set => this.RaiseAndSetIfChanged(ref fpsCounter, value);
        }

        /// <summary>
        /// Explicit implementation, so it is reachable only through an IDisposable reference; the
        /// finalizer disposes the same collection.
        /// </summary>
        void IDisposable.Dispose()
        {
            disposables.Dispose();
        }

    }
}
