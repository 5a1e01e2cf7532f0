/*
 * Shows a zoomable, draggable canvas and keeps the view models behind it in step with the data
 * buffer on every rendered frame. While the view is active, a per-frame handler recomputes shared
 * LED layout factors when the screen size changes, then refreshes playback state, sensors, touch
 * shapes, LEDs and the BIT panel. The mouse wheel changes the shared Scale, which is copied into
 * the scale transform. The translation is then shifted so the point under the cursor stays in
 * place. Left-button drag pans by moving the translate transform. Both zoom and pan clamp the
 * translation between zero and a lower bound that grows with the scale.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Visualization.ViewModels;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for GraphicsView.xaml.
    /// </summary>
    public partial class GraphicsView : IViewFor<GraphicsViewModel>, IDisposable
    {
        /// <summary>
        /// Screen size seen on the last frame. Both start at zero, so the first frame recomputes
        /// the layout factors unless the screen size is still zero.
        /// </summary>
        private double screenWidth;
        private double screenHeight;

        /// <summary>
        /// Holds the ViewModel-to-DataContext binding and the activation subscription, and is
        /// disposed only by Dispose(true).
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Border centre in canvas coordinates, recorded after each zoom. SetZoomPosition falls
        /// back to it when no mouse position is pending.
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        /// <summary>
        /// Mouse position on the canvas taken before a zoom is applied. SetZoomPosition consumes it
        /// and resets it to null.
        /// </summary>
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Border-relative point of the last drag step. Non-null means a left-button drag is in
        /// progress, and null stops SetTranslateTransform from panning.
        /// </summary>
        private Point? lastDragPoint;

        #region IDisposable Support

        private bool disposed = false;

        public GraphicsView()
        {
            InitializeComponent();

            // Mirrors the view model into DataContext so XAML bindings follow every ViewModel
            // change.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(this.disposables);

            this.WhenActivated(
                    d =>
                    {
                        // The per-frame handler is attached only while the view is active; the
                        // disposable below removes it on deactivation.
                        CompositionTarget.Rendering += OnCompositionTargetRendering;
                        this.WhenAnyValue(x => x.ViewModel.VVM.Scale)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(
                                newScale =>
                                {
                                    // A Scale change not flagged as handled is applied by calling
                                    // the wheel handler with null arguments. That call skips the
                                    // wheel step and only re-applies the current Scale and
                                    // translation.
                                    if (ViewModel.VVM.ScaleHandled == false)
                                        this.OnPreviewMouseWheel(null, null);
                                    // Every pin is told the new scale, whichever path changed it.
                                    foreach (var pinViewModel in this.ViewModel.VVM.PinList)
                                    {
                                        pinViewModel.HandleScaleChange(newScale);
                                    }
                                })
                            .DisposeWith(d);
                        Keyboard.Focus(this);
                        Disposable.Create(
                                () =>
                                {
                                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                                })
                            .DisposeWith(d);
                    })
                .DisposeWith(this.disposables);

            // Release is handled on both the preview and bubbling events, so the drag ends even if
            // an inner element marks the bubbling event handled. Running twice only repeats the
            // same reset.
            this.Border.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.Border.PreviewMouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.Border.PreviewMouseWheel += this.OnPreviewMouseWheel;
            // Press is taken on the tunnelling preview event, so the drag and pin placement start
            // before child elements see the press.
            this.Border.PreviewMouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.Border.MouseMove += this.OnMouseMove;
        }

        #endregion

        /// <summary>
        /// Runs once per WPF render frame while the view is active.
        /// </summary>
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // Layout factors are recomputed only when the screen size differs from the cached one,
            // not on every frame.
            if (this.screenWidth != VisualizationViewModel.ScreenWidth || this.screenHeight != VisualizationViewModel.ScreenHeight)
            {
                this.screenWidth = VisualizationViewModel.ScreenWidth;
                this.screenHeight = VisualizationViewModel.ScreenHeight;

                // These are static values shared on VisualizationViewModel, so every view reading
                // them sees the same factors.
                VisualizationViewModel.LedVisualLengthFactor = VisualizationViewModel.LedMaxVisualLength / VisualizationViewModel.LedMaxVisualLengthScaleFactor;
                // Example: a screen height of 800 with 40 vertical LEDs gives each LED a width of
                // 20.
                VisualizationViewModel.LedWidthOnVertical = VisualizationViewModel.ScreenHeight / VisualizationViewModel.NumVerticalLeds;
                VisualizationViewModel.LedWidthOnHorizontal = VisualizationViewModel.ScreenWidth / VisualizationViewModel.NumHorizontalLeds;
                // Window aspect ratio divided by the device frame aspect ratio, so it is 1 when
                // the two match. A 2.0 window over a 1.6 frame gives 1.25.
                VisualizationViewModel.AngleTransformMultiplier = VisualizationViewModel.WindowAspectRatio / this.ViewModel.VVM.BufferService.DeviceModel.FrameAspectRatio;
                VisualizationViewModel.BITLengthFactor = VisualizationViewModel.LedMaxVisualLength / 60;
            }

            UIThreadHelper.Run(
                () =>
                {
                    // Playback identifier and data
                    var applicationViewModel = this.ViewModel.VVM;
                    // Without a buffer service or current key the sync id shows 0. The same null
                    // checks keep the previous playback indicator and leave the pause button
                    // unchecked.
                    applicationViewModel.CurrentSyncId = this.ViewModel.VVM.BufferService?.CurrentKey != null ? (ulong)this.ViewModel.VVM.BufferService!.CurrentKey! : 0;
                    applicationViewModel.PlaybackModeIndicator = (this.ViewModel.VVM.BufferService?.Mode != null) ? this.ViewModel.VVM.BufferService!.Mode! : this.ViewModel.VVM.PlaybackModeIndicator;
                    applicationViewModel.PauseButtonIsChecked = (this.ViewModel.VVM.BufferService?.Paused != null) ? this.ViewModel.VVM.BufferService!.Paused! : false;

                    // Dataset data injection visuals
                    if (this.ViewModel.VVM?.DataInjectionViewModel != null)
                    {
                        // The visual flags copy the injection permissions on each frame, so the
                        // visuals follow any change within one frame.
                        this.ViewModel.VVM.DataInjectionViewModel!.AllowAngleDataInjectionVisual = this.ViewModel.VVM.DataInjectionViewModel!.AllowAngleDataInjection;
                        this.ViewModel.VVM.DataInjectionViewModel!.AllowLEDDataInjectionVisual = this.ViewModel.VVM.DataInjectionViewModel!.AllowLEDDataInjection;
                    }

                    // Show/hide calibrated icon (CustomGrid.SensorControl)
                    this.ViewModel.Calibrated = this.ViewModel.VVM.Calibrated;

                    // Sync angle sensor list
                    if (this.ViewModel.VVM?.SensorList != null)
                    {
                        // Sensors are refreshed only when the list holds exactly one entry per
                        // device camera. Any other count skips them for this frame.
                        if (this.ViewModel.VVM?.SensorList?.Count == this.ViewModel.VVM?.BufferService.DeviceModel.NumTotalCameras)
                        {
                            for (int i = 0; i < this.ViewModel.VVM.SensorList.Count; i++)
                            {
                                this.ViewModel.VVM.SensorList[i].Update();
                            }
                        }
                    }

                    // Sync BDT available blob list
                    this.ViewModel.VVM.BlobDiagnosticsToolViewModel.UpdateVisuals();

                    // Sync touch shape list
                    if (this.ViewModel.VVM?.TouchShapeList != null)
                    {
                        for (int i = 0; i < this.ViewModel.VVM.TouchShapeList.Count; i++)
                        {
                            this.ViewModel.VVM.TouchShapeList[i].UpdateTouchShape();
                        }
                    }

                    // Sync LED list
                    if (this.ViewModel.VVM?.LedDataList != null)
                    {
                        for (int i = 0; i < this.ViewModel.VVM.LedDataList.Count; i++)
                        {
                            this.ViewModel.VVM.LedDataList[i].Update();
                        }
                    }

                    // BIT controller
                    if (this.ViewModel.VVM?.BITSupported == true)
                    {
                        if (this.ViewModel.VVM?.BITControlPanelViewModel != null)
                        {
                            this.ViewModel.VVM.BITControlPanelViewModel.Update();
                        }
                    }
                });
        }

        /// <summary>
        /// Pans first, then records the pointer position in canvas coordinates and in frame
        /// coordinates.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            this.SetTranslateTransform();

            // Panning above needs no view model; the position update below does.
            if (this.ViewModel == null)
            {
                return;
            }

            var movePos = e.GetPosition(this.ScalableCanvas);
            this.ViewModel.VVM.MousePosX = movePos.X;
            this.ViewModel.VVM.MousePosY = movePos.Y;
            // Scales the canvas position to the frame resolution: x = MousePosX * FRAME_RESOLUTION
            // / ScreenWidth. A pointer at the right screen edge therefore maps to
            // FRAME_RESOLUTION.
            this.ViewModel.VVM.MouseX4096 = (this.ViewModel.VVM.MousePosX * VisualizationViewModel.FRAME_RESOLUTION) / VisualizationViewModel.ScreenWidth;
            this.ViewModel.VVM.MouseY4096 = (this.ViewModel.VVM.MousePosY * VisualizationViewModel.FRAME_RESOLUTION) / VisualizationViewModel.ScreenHeight;
        }

        /// <summary>
        /// Pans by the mouse movement since the last drag step, divided by the scale, and keeps the
        /// translation between the lower bound and 0.
        /// </summary>
        private void SetTranslateTransform()
        {
            if (this.lastDragPoint != null)
            {
                var currentDragPoint = Mouse.GetPosition(this.Border);
                var translatedDragPoint = Mouse.GetPosition(this.ScalableCanvas);

                // The offset is measured on the Border rather than the scaled canvas, and dividing
                // by the scale turns it into canvas units. A 40-pixel move at scale 2 shifts the
                // translation by 20.
                var offsetX = currentDragPoint.X - this.lastDragPoint.Value.X;
                var offsetY = currentDragPoint.Y - this.lastDragPoint.Value.Y;
                // Storing the new point makes each call apply only the movement since the previous
                // one.
                this.lastDragPoint = currentDragPoint;

                var futureX = this.translateTransform.X + (offsetX / this.scaleTransform.ScaleX);
                var futureY = this.translateTransform.Y + (offsetY / this.scaleTransform.ScaleY);

                var minTransformX = 0.0;
                var minTransformY = 0.0;

                if (this.scaleTransform.ScaleX > 1)
                {
                    // Lower bound for the translation. A canvas 1000 wide at scale 2 gives -1000 *
                    // (1 / 2) = -500. At scale 1 or below the bound stays 0, so no pan is
                    // possible.
                    minTransformX = -this.ScalableCanvas.ActualWidth * ((this.scaleTransform.ScaleX - 1) / (this.scaleTransform.ScaleX));
                }

                if (this.scaleTransform.ScaleY > 1)
                {
                    minTransformY = -this.ScalableCanvas.ActualHeight * ((this.scaleTransform.ScaleY - 1) / (this.scaleTransform.ScaleY));
                }

                // Past either bound the translation is pinned to that bound instead of adding the
                // offset.
                if (futureX > 0)
                {
                    this.translateTransform.X = 0;
                }
                else
                {
                    if (futureX < minTransformX)
                    {
                        this.translateTransform.X = minTransformX;
                    }
                    else
                    {
                        this.translateTransform.X += offsetX / this.scaleTransform.ScaleX;
                    }
                }

                if (futureY > 0)
                {
                    this.translateTransform.Y = 0;
                }
                else
                {
                    if (futureY < minTransformY)
                    {
                        this.translateTransform.Y = minTransformY;
                    }
                    else
                    {
                        this.translateTransform.Y += offsetY / this.scaleTransform.ScaleY;
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the current translation to the same range SetTranslateTransform uses, then
        /// updates the canvas layout. Values already in range are left untouched.
        /// </summary>
        private void SetTranslate()
        {
            var tempX = this.translateTransform.X;
            var tempY = this.translateTransform.Y;

            var minTransformX = 0.0;
            var minTransformY = 0.0;

            if (this.scaleTransform.ScaleX > 1)
            {
                minTransformX = -this.ScalableCanvas.ActualWidth * ((this.scaleTransform.ScaleX - 1) / (this.scaleTransform.ScaleX));
            }

            if (this.scaleTransform.ScaleY > 1)
            {
                minTransformY = -this.ScalableCanvas.ActualHeight * ((this.scaleTransform.ScaleY - 1) / (this.scaleTransform.ScaleY));
            }

            if (tempX > 0)
            {
                this.translateTransform.X = 0;
            }
            else
            {
                if (tempX < minTransformX)
                {
                    this.translateTransform.X = minTransformX;
                }
            }

            if (tempY > 0)
            {
                this.translateTransform.Y = 0;
            }
            else
            {
                if (tempY < minTransformY)
                {
                    this.translateTransform.Y = minTransformY;
                }
            }

            this.ScalableCanvas.UpdateLayout();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In pin-add mode a press adds a pin at the current scale. It uses the pointer
            // position last stored by OnMouseMove, in both canvas and frame coordinates.
            if (this.ViewModel.VVM.PinAdd)
            {
                this.ViewModel.VVM.PinList.Add(new PinViewModel(this.ViewModel.VVM.MousePosX, this.ViewModel.VVM.MousePosY, this.ViewModel.VVM.MouseX4096, this.ViewModel.VVM.MouseY4096, this.ViewModel.VVM, this.ViewModel.VVM.Scale));
            }

            Keyboard.Focus(this);

            var mouseDownPos = e.GetPosition(this.Border);
            // A press inside the border's area starts a drag: the SizeAll cursor shows and
            // lastDragPoint arms SetTranslateTransform.
            if (mouseDownPos.X <= this.Border.ActualWidth && mouseDownPos.Y < this.Border.ActualHeight)
            {
                this.Border.Cursor = Cursors.SizeAll;
                this.lastDragPoint = mouseDownPos;
            }
        }

        /// <summary>
        /// Zooms by the wheel delta, then shifts and clamps the translation. With null arguments it
        /// only re-applies the current Scale.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Taken before the new scale is applied, so SetZoomPosition can compare it with the
            // position read afterwards.
            this.lastMousePositionOnTarget = Mouse.GetPosition(this.ScalableCanvas);

            if (e != null)
            {
                // Ctrl uses FAST_SCALE_FACTOR, otherwise SLOW_SCALE_FACTOR, and the step is delta
                // divided by that factor. A step is taken only if the new scale stays at or above
                // 1.0. If the Ctrl step would fall below 1.0, the slower step is tried instead,
                // and if that also would, the scale stays unchanged.
                if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (this.ViewModel.VVM.Scale + (e.Delta / Convert.ToDouble(VisualizationViewModel.FAST_SCALE_FACTOR)) >= 1.0))
                {
                    this.ViewModel.VVM.Scale += e.Delta / Convert.ToDouble(VisualizationViewModel.FAST_SCALE_FACTOR);
                }
                else if (this.ViewModel.VVM.Scale + (e.Delta / Convert.ToDouble(VisualizationViewModel.SLOW_SCALE_FACTOR)) >= 1.0)
                {
                    this.ViewModel.VVM.Scale += e.Delta / Convert.ToDouble(VisualizationViewModel.SLOW_SCALE_FACTOR);
                }

                // Marking the event handled keeps the wheel input from reaching later handlers of
                // this routed event.
                e.Handled = true;
            }

            this.scaleTransform.ScaleX = this.ViewModel.VVM.Scale;
            this.scaleTransform.ScaleY = this.ViewModel.VVM.Scale;

            var point = new Point((this.Border.ActualWidth / 2), (this.Border.ActualHeight / 2));
            // Border centre in canvas coordinates under the new scale, kept for SetZoomPosition's
            // fallback.
            this.lastCenterPositionOnTarget = this.Border.TranslatePoint(point, this.ScalableCanvas);

            // Shifts toward the anchor point first and clamps second, so the clamp decides the
            // final translation.
            this.SetZoomPosition();
            this.SetTranslate();
        }

        private void UserScaleUpdate()
        {
            this.ViewModel.VVM.ScaleHandled = true;
            this.lastMousePositionOnTarget = Mouse.GetPosition(this.ScalableCanvas);

            this.scaleTransform.ScaleX = this.ViewModel.VVM.Scale;
            this.scaleTransform.ScaleY = this.ViewModel.VVM.Scale;

            var point = new Point((this.Border.ActualWidth / 2), (this.Border.ActualHeight / 2));
            this.lastCenterPositionOnTarget = this.Border.TranslatePoint(point, this.ScalableCanvas);

            this.SetZoomPosition();
            this.SetTranslate();
        }

        /// <summary>
        /// Ends a drag: clears lastDragPoint so mouse moves stop panning, and releases any mouse
        /// capture.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Border.Cursor = Cursors.Arrow;
            this.Border.ReleaseMouseCapture();
            this.lastDragPoint = null;
        }

        /// <summary>
        /// Moves the translation by how far the anchor point shifted on the canvas. The anchor is
        /// the stored mouse position if there is one, else the stored border centre compared with
        /// the current centre.
        /// </summary>
        private void SetZoomPosition()
        {
            Point? targetBefore = null;
            Point? targetNow = null;

            if (!this.lastMousePositionOnTarget.HasValue)
            {
                if (this.lastCenterPositionOnTarget.HasValue)
                {
                    var point = new Point((this.Border.ActualWidth / 2), (this.Border.ActualHeight / 2));
                    var centerOfViewport = this.Border.TranslatePoint(point, this.ScalableCanvas);

                    targetBefore = this.lastCenterPositionOnTarget;
                    targetNow = centerOfViewport;
                }
            }
            else
            {
                targetBefore = this.lastMousePositionOnTarget;
                targetNow = Mouse.GetPosition(this.ScalableCanvas);

                // Cleared so a later call without a new wheel position uses the centre fallback.
                this.lastMousePositionOnTarget = null;
            }

            if (targetBefore.HasValue)
            {
                // Example: a canvas point at 300 before the zoom and 280 after gives diffX = -20,
                // which is added to the translation.
                var diffX = targetNow.Value.X - targetBefore.Value.X;
                var diffY = targetNow.Value.Y - targetBefore.Value.Y;
                this.translateTransform.X += diffX;
                this.translateTransform.Y += diffY;
            }
        }

        private void ScalableCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ScalableCanvas_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.StopDragMove();
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            this.StopDragMove();
        }

        /// <summary>
        /// Clears DragMoveCanvas and saves the current transform centre as the previous one. Does
        /// nothing without a view model.
        /// </summary>
        private void StopDragMove()
        {
            if (this.ViewModel != null && this.ViewModel.VVM != null)
            {
                this.ViewModel.VVM.DragMoveCanvas = false;
                this.ViewModel.VVM.PrevTransformCenterX = this.ViewModel.VVM.TransformCenterX;
                this.ViewModel.VVM.PrevTransformCenterY = this.ViewModel.VVM.TransformCenterY;
            }
        }

        /// <summary>
        /// Backed by a dependency property so it can be bound. Setting it also updates DataContext
        /// through the binding set up in the constructor.
        /// </summary>
        public GraphicsViewModel ViewModel
        {
            get => (GraphicsViewModel)this.GetValue(ViewModelProperty);
            set => this.SetValue(ViewModelProperty, value);
        }

        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(GraphicsViewModel), typeof(GraphicsView), new System.Windows.PropertyMetadata(null));

        /// <summary>
        /// A value that is not a GraphicsViewModel makes the cast throw InvalidCastException; null
        /// is accepted.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => this.ViewModel;
            set => this.ViewModel = (GraphicsViewModel)value;
        }


        /// <summary>
        /// Detaches the rendering handler and the Border handlers, then disposes the activation and
        /// DataContext subscriptions. Later calls do nothing. When called from the finalizer
        /// (disposing false) it only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                    this.Border.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
                    this.Border.PreviewMouseLeftButtonUp -= this.OnMouseLeftButtonUp;
                    this.Border.PreviewMouseWheel -= this.OnPreviewMouseWheel;
                    this.Border.PreviewMouseLeftButtonDown -= this.OnMouseLeftButtonDown;
                    this.Border.MouseMove -= this.OnMouseMove;
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }

        ~GraphicsView()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Finalization is suppressed because the full cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
