/*
 * Draws live touch input from the device monitor as ink on a canvas over the visualizer view. The
 * constructor subscribes to the draw mode setting, the view model's Clear signal and the monitor's
 * touch frames, which are handled on the UI thread one touch at a time. OnTouch maps each touch
 * into canvas coordinates for the current draw mode. It then starts, extends or forgets a stroke
 * and hover layer per touch Id, keeping that per-pointer state in two dictionaries.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.Controls;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Models;
using Splat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public class TouchInkVisualizer : InkCanvas, IDisposable {
        #region Fields/Properties

        public Color SelectedColor { get; private set; }

        public DrawMode selectedDrawMode { get; private set; }

        public VisualizerView ParentView { get; private set; }
        public VisualizerViewModel ViewModel { get; private set; }

        /// <summary>
        /// Strokes still being extended, keyed by touch Id. An entry is removed on Leave, on a
        /// hover update, or when Enter reuses the Id.
        /// </summary>
        private Dictionary<int, Stroke> activePointers = new Dictionary<int, Stroke>();
        private Dictionary<int, VisualizerInfo> hoverPointers = new Dictionary<int, VisualizerInfo>();
        private Func<double, double> MmToPx;

        private bool disposed;

        private CompositeDisposable disposables = new CompositeDisposable();

        #endregion Fields/Properties

        public TouchInkVisualizer(VisualizerView view) {
            ParentView = view;
            // The parent's DataContext must already be a VisualizerViewModel, since its Monitor is
            // read immediately.
            ViewModel = ParentView.DataContext as VisualizerViewModel;
            IReactiveDeviceMonitor monitor = ViewModel.Monitor;
            MmToPx = (double value) => { return monitor.ScaleWidthMmToPx(value); };

            ClipToBounds = true;

            // Not hit-testable, so input passes through and the InkCanvas never inks on its own.
            IsHitTestVisible = false;

            var settings = Splat.Locator.Current.GetService<DashboardSettings>();
            settings.Diagnostics.WhenAnyValue(x => x.DrawMode).Subscribe(x => {
                selectedDrawMode = settings.Diagnostics.DrawMode;
            }).DisposeWith(disposables);

            // Clear empties Children, which holds the hover layers; Strokes is not touched here.
            ViewModel.Clear.Subscribe(x => {
                Children.Clear();
            }).DisposeWith(disposables);

            // Handled on the UI thread because handling changes Strokes, Children and the view
            // model.
            monitor.TouchFrameReportObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => {
                OnTouchFrame(x);
            }).DisposeWith(disposables);
        }

        private void TouchInkVisualizer_Loaded(object sender, RoutedEventArgs e) {}

        private void RemovePointerById(int id) {
            if (activePointers.ContainsKey(id))
                activePointers.Remove(id);
        }

        private void RemoveHoverById(int id) {
            if (hoverPointers.ContainsKey(id))
                hoverPointers.Remove(id);
        }

        /// <summary>
        /// Color comes from PenColors by touch Id when auto color is on, so the Id must be a valid
        /// index; otherwise it comes from index 0. The last renderer argument is false only for
        /// passive erasers, and for pens when pens are disabled and ThicknessEnabled is on. Enabled
        /// pens get a MarkerRenderer.
        /// </summary>
        private IRenderer GetRenderer(SelbeVioTouch touch, PointEx sp) {
            if (ViewModel.AutoColorSelectionEnabled)
                SelectedColor = ViewModel.PenColors[touch.Id];
            else
                SelectedColor = ViewModel.PenColors[0];

            switch (touch.Type) {
                case TouchType.Passive:
                    if (touch.Mode == StylusMode.Eraser)
                        return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, false);
                    else
                        return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, true);

                case TouchType.Pen:
                    if (ViewModel.PenEnabled)
                        return new MarkerRenderer(sp, SelectedColor, MmToPx);
                    else
                        return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, !ViewModel.ThicknessEnabled);

                default:
                    return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, true);
            }
        }

        private IRenderer GetHoverRenderer(SelbeVioTouch touch, PointEx sp) {
            return new HoverRenderer(sp);
        }

        private void OnTouchFrame(SelbeVioTouchFrame frame) {
            foreach (SelbeVioTouch touch in frame) {
                OnTouch(touch);
            }
        }

        private void OnTouch(SelbeVioTouch touch) {
            if ((!this.IsVisible)) {
                return;
            }

            PointEx sp = null;

            // Absolute mode reads X and Y as fractions of the screen: X 0.5 on a 1920-pixel screen
            // is screen point 960, which PointFromScreen turns into canvas coordinates. Width is
            // scaled by ScreenWidthPX over DeviceWidthPX.
            if (selectedDrawMode == DrawMode.Absolute) {
                sp = new PointEx(PointFromScreen(
                        new Point(touch.X * ViewModel.Monitor.ScreenWidthPX,
                                    touch.Y * ViewModel.Monitor.ScreenHeightPX)),
                                    touch.Width * (ViewModel.Monitor.ScreenWidthPX / ViewModel.Monitor.DeviceWidthPX));
            }

            // FullScreen Draw Mode
            else if (selectedDrawMode == DrawMode.Windowed) {
                // get the starting point of the visualizer window
                var strtPt = this.PointToScreen(new Point(0, 0));

                // get the current dpi scale
                float dpiX, dpiY;
                using (var g = Graphics.FromHwnd(IntPtr.Zero)) {
                    dpiX = g.DpiX;
                    dpiY = g.DpiY;
                }

                // calculates the width and height of visualizer window according to the current dpi setting
                var calcWidth = (this.ActualWidth * dpiX) / 96.0;
                var calcHeight = (this.ActualHeight * dpiY) / 96.0;

                // Windowed mode reads X and Y as fractions of this control instead. At 144 DPI an
                // 800-unit canvas is 1200 pixels, so X 0.25 lands 300 pixels right of the
                // control's screen origin.
                sp = new PointEx(PointFromScreen(
                                new Point((touch.X * calcWidth + strtPt.X), (touch.Y * calcHeight + strtPt.Y))),
                                touch.Width * (calcWidth / ViewModel.Monitor.DeviceWidthPX));
            }

            else { return; }

            // Process
            switch (touch.State) {
                // Stale entries for the Id are removed first so the Add calls below cannot throw
                // on a duplicate key.
                case TouchState.Enter: {
                        RemovePointerById(touch.Id);
                        RemoveHoverById(touch.Id);

                        if (ViewModel.AutoColorSelectionEnabled)
                            SelectedColor = ViewModel.PenColors[touch.Id];
                        else
                            SelectedColor = ViewModel.PenColors[0];

                        StylusPointCollection spc = new StylusPointCollection();
                        spc.Add(new StylusPoint(sp.X, sp.Y, 1f)); // pressure = 1f
                        // The stroke starts as one full-pressure point with an ellipse tip sized
                        // to the touch width. Adding it to Strokes makes the InkCanvas draw it.
                        Stroke newStroke = new Stroke(spc) { DrawingAttributes = { Color = SelectedColor, FitToCurve = false, StylusTip = StylusTip.Ellipse, Width = sp.Width, Height = sp.Width } };

                        activePointers.Add(touch.Id, newStroke);
                        Strokes.Add(newStroke);

                        VisualizerInfo hoverInfo = new VisualizerInfo { Layer = GetHoverRenderer(touch, sp), Pointer = sp };
                        hoverPointers.Add(touch.Id, hoverInfo);
                        Children.Add(hoverInfo.Layer);
                        break;
                    }

                case TouchState.Update: {
                        // Hovering ends stroke extension. The stroke stays drawn, and contact
                        // resumes drawing only after a new Enter.
                        if (touch.Hover) {
                            RemovePointerById(touch.Id);

                            if (!hoverPointers.ContainsKey(touch.Id))
                                return;

                            hoverPointers[touch.Id].Pointer = sp;
                            hoverPointers[touch.Id].Layer.Update(sp);
                        } else {
                            if (!activePointers.ContainsKey(touch.Id))
                                return;

                            // Points within 2 units of the stroke's last point are skipped to keep
                            // jitter out.
                            if (PointEx.Distance(new PointEx(sp.X, sp.Y, 0), new PointEx(activePointers[touch.Id].StylusPoints[activePointers[touch.Id].StylusPoints.Count - 1].ToPoint(), 0)) < 2)
                                return;

                            activePointers[touch.Id].StylusPoints.Add(new StylusPoint(sp.X, sp.Y, 1f)); // pressure = 1f
                        }
                        break;
                    }

                case TouchState.Leave: {

                        // Leave forgets both entries, but the finished stroke stays on the canvas.
                        RemovePointerById(touch.Id);
                        RemoveHoverById(touch.Id);
                        break;
                    }
            }

            // PointerCount reports how many strokes are still being extended after each handled
            // touch.
            ViewModel.PointerCount = activePointers.Count;
        }

        /// <summary>
        /// Subscriptions are released only on an explicit Dispose; the finalizer just marks the
        /// object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~TouchInkVisualizer() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
