/*
 * Update reads the screen's device context once from the constructor and again whenever a caller
 * asks. It keeps the DPI in private fields and the sizes in properties that raise change
 * notifications. The Scale methods use those stored values. The observable variants recompute
 * whenever their input or the screen's WPF-pixel width or height changes, so calling Update after
 * a display change reaches any view bound to them.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// IScreenUnitConverter for the primary screen, from the size and resolution Windows reports
    /// for it (GetDeviceCaps): WPF pixels are 1/96 inch at the screen's logical DPI.
    /// </summary>
    public class ScreenUnitConverter : ReactiveObject, IScreenUnitConverter
    {
        /// <summary>
        /// These are the Win32 GetDeviceCaps indexes for physical size in millimetres, resolution
        /// in pixels and logical pixels per inch.
        /// </summary>
        private const int HORZSIZE = 4;
        private const int VERTSIZE = 6;
        private const int HORZRES = 8;
        private const int VERTRES = 10;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        private double screenWidthPixels;
        private double screenHeightPixels;
        private double widthMillimetres;
        private double heightMillimetres;
        /// <summary>
        /// These stay 96 until Update succeeds, so physical pixels equal WPF pixels until then.
        /// </summary>
        private double dpiX = 96;
        private double dpiY = 96;

        public ScreenUnitConverter()
        {
            Update();
        }

        public double ScreenWidthPixels
        {
            get => screenWidthPixels;
            private set => this.RaiseAndSetIfChanged(ref screenWidthPixels, value);
        }

        public double ScreenHeightPixels
        {
            get => screenHeightPixels;
            private set => this.RaiseAndSetIfChanged(ref screenHeightPixels, value);
        }

        public double ScreenWidthMM
        {
            get => widthMillimetres;
            private set => this.RaiseAndSetIfChanged(ref widthMillimetres, value);
        }

        public double ScreenHeightMM
        {
            get => heightMillimetres;
            private set => this.RaiseAndSetIfChanged(ref heightMillimetres, value);
        }

        /// <summary>
        /// Reads the primary screen's size, in pixels and millimetres, and its DPI.
        /// </summary>
        public void Update()
        {
            // Off Windows, the DPI stays 96 and the sizes stay 0, so millimetre scaling falls back
            // to 96/25.4 pixels per millimetre.
            if (!OperatingSystem.IsWindows())
                return;

            // A zero window handle gives the device context of the whole screen, which is released
            // in finally.
            var hdc = GetDC(IntPtr.Zero);
            try
            {
                // Clamping to 1 keeps the divisions below from dividing by zero if a query returns
                // 0.
                dpiX = Math.Max(GetDeviceCaps(hdc, LOGPIXELSX), 1);
                dpiY = Math.Max(GetDeviceCaps(hdc, LOGPIXELSY), 1);
                ScreenWidthMM = GetDeviceCaps(hdc, HORZSIZE);
                ScreenHeightMM = GetDeviceCaps(hdc, VERTSIZE);
                // For example, 3840 physical pixels at 144 DPI give 3840 * 96 / 144 = 2560 WPF
                // pixels.
                ScreenWidthPixels = GetDeviceCaps(hdc, HORZRES) * 96.0 / dpiX;
                ScreenHeightPixels = GetDeviceCaps(hdc, VERTRES) * 96.0 / dpiY;
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, hdc);
            }
        }

        public double ScaleWidthUnitToPixels(double value, ScreenUnit unit = ScreenUnit.Millimeter)
        {
            // Millimetres scale by the screen's WPF pixels per millimetre, so 10 mm on a 2560 px,
            // 600 mm screen gives about 42.7 px. With an unknown size of 0, it assumes 96 DPI and
            // 10 mm gives about 37.8 px.
            return unit == ScreenUnit.PhysicalPixels
                ? value * 96.0 / dpiX
                : (widthMillimetres > 0 ? value * ScreenWidthPixels / widthMillimetres : value * 96.0 / 25.4);
        }

        public double ScaleHeightUnitToPixels(double value, ScreenUnit unit = ScreenUnit.Millimeter)
        {
            return unit == ScreenUnit.PhysicalPixels
                ? value * 96.0 / dpiY
                : (heightMillimetres > 0 ? value * ScreenHeightPixels / heightMillimetres : value * 96.0 / 25.4);
        }

        public IObservable<double> ScaleWidthUnitToPixelsObservable(IObservable<double> valueObservable, ScreenUnit unit = ScreenUnit.Millimeter)
        {
            // WhenAnyValue yields the current width at once, so the first value is emitted as soon
            // as the input produces one. A later width change rescales the last input value.
            return valueObservable.CombineLatest(this.WhenAnyValue(x => x.ScreenWidthPixels), (v, _) => ScaleWidthUnitToPixels(v, unit));
        }

        public IObservable<double> ScaleHeightUnitToPixelsObservable(IObservable<double> valueObservable, ScreenUnit unit = ScreenUnit.Millimeter)
        {
            return valueObservable.CombineLatest(this.WhenAnyValue(x => x.ScreenHeightPixels), (v, _) => ScaleHeightUnitToPixels(v, unit));
        }
    }
}
