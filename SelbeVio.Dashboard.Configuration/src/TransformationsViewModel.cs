using ReactiveUI;
using SelbeVio.Dashboard.Configuration.Helpers;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using Splat;
using System;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    /// <summary>
    /// TransformationsViewModel
    /// </summary>
    public class TransformationsViewModel : SettingsViewModelBase
    {
        // ******************* CONSTANTS *******************
        private const double POINT_CORNER_MAX = 100;
        /// <summary>
        /// POINT_CORNER_MIN and POINT_CORNER_MAX are used only by ClampPolygonValue, where the max
        /// cancels out, so polygon coordinates are clamped to 0..POLYLINE_MULTIPLIER.
        /// </summary>
        private const double POINT_CORNER_MIN = 0;
        /// <summary>
        /// Fraction of the normalized 0..1 range left as a border around the calibration corners:
        /// UpdateTransformScreen starts from corners at 0.15 and 0.85, and the same value goes to
        /// the TouchTransform constructor. Scaled by POLYLINE_MULTIPLIER it gives the 42 and 238
        /// used for the default polygon.
        /// </summary>
        private const float SCREEN_CALIBRATION_MARGIN = 0.15f;

        // ******************* PROPERTIES ******************
        private readonly ObservableAsPropertyHelper<bool> showItem;
        /// <summary>
        /// Visibility follows supports.TouchTransformData, bound to this helper at the end of the
        /// constructor and delivered on the main thread scheduler.
        /// </summary>
        public override bool ShowItem => showItem.Value;

        /// <summary>
        /// True only while ProcessCalibrate or ProcessGeometry runs. It is one of the inputs of the
        /// shared enable condition, so all three commands are disabled for the duration and become
        /// available again when the finally blocks clear it.
        /// </summary>
        private bool calibrating;
        public bool Calibrating { get => calibrating; private set => this.RaiseAndSetIfChanged(ref calibrating, value); }

        /// <summary>
        /// Resolved from the Splat locator in the constructor. Its DeviceSettings supply the device
        /// matrix for CheckMatrixIdentity and the TransformMode, MacTransformEnable and
        /// ScreenOrientation copied into the reset record written before a capture.
        /// </summary>
        private IReactiveDeviceMonitor monitor { get; set; }

        /// <summary>
        /// Shared by every matrix step in this class: its Matrix is read after ResetTransformMatrix
        /// and ResolveTransformMatrix and copied element by element into
        /// SelbeVioSettings.Transform.
        /// </summary>
        private TouchTransform tt = new TouchTransform(SCREEN_CALIBRATION_MARGIN);

        public CalibrateViewModel Calibrate { get; private set; }
        public GeometryViewModel Geometry { get; private set; }

        /// <summary>
        /// Scale from normalized 0..1 coordinates to polygon space, so 0.15 maps to 42 and 0.85 to
        /// 238.
        /// </summary>
        private const float POLYLINE_MULTIPLIER = 280;

        /// <summary>
        /// Initial sizes agree with CanvasChangeWidth/Height for a 320 canvas: inside 320/1.6 =
        /// 200, margin 200*0.2 = 40, outer 200 + 2*40 = 280. The canvas subscriptions that fire on
        /// construction therefore leave them unchanged.
        /// </summary>
        private ReactiveScreenRect canvasRect = new ReactiveScreenRect(0, 0, 320, 320);
        private ReactiveScreenRect outerRect = new ReactiveScreenRect(0, 0, 280, 280);
        private ReactiveScreenRect innerRect = new ReactiveScreenRect(40, 40, 200, 200);
        /// <summary>
        /// Built in the constructor from the current gains and offsets. Its left and top range over
        /// 0..2 times the inner margin, and its size over MinWidth..MaxWidth and
        /// MinHeight..MaxHeight.
        /// </summary>
        private ReactiveScreenRect transRect;
        /// <summary>
        /// Editable gain/offset values mirrored to SelbeVioSettings.AltTransform. The Check
        /// functions handed to its constructor clamp gains to 0.8..1.2 and offsets to -20..20.
        /// </summary>
        private ReactiveAltTransform altTransform;

        /// <summary>
        /// Bounds read by CheckWidth and CheckHeight. The initial 160 and 240 are 0.8 and 1.2 times
        /// the 200-wide inner rectangle, and CanvasChangeWidth/Height recompute them with the same
        /// factors.
        /// </summary>
        private double minWidth = 160;
        private double minHeight = 160;
        private double maxWidth = 240;
        private double maxHeight = 240;
        /// <summary>
        /// While false, the Change* handlers skip propagating between TransRect and AltTransform. A
        /// value written on one side therefore does not bounce back and get recomputed from its
        /// rounded counterpart.
        /// </summary>
        private bool updateDependencies = true;
        /// <summary>
        /// While false, the UpdateSettings* and UpdateViewModel* methods return at once. Each
        /// clears it around its own write, so the matching handler on the other side does nothing.
        /// </summary>
        private bool updateBinding = true;
        /// <summary>
        /// Always replaced with a new frozen collection by ResetTouchTransform,
        /// SetTouchCalibrationPoints and UpdateTransformScreen, never edited in place. Freezing
        /// lets a collection built on the thread pool by ProcessReset be used by WPF on the UI
        /// thread.
        /// </summary>
        private PointCollection polygonPoints = new PointCollection();

        public ReactiveCommand<Unit, Unit> GeometryCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CalibrateCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ResetCommand { get; private set; }

        public ReactiveScreenRect CanvasRect => canvasRect;
        public ReactiveScreenRect OuterRect => outerRect;
        public ReactiveScreenRect InnerRect => innerRect;
        public ReactiveScreenRect TransRect => transRect;
        public ReactiveAltTransform AltTransform => altTransform;

        public double MinWidth { get => minWidth; private set => this.RaiseAndSetIfChanged(ref minWidth, value); }
        public double MinHeight { get => minHeight; private set => this.RaiseAndSetIfChanged(ref minHeight, value); }
        public double MaxWidth { get => maxWidth; private set => this.RaiseAndSetIfChanged(ref maxWidth, value); }
        public double MaxHeight { get => maxHeight; private set => this.RaiseAndSetIfChanged(ref maxHeight, value); }
        public bool UpdateDependencies { get => updateDependencies; private set => this.RaiseAndSetIfChanged(ref updateDependencies, value); }
        public bool UpdateBinding { get => updateBinding; private set => this.RaiseAndSetIfChanged(ref updateBinding, value); }
        public PointCollection PolygonPoints { get => polygonPoints; private set => this.RaiseAndSetIfChanged(ref polygonPoints, value); }

        /// <summary>
        /// Holds the three commands and every subscription made in the constructor; released once
        /// by Dispose.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        /// <summary>
        /// Rescales the inner and outer frames and the allowed width range when the canvas width
        /// changes. It then repositions TransRect from the unchanged AltTransform, so the transform
        /// is kept and the rectangle follows it. Example: width 400 gives inside 250, margin 50,
        /// outer 350, MinWidth 200 and MaxWidth 300.
        /// </summary>
        private void CanvasChangeWidth(double width)
        {
            // Cleared first so the TransRect writes below do not run ChangeLeft/ChangeWidth and
            // overwrite AltTransform with values derived from the new frame.
            UpdateDependencies = false;

            var insideWidth = Math.Round(width / 1.6, 2, MidpointRounding.AwayFromZero);
            var margin = Math.Round(insideWidth * 0.2, 2, MidpointRounding.AwayFromZero);
            InnerRect.Left = margin;
            InnerRect.Width = insideWidth;
            // The outer frame is the inner size plus one margin on each side: 200 + 2*40 = 280.
            OuterRect.Width = insideWidth + (2 * margin);

            // The TransRect width range is 0.8..1.2 times the inner width, the same factors as the
            // gain limits in CheckGainX.
            MinWidth = Math.Round(insideWidth * 0.8, 2, MidpointRounding.AwayFromZero);
            MaxWidth = Math.Round(insideWidth * 1.2, 2, MidpointRounding.AwayFromZero);

            // Must follow the InnerRect update, because CalculateLeft and CalculateWidth scale by
            // InnerRect.Left and InnerRect.Width.
            TransRect.Left = CalculateLeft(AltTransform.OffsetX);
            TransRect.Width = CalculateWidth(AltTransform.GainX);

            UpdateDependencies = true;
        }

        /// <summary>
        /// Vertical counterpart of CanvasChangeWidth, using InnerRect.Top and Height with
        /// AltTransform.OffsetY and GainY. Example: height 400 gives inside 250, margin 50, outer
        /// 350, MinHeight 200 and MaxHeight 300.
        /// </summary>
        private void CanvasChangeHeight(double height)
        {
            UpdateDependencies = false;

            var insideHeight = Math.Round(height / 1.6, 2, MidpointRounding.AwayFromZero);
            var margin = Math.Round(insideHeight * 0.2, 2, MidpointRounding.AwayFromZero);
            InnerRect.Top = margin;
            InnerRect.Height = insideHeight;
            OuterRect.Height = insideHeight + (2 * margin);

            MinHeight = Math.Round(insideHeight * 0.8, 2, MidpointRounding.AwayFromZero);
            MaxHeight = Math.Round(insideHeight * 1.2, 2, MidpointRounding.AwayFromZero);

            TransRect.Top = CalculateTop(AltTransform.OffsetY);
            TransRect.Height = CalculateHeight(AltTransform.GainY);

            UpdateDependencies = true;
        }

        /// <summary>
        /// Clamps a proposed TransRect left to 0..2*InnerRect.Left, the span CalculateLeft produces
        /// for offsets -20..20; with a margin of 40 that is 0..80. The result is rounded to two
        /// decimals with midpoints away from zero, so 1.125 becomes 1.13.
        /// </summary>
        private double CheckLeft(double left)
        {
            if (left < 0)
                left = 0;

            var max = 2 * InnerRect.Left;
            if (left > max)
                left = max;

            return Math.Round(left, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Same clamp as CheckLeft for the vertical position, bounded by 2*InnerRect.Top.
        /// </summary>
        private double CheckTop(double top)
        {
            if (top < 0)
                top = 0;

            var max = 2 * InnerRect.Top;
            if (top > max)
                top = max;

            return Math.Round(top, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Clamps a proposed TransRect width to MinWidth..MaxWidth, which corresponds to gains
        /// 0.8..1.2 times InnerRect.Width. The upper bound is applied last.
        /// </summary>
        private double CheckWidth(double width)
        {
            if (width < MinWidth)
                width = MinWidth;
            if (width > MaxWidth)
                width = MaxWidth;

            return Math.Round(width, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Height counterpart of CheckWidth, using MinHeight and MaxHeight.
        /// </summary>
        private double CheckHeight(double height)
        {
            if (height < MinHeight)
                height = MinHeight;
            if (height > MaxHeight)
                height = MaxHeight;

            return Math.Round(height, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The 0.8..1.2 limits match the factors CanvasChangeWidth uses for the size range, so a
        /// clamped gain maps into the allowed rectangle width.
        /// </summary>
        private float CheckGainX(float gainX)
        {
            if (gainX < 0.8f)
                gainX = 0.8f;
            if (gainX > 1.2f)
                gainX = 1.2f;

            return (float)Math.Round(gainX, 2, MidpointRounding.AwayFromZero);
        }

        private float CheckGainY(float gainY)
        {
            if (gainY < 0.8f)
                gainY = 0.8f;
            if (gainY > 1.2f)
                gainY = 1.2f;

            return (float)Math.Round(gainY, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The -20..20 limits match the divisor in CalculateLeft and CalculateOffsetX: -20 puts the
        /// rectangle at 0, and +20 puts it at twice the margin.
        /// </summary>
        private float CheckOffsetX(float offsetX)
        {
            if (offsetX < -20)
                offsetX = -20;
            if (offsetX > 20)
                offsetX = 20;

            return (float)Math.Round(offsetX, 2, MidpointRounding.AwayFromZero);
        }

        private float CheckOffsetY(float offsetY)
        {
            if (offsetY < -20)
                offsetY = -20;
            if (offsetY > 20)
                offsetY = 20;

            return (float)Math.Round(offsetY, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Handles every AltTransform.OffsetX change. The settings write runs even when the change
        /// came from dragging TransRect, because ChangeLeft clears only UpdateDependencies, so
        /// rectangle drags also reach the settings. The rectangle itself is recomputed only when
        /// the change came from elsewhere.
        /// </summary>
        private void ChangeOffsetX(float offsetX)
        {
            //* binding from view model to settings
            UpdateSettingsOffsetX(offsetX);

            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                TransRect.Left = CalculateLeft(offsetX);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Vertical counterpart of ChangeOffsetX, driving TransRect.Top.
        /// </summary>
        private void ChangeOffsetY(float offsetY)
        {
            //* binding from view model to settings
            UpdateSettingsOffsetY(offsetY);

            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                TransRect.Top = CalculateTop(offsetY);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Same pattern as ChangeOffsetX for GainX, driving TransRect.Width.
        /// </summary>
        private void ChangeGainX(float gainX)
        {
            //* binding from view model to settings
            UpdateSettingsGainX(gainX);

            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                TransRect.Width = CalculateWidth(gainX);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Same pattern as ChangeOffsetX for GainY, driving TransRect.Height.
        /// </summary>
        private void ChangeGainY(float gainY)
        {
            //* binding from view model to settings
            UpdateSettingsGainY(gainY);

            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                TransRect.Height = CalculateHeight(gainY);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Derives GainX from a new TransRect width. The resulting AltTransform write re-enters
        /// ChangeGainX, which forwards the gain to the settings but leaves the rectangle alone
        /// because UpdateDependencies is cleared. Example: width 220 on a 200 inner width gives
        /// gain 1.1.
        /// </summary>
        private void ChangeWidth(double width)
        {
            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                AltTransform.GainX = CalculateGainX(width);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Height counterpart of ChangeWidth, deriving GainY.
        /// </summary>
        private void ChangeHeight(double height)
        {
            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                AltTransform.GainY = CalculateGainY(height);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Derives OffsetX from a moved left edge. With a margin of 40, a left of 50 gives
        /// 20*(50-40)/40 = 5.
        /// </summary>
        private void ChangeLeft(double left)
        {
            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                AltTransform.OffsetX = CalculateOffsetX(left);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Derives OffsetY from the top edge, as ChangeLeft does for the left edge.
        /// </summary>
        private void ChangeTop(double top)
        {
            //* update dependency
            if (UpdateDependencies)
            {
                UpdateDependencies = false;

                AltTransform.OffsetY = CalculateOffsetY(top);

                UpdateDependencies = true;
            }
        }

        /// <summary>
        /// Inverse of CalculateOffsetX: offsets -20..20 map linearly onto 0..2*InnerRect.Left, so
        /// with a margin of 40 an offset of 5 gives 40*1.25 = 50.
        /// </summary>
        private double CalculateLeft(float offsetX)
        {
            return Math.Round(InnerRect.Left * (1 + (offsetX / 20d)), 2, MidpointRounding.AwayFromZero);
        }

        private double CalculateTop(float offsetY)
        {
            return Math.Round(InnerRect.Top * (1 + (offsetY / 20d)), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Gain scales the inner width: 1.1 times 200 gives 220.
        /// </summary>
        private double CalculateWidth(float gainX)
        {
            return Math.Round(gainX * InnerRect.Width, 2, MidpointRounding.AwayFromZero);
        }

        private double CalculateHeight(float gainY)
        {
            return Math.Round(gainY * InnerRect.Height, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Inverse of CalculateWidth, rounded to two decimals: 220/200 = 1.1.
        /// </summary>
        private float CalculateGainX(double width)
        {
            return (float)Math.Round(width / InnerRect.Width, 2, MidpointRounding.AwayFromZero);
        }

        private float CalculateGainY(double height)
        {
            return (float)Math.Round(height / InnerRect.Height, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Inverse of CalculateLeft; a left equal to the margin gives offset 0.
        /// </summary>
        private float CalculateOffsetX(double left)
        {
            return (float)Math.Round(20d * (left - InnerRect.Left) / InnerRect.Left, 2, MidpointRounding.AwayFromZero);
        }

        private float CalculateOffsetY(double top)
        {
            return (float)Math.Round(20d * (top - InnerRect.Top) / InnerRect.Top, 2, MidpointRounding.AwayFromZero);
        }

        private void UpdateSettingsOffsetX(float offsetX)
        {
            // UpdateBinding breaks the settings/view-model cycle. Writing
            // SelbeVioSettings.AltTransform fires UpdateViewModelOffsetX, which returns at once
            // while the flag is false. A null AltTransform in the settings is skipped without
            // error.
            if (UpdateBinding)
            {
                UpdateBinding = false;

                var altTransform = SelbeVioSettings.AltTransform;

                if (altTransform != null)
                    altTransform.OffsetX = offsetX;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Same guarded write as UpdateSettingsOffsetX, for OffsetY.
        /// </summary>
        private void UpdateSettingsOffsetY(float offsetY)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                var altTransform = SelbeVioSettings.AltTransform;

                if (altTransform != null)
                    altTransform.OffsetY = offsetY;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Same guarded write as UpdateSettingsOffsetX, for GainX.
        /// </summary>
        private void UpdateSettingsGainX(float gainX)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                var altTransform = SelbeVioSettings.AltTransform;

                if (altTransform != null)
                    altTransform.GainX = gainX;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Same guarded write as UpdateSettingsOffsetX, for GainY.
        /// </summary>
        private void UpdateSettingsGainY(float gainY)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                var altTransform = SelbeVioSettings.AltTransform;

                if (altTransform != null)
                    altTransform.GainY = gainY;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Carries a settings OffsetX change into AltTransform. That write runs ChangeOffsetX,
        /// whose settings write is skipped because UpdateBinding is false here. Its rectangle
        /// update still runs, since UpdateDependencies is untouched, so the rectangle follows
        /// settings changes.
        /// </summary>
        private void UpdateViewModelOffsetX(float offsetX)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                AltTransform.OffsetX = offsetX;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Settings-to-view-model counterpart of UpdateViewModelOffsetX, for OffsetY.
        /// </summary>
        private void UpdateViewModelOffsetY(float offsetY)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                AltTransform.OffsetY = offsetY;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Settings-to-view-model counterpart of UpdateViewModelOffsetX, for GainX.
        /// </summary>
        private void UpdateViewModelGainX(float gainX)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                AltTransform.GainX = gainX;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Settings-to-view-model counterpart of UpdateViewModelOffsetX, for GainY.
        /// </summary>
        private void UpdateViewModelGainY(float gainY)
        {
            if (UpdateBinding)
            {
                UpdateBinding = false;

                AltTransform.GainY = gainY;

                UpdateBinding = true;
            }
        }

        /// <summary>
        /// Runs ResetTouchTransform on the thread pool, so the settings and the polygon are written
        /// off the UI thread. The polygon it builds is frozen, which lets WPF use it across
        /// threads.
        /// </summary>
        public async Task<Unit> ProcessReset()
        {
            return await Task.Run(() =>
            {
                ResetTouchTransform();

                return Unit.Default;
            });
        }

        /// <summary>
        /// Runs a calibration capture and stores the result in the settings and on the current
        /// device. If CheckMatrixIdentity fails, the user must confirm a reset: OK resets the
        /// settings and writes a reset record to the device, while Cancel ends early. After a
        /// successful capture the points are resolved into the settings matrix and the device
        /// record is read back. Its mode, matrix, gains and offsets are then overwritten from
        /// settings and written again, and a message reports each outcome. selection must not be
        /// null, because the finally block dereferences it.
        /// </summary>
        public async Task<Unit> ProcessCalibrate(SelbeVioSettings settings, ISelbeVioSelection selection, ICommonDialogService commonDlg)
        {
            try
            {
                // Set before the first await, so the shared enable condition disables all three
                // commands while the dialogs and the capture run.
                Calibrating = true;

                // Display a message box
                if (!CheckMatrixIdentity())
                {
                    var msgRsp = await commonDlg.ShowMessageBoxAsync("Device touch transform data will be reset", WpfMessageBoxButton.OKCancel, WpfMessageBoxImage.Question);

                    if (msgRsp == WpfMessageBoxResult.OK)
                    {
                        // Resets the settings gains, offsets and matrix first; the record below is
                        // then built from the tt.Matrix left by ResetTransformMatrix.
                        ResetTouchTransform();

                        // The record keeps the device's own TransformMode, MacTransformEnable and
                        // ScreenOrientation from the monitor, with gains set to 1 and offsets to
                        // 0.
                        var td = new TouchTransformData
                        {
                            M11 = tt.Matrix[0, 0],
                            M12 = tt.Matrix[0, 1],
                            M13 = tt.Matrix[0, 2],
                            M21 = tt.Matrix[1, 0],
                            M22 = tt.Matrix[1, 1],
                            M23 = tt.Matrix[1, 2],
                            M31 = tt.Matrix[2, 0],
                            M32 = tt.Matrix[2, 1],
                            M33 = tt.Matrix[2, 2],
                            TouchPositionGainX = 1,
                            TouchPositionOffsetX = 0,
                            TouchPositionGainY = 1,
                            TouchPositionOffsetY = 0,
                            TransformMode = monitor.DeviceSettings.TransformMode,
                            MacTransformEnable = monitor.DeviceSettings.MacTransformEnable,
                            ScreenOrientation = monitor.DeviceSettings.ScreenOrientation
                        };

                        await selection.CurrentDevice.WriteTouchTransformDataAsync(td);
                    }
                    else
                    {
                        // Cancel leaves settings and device untouched; the finally block still
                        // requests setup data and clears Calibrating.
                        return Unit.Default;
                    }
                }

                // Get the points from calibration screen
                await Calibrate.StartCommand.Execute();

                // Successful and NormalizedResults are read from the child view model after its
                // StartCommand finishes. SetTouchCalibrationPoints needs at least four points in
                // NormalizedResults.
                if (Calibrate.Successful)
                {
                    // Set the touch calibration points in the PolyLine
                    SetTouchCalibrationPoints(Calibrate.NormalizedResults);

                    // The device record is read fresh, so fields not overwritten below, such as
                    // MacTransformEnable and ScreenOrientation, keep the device's current values.
                    var getTransform = await selection.CurrentDevice.ReadTouchTransformDataAsync();

                    if (getTransform.Successful)
                    {
                        // Write current values as Calibration alters the Transform data - Needed as apply settings is also in Mac Transform
                        getTransform.Data.TransformMode = settings.TransformMode;
                        // The nine matrix elements and four gain/offset values from the settings
                        // argument replace the values read from the device.
                        getTransform.Data.M11 = settings.Transform.M11;
                        getTransform.Data.M12 = settings.Transform.M12;
                        getTransform.Data.M13 = settings.Transform.M13;
                        getTransform.Data.M21 = settings.Transform.M21;
                        getTransform.Data.M22 = settings.Transform.M22;
                        getTransform.Data.M23 = settings.Transform.M23;
                        getTransform.Data.M31 = settings.Transform.M31;
                        getTransform.Data.M32 = settings.Transform.M32;
                        getTransform.Data.M33 = settings.Transform.M33;
                        getTransform.Data.TouchPositionGainX = settings.AltTransform.GainX;
                        getTransform.Data.TouchPositionOffsetX = settings.AltTransform.OffsetX;
                        getTransform.Data.TouchPositionGainY = settings.AltTransform.GainY;
                        getTransform.Data.TouchPositionOffsetY = settings.AltTransform.OffsetY;

                        // Writes the merged record back; only this write's result decides between
                        // the success message and the save-failure message.
                        var writeTransRsp = await selection.CurrentDevice.WriteTouchTransformDataAsync(getTransform.Data);

                        if (writeTransRsp.Successful)
                            await commonDlg.ShowMessageBoxAsync("Calibration was successful", WpfMessageBoxButton.OK, WpfMessageBoxImage.Information);
                        else
                            await commonDlg.ShowMessageBoxAsync("We have failed to save the current transformation settings.", WpfMessageBoxButton.OK, WpfMessageBoxImage.Error);
                    }
                    else
                    {
                        // Reached when the read-back fails; nothing is written to the device on
                        // this path, although the settings already hold the new matrix.
                        await commonDlg.ShowMessageBoxAsync("We have failed to load the current transformation settings.", WpfMessageBoxButton.OK, WpfMessageBoxImage.Error);
                    }
                }
                else
                {
                    // Display a message box
                    await commonDlg.ShowMessageBoxAsync("Calibration was aborted by the user", WpfMessageBoxButton.OK, WpfMessageBoxImage.Error);
                }
            }
            finally
            {
                //* reload the items for current device
                selection.CurrentDevice.RequestSetupDataAsync().Forget();
                // Reached on every exit path, including Cancel and exceptions. The reload above is
                // not awaited, so Calibrating clears and the commands may become available again
                // before the reload finishes.
                Calibrating = false;
            }

            return Unit.Default;
        }

        /// <summary>
        /// Same flow as ProcessCalibrate, but the capture comes from Geometry and its points are
        /// resolved with geometryCalibration set. That flag also switches SetTouchCalibrationPoints
        /// to its adjusted polygon.
        /// </summary>
        public async Task<Unit> ProcessGeometry(SelbeVioSettings settings, ISelbeVioSelection selection, ICommonDialogService commonDlg)
        {
            try
            {
                // Disables all three commands through the shared enable condition until the
                // finally block clears it.
                Calibrating = true;

                // Display a message box
                if (!CheckMatrixIdentity())
                {
                    var msgRsp = await commonDlg.ShowMessageBoxAsync("Device touch transform data will be reset", WpfMessageBoxButton.OKCancel, WpfMessageBoxImage.Question);

                    if (msgRsp == WpfMessageBoxResult.OK)
                    {
                        ResetTouchTransform();

                        var td = new TouchTransformData
                        {
                            M11 = tt.Matrix[0, 0],
                            M12 = tt.Matrix[0, 1],
                            M13 = tt.Matrix[0, 2],
                            M21 = tt.Matrix[1, 0],
                            M22 = tt.Matrix[1, 1],
                            M23 = tt.Matrix[1, 2],
                            M31 = tt.Matrix[2, 0],
                            M32 = tt.Matrix[2, 1],
                            M33 = tt.Matrix[2, 2],
                            TouchPositionGainX = 1,
                            TouchPositionOffsetX = 0,
                            TouchPositionGainY = 1,
                            TouchPositionOffsetY = 0,
                            TransformMode = monitor.DeviceSettings.TransformMode,
                            MacTransformEnable = monitor.DeviceSettings.MacTransformEnable,
                            ScreenOrientation = monitor.DeviceSettings.ScreenOrientation
                        };

                        await selection.CurrentDevice.WriteTouchTransformDataAsync(td);
                    }
                    else
                    {
                        return Unit.Default;
                    }
                }

                // Get the points from calibration screen
                await Geometry.StartCommand.Execute();

                if (Geometry.Successful)
                {
                    // Set the touch calibration points in the PolyLine
                    SetTouchCalibrationPoints(Geometry.NormalizedResults, geometryCalibration: true);

                    var getTransform = await selection.CurrentDevice.ReadTouchTransformDataAsync();

                    if (getTransform.Successful)
                    {
                        // Write current values as Calibration alters the Transform data - Needed as apply settings is also in Mac Transform
                        getTransform.Data.TransformMode = settings.TransformMode;
                        getTransform.Data.M11 = settings.Transform.M11;
                        getTransform.Data.M12 = settings.Transform.M12;
                        getTransform.Data.M13 = settings.Transform.M13;
                        getTransform.Data.M21 = settings.Transform.M21;
                        getTransform.Data.M22 = settings.Transform.M22;
                        getTransform.Data.M23 = settings.Transform.M23;
                        getTransform.Data.M31 = settings.Transform.M31;
                        getTransform.Data.M32 = settings.Transform.M32;
                        getTransform.Data.M33 = settings.Transform.M33;
                        getTransform.Data.TouchPositionGainX = settings.AltTransform.GainX;
                        getTransform.Data.TouchPositionOffsetX = settings.AltTransform.OffsetX;
                        getTransform.Data.TouchPositionGainY = settings.AltTransform.GainY;
                        getTransform.Data.TouchPositionOffsetY = settings.AltTransform.OffsetY;

                        var writeTransRsp = await selection.CurrentDevice.WriteTouchTransformDataAsync(getTransform.Data);

                        if (writeTransRsp.Successful)
                            await commonDlg.ShowMessageBoxAsync("Calibration was successful", WpfMessageBoxButton.OK, WpfMessageBoxImage.Information);
                        else
                            await commonDlg.ShowMessageBoxAsync("We have failed to save the current transformation settings.", WpfMessageBoxButton.OK, WpfMessageBoxImage.Error);
                    }
                    else
                    {
                        await commonDlg.ShowMessageBoxAsync("We have failed to load the current transformation settings.", WpfMessageBoxButton.OK, WpfMessageBoxImage.Error);
                    }
                }
                else
                {
                    // Display a message box
                    await commonDlg.ShowMessageBoxAsync("Calibration was aborted by the user", WpfMessageBoxButton.OK, WpfMessageBoxImage.Error);
                }
            }
            finally
            {
                //* reload the items for current device
                selection.CurrentDevice.RequestSetupDataAsync().Forget();
                Calibrating = false;
            }

            return Unit.Default;
        }

        /// <summary>
        /// Sets the settings gains to 1 and offsets to 0. When these values change, the settings
        /// subscriptions also move AltTransform and TransRect back onto the inner rectangle.
        /// </summary>
        public void ResetTouchGainOffsetTransform()
        {
            var altTransform = SelbeVioSettings.AltTransform;

            altTransform.OffsetX = 0;
            altTransform.OffsetY = 0;
            altTransform.GainX = 1;
            altTransform.GainY = 1;
        }

        /// <summary>
        /// Returns gains, offsets and matrix in the settings to their reset state and shows the
        /// default polygon. Each of the nine matrix writes can trigger UpdateTransformScreen
        /// through the combined matrix subscription, so PolygonPoints is assigned last and replaces
        /// those redraws.
        /// </summary>
        public void ResetTouchTransform()
        {
            ResetTouchGainOffsetTransform();

            tt.ResetTransformMatrix();

            var transform = SelbeVioSettings.Transform;

            transform.M11 = tt.Matrix[0, 0];
            transform.M12 = tt.Matrix[0, 1];
            transform.M13 = tt.Matrix[0, 2];
            transform.M21 = tt.Matrix[1, 0];
            transform.M22 = tt.Matrix[1, 1];
            transform.M23 = tt.Matrix[1, 2];
            transform.M31 = tt.Matrix[2, 0];
            transform.M32 = tt.Matrix[2, 1];
            transform.M33 = tt.Matrix[2, 2];

            // 42 and 238 are SCREEN_CALIBRATION_MARGIN and 1 - SCREEN_CALIBRATION_MARGIN times
            // POLYLINE_MULTIPLIER (0.15*280 and 0.85*280), a square well inside the 0..280 clamp
            // range.
            var p1 = new Point(ClampPolygonValue(42), ClampPolygonValue(42));
            var p2 = new Point(ClampPolygonValue(238), ClampPolygonValue(42));
            var p3 = new Point(ClampPolygonValue(238), ClampPolygonValue(238));
            var p4 = new Point(ClampPolygonValue(42), ClampPolygonValue(238));

            var points = new PointCollection { p1, p2, p3, p4 };
            points.Freeze();

            PolygonPoints = points;
        }

        /// <summary>
        /// Turns four captured normalized points into a new settings matrix and polygon; it
        /// requires at least four points and reads only the first four. Everything is reset first,
        /// then the points go to tt.ResolveTransformMatrix and its Matrix is copied into the
        /// settings. The polygon is the captured points scaled by 280 and clamped to 0..280, with a
        /// per-corner adjustment for geometry captures.
        /// </summary>
        public void SetTouchCalibrationPoints(ReactiveList<Point> calPoints, bool geometryCalibration = false)
        {
            // The reset includes gains and offsets, so each capture starts from gain 1 and offset
            // 0 in the settings.
            ResetTouchTransform();

            // The points are narrowed to float PointF for the ResolveTransformMatrix call;
            // srcPoints keeps the same values for the polygon below.
            var srcPoints = new PointF[4];
            srcPoints[0].X = (float)calPoints[0].X;
            srcPoints[0].Y = (float)calPoints[0].Y;
            srcPoints[1].X = (float)calPoints[1].X;
            srcPoints[1].Y = (float)calPoints[1].Y;
            srcPoints[2].X = (float)calPoints[2].X;
            srcPoints[2].Y = (float)calPoints[2].Y;
            srcPoints[3].X = (float)calPoints[3].X;
            srcPoints[3].Y = (float)calPoints[3].Y;

            tt.ResolveTransformMatrix(srcPoints, geometryCalibration);

            // Copying the matrix fires the combined-matrix redraw, but PolygonPoints is reassigned
            // at the end of this method, so the captured-point polygon is what remains.
            var transform = SelbeVioSettings.Transform;

            transform.M11 = tt.Matrix[0, 0];
            transform.M12 = tt.Matrix[0, 1];
            transform.M13 = tt.Matrix[0, 2];
            transform.M21 = tt.Matrix[1, 0];
            transform.M22 = tt.Matrix[1, 1];
            transform.M23 = tt.Matrix[1, 2];
            transform.M31 = tt.Matrix[2, 0];
            transform.M32 = tt.Matrix[2, 1];
            transform.M33 = tt.Matrix[2, 2];

            Point p1, p2, p3, p4;

            // Normalized capture coordinates are scaled to polygon space and clamped: 0.1 becomes
            // 28, and 1.05 becomes 294, which clamps to 280.
            p1 = new Point(ClampPolygonValue(srcPoints[0].X * POLYLINE_MULTIPLIER), ClampPolygonValue(srcPoints[0].Y * POLYLINE_MULTIPLIER));
            p2 = new Point(ClampPolygonValue(srcPoints[1].X * POLYLINE_MULTIPLIER), ClampPolygonValue(srcPoints[1].Y * POLYLINE_MULTIPLIER));
            p3 = new Point(ClampPolygonValue(srcPoints[2].X * POLYLINE_MULTIPLIER), ClampPolygonValue(srcPoints[2].Y * POLYLINE_MULTIPLIER));
            p4 = new Point(ClampPolygonValue(srcPoints[3].X * POLYLINE_MULTIPLIER), ClampPolygonValue(srcPoints[3].Y * POLYLINE_MULTIPLIER));

            var points = new PointCollection();

            // Trick to display geometry as it is different from calibration.
            // Actually wrong on one axis, but still better than nothing.
            if (geometryCalibration)
            {
                double XSigma = 0;
                double YSigma = 0;

                // The adjustment amounts are 42 times the span between the first and third
                // captured points on each axis; with x running from 0.1 to 0.9 the X amount is
                // 42*0.8 = 33.6.
                XSigma = 42 * Math.Abs(srcPoints[2].X - srcPoints[0].X);
                YSigma = 42 * Math.Abs(srcPoints[2].Y - srcPoints[0].Y);

                double x = 0, y = 0;

                // A corner coordinate outside the 42..238 default square is pulled back toward it
                // by the axis amount, and one inside is kept. With the amount 33.6, p1.X = 28
                // becomes 61.6 and a p3.X of 252 becomes 218.4. The adjusted values are not
                // clamped again, and x and y are reassigned on every branch before each Add.
                if (p1.X > 238)
                    x = p1.X - XSigma;
                else if (p1.X < 42)
                    x = p1.X + XSigma;
                else
                    x = p1.X;

                if (p1.Y > 238)
                    y = p1.Y - YSigma;
                else if (p1.Y < 42)
                    y = p1.Y + YSigma;
                else
                    y = p1.Y;

                points.Add(new Point(x, y));

                if (p2.X > 238)
                    x = p2.X - XSigma;
                else if (p2.X < 42)
                    x = p2.X + XSigma;
                else
                    x = p2.X;

                if (p2.Y > 238)
                    y = p2.Y - YSigma;
                else if (p2.Y < 42)
                    y = p2.Y + YSigma;
                else
                    y = p2.Y;

                points.Add(new Point(x, y));

                if (p3.X > 238)
                    x = p3.X - XSigma;
                else if (p3.X < 42)
                    x = p3.X + XSigma;
                else
                    x = p3.X;

                if (p3.Y > 238)
                    y = p3.Y - YSigma;
                else if (p3.Y < 42)
                    y = p3.Y + YSigma;
                else
                    y = p3.Y;

                points.Add(new Point(x, y));

                if (p4.X > 238)
                    x = p4.X - XSigma;
                else if (p4.X < 42)
                    x = p4.X + XSigma;
                else
                    x = p4.X;

                if (p4.Y > 238)
                    y = p4.Y - YSigma;
                else if (p4.Y < 42)
                    y = p4.Y + YSigma;
                else
                    y = p4.Y;

                points.Add(new Point(x, y));
            }
            else
            {
                // Plain calibration shows the scaled, clamped captured corners unchanged.
                points.Add(p1);
                points.Add(p2);
                points.Add(p3);
                points.Add(p4);
            }

            // Frozen so the collection can be used across threads, as in ResetTouchTransform.
            points.Freeze();

            PolygonPoints = points;
        }

        /// <summary>
        /// Redraws the polygon from the current settings matrix. The four default corners at the
        /// calibration margin are passed by ref, with the matrix elements cast to float, to
        /// tt.GetTransformPointsInverse. Whatever values it leaves in them are scaled by 280 and
        /// clamped. Runs at construction and after any matrix element change.
        /// </summary>
        public void UpdateTransformScreen()
        {
            // Corners of the calibration square in normalized coordinates, 0.15 and 0.85 on each
            // axis. With y growing downward as in WPF, they run top-left, top-right, bottom-right,
            // bottom-left.
            PointF p1 = new PointF(SCREEN_CALIBRATION_MARGIN, SCREEN_CALIBRATION_MARGIN);
            PointF p2 = new PointF(1.0f - SCREEN_CALIBRATION_MARGIN, SCREEN_CALIBRATION_MARGIN);
            PointF p3 = new PointF(1.0f - SCREEN_CALIBRATION_MARGIN, 1.0f - SCREEN_CALIBRATION_MARGIN);
            PointF p4 = new PointF(SCREEN_CALIBRATION_MARGIN, 1.0f - SCREEN_CALIBRATION_MARGIN);

            var t = SelbeVioSettings.Transform;

            tt.GetTransformPointsInverse((float)t.M11, (float)t.M12, (float)t.M13, (float)t.M21, (float)t.M22, (float)t.M23, (float)t.M31, (float)t.M32, (float)t.M33, ref p1, ref p2, ref p3, ref p4);

            Point sp1, sp2, sp3, sp4;

            sp1 = new Point(ClampPolygonValue(p1.X * POLYLINE_MULTIPLIER), ClampPolygonValue(p1.Y * POLYLINE_MULTIPLIER));
            sp2 = new Point(ClampPolygonValue(p2.X * POLYLINE_MULTIPLIER), ClampPolygonValue(p2.Y * POLYLINE_MULTIPLIER));
            sp3 = new Point(ClampPolygonValue(p3.X * POLYLINE_MULTIPLIER), ClampPolygonValue(p3.Y * POLYLINE_MULTIPLIER));
            sp4 = new Point(ClampPolygonValue(p4.X * POLYLINE_MULTIPLIER), ClampPolygonValue(p4.Y * POLYLINE_MULTIPLIER));

            var points = new PointCollection { sp1, sp2, sp3, sp4 };
            points.Freeze();

            PolygonPoints = points;
        }

        /// <summary>
        /// The upper bound is POINT_CORNER_MAX * POLYLINE_MULTIPLIER / POINT_CORNER_MAX = 280, so
        /// values are limited to 0..280: -5 becomes 0 and 300 becomes 280.
        /// </summary>
        private static double ClampPolygonValue(double value)
        {
            return Math.Min(Math.Max(value, POINT_CORNER_MIN), POINT_CORNER_MAX * POLYLINE_MULTIPLIER / POINT_CORNER_MAX);
        }

        /// <summary>
        /// True only when tt.CheckMatrixIdentity accepts both the settings matrix and the device
        /// matrix from the monitor; the &amp;&amp; skips the device check once the settings matrix
        /// fails. ProcessCalibrate and ProcessGeometry ask for a reset when this is false.
        /// </summary>
        public bool CheckMatrixIdentity()
        {
            var viewModelMatrix = SelbeVioSettings.Transform;
            // The device matrix goes through ConvertToReactiveMatrix so both matrices are read
            // through the same M11..M33 members.
            var deviceMatrix = monitor.DeviceSettings.Transform.ConvertToReactiveMatrix();

            return tt.CheckMatrixIdentity((float)viewModelMatrix.M11, (float)viewModelMatrix.M12, (float)viewModelMatrix.M13, (float)viewModelMatrix.M21, (float)viewModelMatrix.M22, (float)viewModelMatrix.M23, (float)viewModelMatrix.M31, (float)viewModelMatrix.M32, (float)viewModelMatrix.M33)
                && tt.CheckMatrixIdentity((float)deviceMatrix.M11, (float)deviceMatrix.M12, (float)deviceMatrix.M13, (float)deviceMatrix.M21, (float)deviceMatrix.M22, (float)deviceMatrix.M23, (float)deviceMatrix.M31, (float)deviceMatrix.M32, (float)deviceMatrix.M33);
        }

        // ********************** CONSTRUCTOR ************************
        [Obsolete("Only use for design mode support")]
        public TransformationsViewModel() : this(new DeviceSupports(true), Observable.Return(SelbeVio.Dashboard.Core.ConfigurationViewMode.Advanced), new SelbeVioSettings { TransformMode = true }, null, null, Observable.Return(false), Observable.Return(false), Observable.Return(false), Observable.Return(false)) { }
        /// <summary>
        /// Sets the page metadata, creates the three commands, builds TransRect and AltTransform
        /// from the settings, then wires the subscriptions. TransRect and AltTransform must exist
        /// before the subscriptions, because WhenAnyValue delivers the current value on
        /// subscription and the first CanvasChangeWidth call already writes to TransRect.
        /// </summary>
        public TransformationsViewModel(DeviceSupports supports, IObservable<SelbeVio.Dashboard.Core.ConfigurationViewMode> configModeObs, SelbeVioSettings settings, ISelbeVioSelection selection, ICommonDialogService commonDlg, IObservable<bool> loadingObs, IObservable<bool> applyingObs, IObservable<bool> resettingObs, IObservable<bool> upgradingObs) : base(settings)
        {
            Group = SelbeVio.Dashboard.Core.Models.SettingsGroup.Settings;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Transformations");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.PlayStyle;

            // Resolved once from the Splat service locator and kept for the life of the view
            // model.
            monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();

            // Child view models whose StartCommand runs the interactive capture; their Successful
            // and NormalizedResults are read after it completes.
            Calibrate = new CalibrateViewModel();
            Geometry = new GeometryViewModel();

            var calibratingObs = this.WhenAnyValue(x => x.Calibrating);
            // With no selection, as in the design-time constructor, the device flag is always
            // false, so the enable condition is always false.
            var deviceObs = selection != null ? selection.CurrentDeviceObservable.Select(device => device != null) : Observable.Return(false);
            // CombineLatest produces a result only after every input has emitted. For example, a
            // device present with calibrating true yields false. Results are observed on the main
            // thread scheduler.
            var commandInitObs = deviceObs.CombineLatest(loadingObs, applyingObs, resettingObs, upgradingObs, calibratingObs, (hasDevice, loading, applying, resetting, upgrading, calibrating) => hasDevice && !(loading || applying || resetting || upgrading || calibrating)).ObserveOn(RxApp.MainThreadScheduler);

            // Each command awaits its Process method; all three share the same enable condition
            // and are disposed with the view model.
            GeometryCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ => await ProcessGeometry(settings, selection, commonDlg), commandInitObs).DisposeWith(disposables);
            CalibrateCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ => await ProcessCalibrate(settings, selection, commonDlg), commandInitObs).DisposeWith(disposables);
            ResetCommand = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ => await ProcessReset(), commandInitObs).DisposeWith(disposables);

            float gainX;
            float gainY;
            float offsetX;
            float offsetY;
            double left;
            double top;
            double width;
            double height;

            // Initial values come from the settings, and the rectangle is derived from them with
            // the default 40/200 inner rectangle: OffsetX 5 gives left 50 and GainX 1.1 gives
            // width 220. A null settings AltTransform falls back to gain 1, offset 0 and the inner
            // rectangle itself.
            var setTransform = SelbeVioSettings.AltTransform;

            if (setTransform != null)
            {
                offsetX = setTransform.OffsetX;
                offsetY = setTransform.OffsetY;
                gainX = setTransform.GainX;
                gainY = setTransform.GainY;
                left = CalculateLeft(offsetX);
                top = CalculateTop(offsetY);
                width = CalculateWidth(gainX);
                height = CalculateHeight(gainY);
            }
            else
            {
                offsetX = 0;
                offsetY = 0;
                gainX = 1;
                gainY = 1;
                left = InnerRect.Left;
                top = InnerRect.Top;
                width = InnerRect.Width;
                height = InnerRect.Height;
            }

            // The Check lambdas are handed to the constructors; each one clamps to the range of
            // its Check method and rounds to two decimals.
            transRect = new ReactiveScreenRect(left, top, width, height, (l) => CheckLeft(l), (t) => CheckTop(t), (w) => CheckWidth(w), (h) => CheckHeight(h));
            altTransform = new ReactiveAltTransform(offsetX, offsetY, gainX, gainY, (ox) => CheckOffsetX(ox), (oy) => CheckOffsetY(oy), (gx) => CheckGainX(gx), (gy) => CheckGainY(gy));

            // Canvas size changes rescale the frames; both subscriptions fire once immediately and
            // recompute the 320 defaults.
            this.WhenAnyValue(s => s.CanvasRect.Width).Subscribe((w) => CanvasChangeWidth(w)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.CanvasRect.Height).Subscribe((h) => CanvasChangeHeight(h)).DisposeWith(disposables);
            // Rectangle edges and size drive AltTransform through ChangeLeft/Top/Width/Height;
            // their first emission derives offsets and gains back from the rectangle built above.
            this.WhenAnyValue(s => s.TransRect.Left).Subscribe((l) => ChangeLeft(l)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.TransRect.Top).Subscribe((t) => ChangeTop(t)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.TransRect.Width).Subscribe((w) => ChangeWidth(w)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.TransRect.Height).Subscribe((h) => ChangeHeight(h)).DisposeWith(disposables);
            // AltTransform changes reach both the settings and the rectangle through the Change*
            // methods.
            this.WhenAnyValue(s => s.AltTransform.GainX).Subscribe((g) => ChangeGainX(g)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.AltTransform.GainY).Subscribe((g) => ChangeGainY(g)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.AltTransform.OffsetX).Subscribe((o) => ChangeOffsetX(o)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.AltTransform.OffsetY).Subscribe((o) => ChangeOffsetY(o)).DisposeWith(disposables);

            // Settings changes flow back into AltTransform; UpdateBinding keeps these handlers and
            // the Change* settings writes from triggering each other.
            this.WhenAnyValue(s => s.SelbeVioSettings.AltTransform.GainX).Subscribe((g) => UpdateViewModelGainX(g)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.SelbeVioSettings.AltTransform.GainY).Subscribe((g) => UpdateViewModelGainY(g)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.SelbeVioSettings.AltTransform.OffsetX).Subscribe((o) => UpdateViewModelOffsetX(o)).DisposeWith(disposables);
            this.WhenAnyValue(s => s.SelbeVioSettings.AltTransform.OffsetY).Subscribe((o) => UpdateViewModelOffsetY(o)).DisposeWith(disposables);

            // Any change to one of the nine matrix elements redraws PolygonPoints. The combined
            // values are ignored, and UpdateTransformScreen rereads the settings matrix.
            Observable.CombineLatest(
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M11),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M12),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M13),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M21),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M22),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M23),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M31),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M32),
                this.WhenAnyValue(s => s.SelbeVioSettings.Transform.M33)).Subscribe((s) => UpdateTransformScreen()).DisposeWith(disposables);

            // ShowItem is bound last, and its value is delivered on the main thread scheduler.
            supports.WhenAnyValue(x => x.TouchTransformData).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowItem, out showItem).DisposeWith(disposables);
        }

        /// <summary>
        /// Disposes the commands and subscriptions only on the first call with disposing true;
        /// later calls do nothing. A first call with disposing false releases nothing but still
        /// marks the object disposed.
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
        }
    }
}
