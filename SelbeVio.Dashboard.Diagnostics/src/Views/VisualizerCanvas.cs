/*
 * Overlay canvas that visualises live touch and shape data from the view model's device monitor.
 * Reports are moved to the UI thread. Touches are drawn only in Absolute or Windowed mode, shapes
 * only in Shape mode, and nothing is drawn while hidden. Each touch id maps to a drawing renderer
 * in activePointers and a hover cursor in hoverPointers, and both layers are added as children.
 * The view model's Clear signal wipes the children, and Dispose ends every subscription.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Models;
using Splat;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    public class VisualizerCanvas : Canvas, IDisposable
    {
        public Color SelectedColor { get; private set; }
        /// <summary>
        /// Tracks settings.Diagnostics.DrawMode through the constructor subscription; WhenAnyValue
        /// emits the current value at once, so the field is set before any report arrives.
        /// </summary>
        public DrawMode selectedDrawMode { get; private set; }
        public bool RenderOnlyFirst { get; private set; }
        
        /// <summary>
        /// Touch id to its current drawing renderer and last point. Removing an entry freezes its
        /// layer but leaves it in Children, so the finished stroke stays visible.
        /// </summary>
        private Dictionary<int, VisualizerInfo> activePointers = new Dictionary<int, VisualizerInfo>();
        /// <summary>
        /// Touch id to its hover-cursor renderer and last point.
        /// </summary>
        private Dictionary<int, VisualizerInfo> hoverPointers = new Dictionary<int, VisualizerInfo>();
        private Func<double, double> MmToPx;
        private VisualizerViewModel vm;
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

        public VisualizerCanvas(VisualizerViewModel vvm, bool renderOnlyFirst = false)
        {
            var settings = Splat.Locator.Current.GetService<DashboardSettings>();
            RenderOnlyFirst = renderOnlyFirst;

            settings.Diagnostics.WhenAnyValue(x => x.DrawMode).Subscribe(x => selectedDrawMode = settings.Diagnostics.DrawMode).DisposeWith(disposables);

            ClipToBounds = true;

            IReactiveDeviceMonitor monitor = vvm.Monitor;

            // Every length, stroke widths included, is converted with the monitor's horizontal
            // mm-to-pixel scale.
            MmToPx = value => monitor.ScaleWidthMmToPx(value);
            // Not hit-testable, so the overlay does not take mouse input from controls beneath it.
            IsHitTestVisible = false;

            DataContext = vm = vvm;

            // hoverPointers is not cleared here; a later Down for the same id replaces its stale
            // entry.
            vm.Clear.Subscribe(x =>
            {
                Children.Clear();
                activePointers.Clear();
            })
                .DisposeWith(disposables);

            // Handlers change Children and other WPF objects, which must happen on the UI thread,
            // so reports are observed on the main scheduler.
            monitor.TouchFrameReportObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    OnTouchFrame(x);
                })
                .DisposeWith(disposables);

            monitor.ShapeReportObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    OnShapeReport(x);
                })
                .DisposeWith(disposables);
        }

        private void RemovePointerById(int id)
        {
            if (activePointers.ContainsKey(id))
            {
                // Freeze finishes the renderer: VariableWidthLineRenderer freezes its geometry,
                // while MarkerRenderer keeps fading.
                activePointers[id].Layer.Freeze();
                activePointers.Remove(id);
            }
        }

        private void RemoveHoverById(int id)
        {
            if (hoverPointers.ContainsKey(id))
            {
                hoverPointers[id].Layer.Freeze();
                hoverPointers.Remove(id);
            }
        }

        /// <summary>
        /// RenderOnlyFirst always gets a variable-width line. A stylus eraser uses EraserColor when
        /// PenEnabled and the selected colour otherwise; any other stylus mode gets a fixed-width
        /// line. A finger gets a MarkerRenderer when PenEnabled, otherwise a line that is
        /// fixed-width unless ThicknessEnabled. Any other type gets a fixed-width line.
        /// </summary>
        private IRenderer GetRenderer(SelbeVioTouch touch, PointEx sp)
        {
            //setting the renderer

            if (vm.AutoColorSelectionEnabled)
            {
                // SelectedColor is set as a side effect. With auto colour the touch id indexes
                // PenColors, so PenColors needs an entry for every id that occurs.
                SelectedColor = vm.PenColors[touch.Id];
            }
            else
            {
                SelectedColor = vm.PenColors[0];
            }

            if (RenderOnlyFirst)
            {
                return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx);
            }

            switch (touch.Type)
            {
                case TouchType.Stylus:

                    if (touch.Mode == StylusMode.Eraser)
                    {
                        if (!vm.PenEnabled)
                        {
                            return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx);
                        }
                        else
                        {
                            return new VariableWidthLineRenderer(sp, vm.EraserColor, FillRule.Nonzero, MmToPx);
                        }
                    }
                    else
                    {
                        return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, true);
                    }

                case TouchType.Finger:
                    if (vm.PenEnabled)
                    {
                        return new MarkerRenderer(sp, SelectedColor, MmToPx);
                    }
                    else
                    {
                        return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, !vm.ThicknessEnabled);
                    }
            }
            return new VariableWidthLineRenderer(sp, SelectedColor, FillRule.Nonzero, MmToPx, true);
        }

        private IRenderer GetHoverRenderer(PointEx sp)
        {
            return new HoverRenderer(sp);
        }

        private void OnTouchFrame(SelbeVioTouchFrame frame)
        {
            // In this mode only the touch with id 0 is drawn.
            if (RenderOnlyFirst)
            {
                foreach (SelbeVioTouch touch in frame)
                {
                    if (touch.Id == 0)
                    {
                        OnTouch(touch);
                    }
                }
            }
            else
            {
                foreach (SelbeVioTouch touch in frame)
                {
                    OnTouch(touch);
                }
            }
        }

        private void OnTouch(SelbeVioTouch touch)
        {
            // Hidden canvases and Shape mode skip touches entirely, and PointerCount is left
            // unchanged.
            if (IsVisible && selectedDrawMode != DrawMode.Shape)
            {
                PointEx shadowPosition = null;

                if (selectedDrawMode == DrawMode.Absolute)
                {
                    // Touch coordinates are fractions of the screen. Example: X 0.5 on a
                    // 1920-pixel-wide screen gives screen x 960, which PointFromScreen maps into
                    // canvas coordinates. Width is scaled by screen pixels per device pixel.
                    shadowPosition = new PointEx(
                        PointFromScreen(new Point(touch.X * vm.Monitor.ScreenWidthPX, touch.Y * vm.Monitor.ScreenHeightPX)),
                        touch.Width * (vm.Monitor.ScreenWidthPX / vm.Monitor.DeviceWidthPX)
                        );
                }
                else if(selectedDrawMode == DrawMode.Windowed)
                {
                    // Fractions span the canvas's own size, converted to physical pixels with the
                    // system DPI (96 is 100%) and offset by the canvas's screen origin. Example:
                    // ActualWidth 800 at 144 DPI gives scaleX 1200, so X 0.5 lands 600 pixels
                    // right of the origin.
                    var origin = this.PointToScreen(new Point(0, 0));
                    using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        double scaleX = ActualWidth * graphics.DpiX / 96;
                        double scaleY = ActualHeight * graphics.DpiY / 96;

                        shadowPosition = new PointEx(
                            PointFromScreen(new Point(touch.X * scaleX + origin.X, touch.Y * scaleY + origin.Y)),
                            touch.Width * (scaleX / vm.Monitor.DeviceWidthPX)
                            );
                    }
                }
                else
                {
                    return;
                }

                PointEx pointer = shadowPosition;

                switch (touch.State)
                {
                    // Down discards earlier entries for the id; their layers freeze but stay
                    // visible. It always creates a hover cursor, but a drawing renderer only for a
                    // contact that is not hovering. The immediate Update draws the first dot.
                    case TouchState.Down:
                        RemovePointerById(touch.Id);
                        RemoveHoverById(touch.Id);

                        hoverPointers.Add(touch.Id, new VisualizerInfo()
                        {
                            Layer = GetHoverRenderer(shadowPosition),
                            Pointer = pointer
                        });
                        Children.Add(hoverPointers[touch.Id].Layer);

                        if (!touch.Hover)
                        {
                            activePointers.Add(touch.Id, new VisualizerInfo()
                            {
                                Layer = GetRenderer(touch, shadowPosition),
                                Pointer = pointer
                            });
                            Children.Add(activePointers[touch.Id].Layer);

                            activePointers[touch.Id].Pointer = pointer;
                            activePointers[touch.Id].Layer.Update(shadowPosition);
                        }
                        break;
                    case TouchState.Move:
                        // A hover move ends any drawing for this id, then moves the hover cursor
                        // if one was created.
                        if (touch.Hover)
                        {
                            RemovePointerById(touch.Id);
                            //bypass crash if renderer was not added first.
                            if (!hoverPointers.ContainsKey(touch.Id))
                                return;
                            hoverPointers[touch.Id].Pointer = pointer;
                            hoverPointers[touch.Id].Layer.Update(shadowPosition);
                        }
                        else
                        {
                            // A contact move with no preceding Down still gets a renderer, so the
                            // stroke starts here.
                            if (!activePointers.ContainsKey(touch.Id))
                            {
                                //received a move without a down, handle gracefully
                                activePointers.Add(touch.Id, new VisualizerInfo()
                                {
                                    Layer = GetRenderer(touch, shadowPosition),
                                    Pointer = pointer
                                });
                                Children.Add(activePointers[touch.Id].Layer);
                            }
                            // Identical moves are ignored. A changed move extends the current
                            // renderer to the new point, then freezes it and starts a new one
                            // there. Each changed move therefore adds a child, and colour or type
                            // is re-chosen through GetRenderer.
                            if (pointer.Width != activePointers[touch.Id].Pointer.Width ||
                                pointer.X != activePointers[touch.Id].Pointer.X ||
                                pointer.Y != activePointers[touch.Id].Pointer.Y)
                            {
                                activePointers[touch.Id].Pointer = pointer;
                                activePointers[touch.Id].Layer.Update(shadowPosition);

                                RemovePointerById(touch.Id);
                                activePointers.Add(touch.Id, new VisualizerInfo()
                                {
                                    Layer = GetRenderer(touch, shadowPosition),
                                    Pointer = pointer
                                });
                                Children.Add(activePointers[touch.Id].Layer);
                            }
                        }
                        break;
                    case TouchState.Up:
                        // Up freezes both layers and forgets the id; the strokes remain as
                        // children.
                        RemovePointerById(touch.Id);
                        RemoveHoverById(touch.Id);
                        break;
                }

                // Counts only contacts that currently have a drawing renderer, not hover cursors.
                vm.PointerCount = activePointers.Count;
            }
        }

        private void OnShapeReport(SelbeVioShape shape)
        {
            if(selectedDrawMode != DrawMode.Shape || !IsVisible)
            {
                return;
            }

            // Looks up an existing render by the name ShapeRender derives from the shape id.
            var shapeVisual = VisualUtility.FindChild(this, $"BAANTOSHAPE_{shape.Id}") as ShapeRender;

            var state = shape.State;

            switch (state)
            {
                // LiftOff removes and collapses the render; an id with no render is ignored.
                case ShapeState.LiftOff:

                    if (shapeVisual != null)
                    {
                        Children.Remove(shapeVisual);
                        shapeVisual.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    break;
                case ShapeState.Detected:
                    if (shapeVisual != null)
                    {
                        shapeVisual.UpdateShape(shape);
                    }
                    else
                    {                        
                        // A new render is sized from the canvas's current ActualWidth and
                        // ActualHeight and keeps that size for later updates.
                        ShapeRender newShapeVisual = new ShapeRender(shape, ActualWidth, ActualHeight);
                        Children.Add(newShapeVisual);
                    }
                    break;
            }
        }

        #region disposing
        /// <summary>
        /// Finalizer calls pass false, so the subscriptions are disposed only through an explicit
        /// Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }
                
                disposed = true;
            }
        }

        ~VisualizerCanvas()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
