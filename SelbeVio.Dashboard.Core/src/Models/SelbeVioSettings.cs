/*
 * Holds the dashboard's editable copy of one device's settings as change-notifying ReactiveUI
 * properties, grouped by settings area. Most properties are plain RaiseAndSetIfChanged wrappers,
 * with three exceptions. The area properties also notify a derived diameter, the three pipe-enable
 * flags mark UsbPipesDirty on a real change, and ScreenMask copies values into one fixed object
 * instead of replacing it. The nested objects (masks, ports, matrix, button list) start as fresh
 * instances. AreaToDiameter and DiameterToArea convert between square millimetres and millimetres
 * for the diameter properties.
 */
using System;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// The settings of the selected device as the dashboard edits them. SelbeVioSettingsLoad fills
    /// them from the device, the configuration pages change them, SelbeVioSettingsApply writes them
    /// back and SelbeVioSettingsReset puts the device defaults in place. The names follow the
    /// device's settings (DeviceSettings, SelbeVioSupports) so that a settings file maps onto them
    /// by name.
    /// </summary>
    public class SelbeVioSettings : ReactiveObject
    {
        #region Calibration data
        /// <summary>
        /// No range is checked in this group, so any byte value from the device or a settings file
        /// is kept as it is.
        /// </summary>
        private byte usbBootDelay;
        public byte UsbBootDelay
        {
            get => usbBootDelay;
            set => this.RaiseAndSetIfChanged(ref usbBootDelay, value);
        }

        private byte newTouchDelay;
        public byte NewTouchDelay
        {
            get => newTouchDelay;
            set => this.RaiseAndSetIfChanged(ref newTouchDelay, value);
        }

        private byte separationThreshold;
        public byte SeparationThreshold
        {
            get => separationThreshold;
            set => this.RaiseAndSetIfChanged(ref separationThreshold, value);
        }

        private byte maximumShadow;
        public byte MaximumShadow
        {
            get => maximumShadow;
            set => this.RaiseAndSetIfChanged(ref maximumShadow, value);
        }

        private byte minimumShadow;
        public byte MinimumShadow
        {
            get => minimumShadow;
            set => this.RaiseAndSetIfChanged(ref minimumShadow, value);
        }

        private byte filterSize;
        public byte FilterSize
        {
            get => filterSize;
            set => this.RaiseAndSetIfChanged(ref filterSize, value);
        }

        private byte calibrationPeriod;
        public byte CalibrationPeriod
        {
            get => calibrationPeriod;
            set => this.RaiseAndSetIfChanged(ref calibrationPeriod, value);
        }

        private byte recoverySpeed;
        public byte RecoverySpeed
        {
            get => recoverySpeed;
            set => this.RaiseAndSetIfChanged(ref recoverySpeed, value);
        }

        private byte filterDepth;
        public byte FilterDepth
        {
            get => filterDepth;
            set => this.RaiseAndSetIfChanged(ref filterDepth, value);
        }

        private CompilerState compilerOptions;
        public CompilerState CompilerOptions
        {
            get => compilerOptions;
            set => this.RaiseAndSetIfChanged(ref compilerOptions, value);
        }

        #endregion

        #region Calibration data (extended)
        /// <summary>
        /// Stored as given, like the rest of this group except the two area properties below, which
        /// keep a diameter view in step.
        /// </summary>
        private bool touchRejectMaxAreaFullScreen;
        public bool TouchRejectMaxAreaFullScreen
        {
            get => touchRejectMaxAreaFullScreen;
            set => this.RaiseAndSetIfChanged(ref touchRejectMaxAreaFullScreen, value);
        }

        private bool touchRejectEnable;
        public bool TouchRejectEnable
        {
            get => touchRejectEnable;
            set => this.RaiseAndSetIfChanged(ref touchRejectEnable, value);
        }

        private ushort touchRejectMinimumArea;
        public ushort TouchRejectMinimumArea
        {
            get => touchRejectMinimumArea;
            set
            {
                // RaiseAndSetIfChanged notifies only on a real change, but the diameter
                // notification on the next line is raised on every set, even when the value is
                // equal.
                this.RaiseAndSetIfChanged(ref touchRejectMinimumArea, value);
                // TouchRejectMinimumDiameter has no field of its own, so bindings to it refresh
                // only because its name is raised by hand here.
                this.RaisePropertyChanged(nameof(TouchRejectMinimumDiameter));
            }
        }

        /// <summary>
        /// TouchRejectMinimumArea as the diameter, in millimetres, of a circle with that area.
        /// </summary>
        public double TouchRejectMinimumDiameter
        {
            // This is computed from the stored area each time, so it shows the diameter of the
            // rounded area, not the diameter that was typed. Setting 5 mm stores round(19.63) = 20
            // mm², which reads back as 2·√(20/π) ≈ 5.05 mm.
            get => AreaToDiameter(TouchRejectMinimumArea);
            // Goes through the TouchRejectMinimumArea setter, so both notifications fire from
            // there.
            set => TouchRejectMinimumArea = DiameterToArea(value);
        }

        private ushort touchRejectMaximumArea;
        public ushort TouchRejectMaximumArea
        {
            get => touchRejectMaximumArea;
            set
            {
                // Raises the same pair of notifications as the minimum area: the area on a change
                // and the diameter on every set.
                this.RaiseAndSetIfChanged(ref touchRejectMaximumArea, value);
                this.RaisePropertyChanged(nameof(TouchRejectMaximumDiameter));
            }
        }

        /// <summary>
        /// TouchRejectMaximumArea as the diameter, in millimetres, of a circle with that area.
        /// </summary>
        public double TouchRejectMaximumDiameter
        {
            get => AreaToDiameter(TouchRejectMaximumArea);
            // A diameter too large for a ushort area is clamped by DiameterToArea. For example,
            // 300 mm gives 65535 mm², which reads back as ≈ 288.9 mm.
            set => TouchRejectMaximumArea = DiameterToArea(value);
        }

        /// <summary>
        /// The mode settings are stored as given. IdleModeTimeUntilIdle and IdleModeFrameTime are
        /// ushort (0–65535), and the others are bytes (0–255).
        /// </summary>
        private byte activeModeLedBrightness;
        public byte ActiveModeLedBrightness
        {
            get => activeModeLedBrightness;
            set => this.RaiseAndSetIfChanged(ref activeModeLedBrightness, value);
        }

        private byte activeModeFrameTime;
        public byte ActiveModeFrameTime
        {
            get => activeModeFrameTime;
            set => this.RaiseAndSetIfChanged(ref activeModeFrameTime, value);
        }

        private ushort idleModeTimeUntilIdle;
        public ushort IdleModeTimeUntilIdle
        {
            get => idleModeTimeUntilIdle;
            set => this.RaiseAndSetIfChanged(ref idleModeTimeUntilIdle, value);
        }

        private byte idleModeLedBrightness;
        public byte IdleModeLedBrightness
        {
            get => idleModeLedBrightness;
            set => this.RaiseAndSetIfChanged(ref idleModeLedBrightness, value);
        }

        private ushort idleModeFrameTime;
        public ushort IdleModeFrameTime
        {
            get => idleModeFrameTime;
            set => this.RaiseAndSetIfChanged(ref idleModeFrameTime, value);
        }

        #endregion

        #region Power mode
        private DevicePowerMode currentPowerMode;
        public DevicePowerMode CurrentPowerMode
        {
            get => currentPowerMode;
            set => this.RaiseAndSetIfChanged(ref currentPowerMode, value);
        }

        #endregion

        #region Regions mask
        /// <summary>
        /// The four regions each have an enable flag, a mask and allowed touches, all kept as
        /// separately numbered properties rather than a collection. Code that handles all regions
        /// must name each of the four.
        /// </summary>
        private bool region1Enable;
        public bool Region1Enable
        {
            get => region1Enable;
            set => this.RaiseAndSetIfChanged(ref region1Enable, value);
        }

        private bool region2Enable;
        public bool Region2Enable
        {
            get => region2Enable;
            set => this.RaiseAndSetIfChanged(ref region2Enable, value);
        }

        private bool region3Enable;
        public bool Region3Enable
        {
            get => region3Enable;
            set => this.RaiseAndSetIfChanged(ref region3Enable, value);
        }

        private bool region4Enable;
        public bool Region4Enable
        {
            get => region4Enable;
            set => this.RaiseAndSetIfChanged(ref region4Enable, value);
        }

        /// <summary>
        /// Each region mask starts as an all-zero ReactiveScreenMask. Unlike ScreenMask, assigning
        /// a region mask replaces the object and raises a change, and anything still holding the
        /// old object keeps editing the old one.
        /// </summary>
        private ReactiveScreenMask region1Mask = new ReactiveScreenMask();
        public ReactiveScreenMask Region1Mask
        {
            get => region1Mask;
            set => this.RaiseAndSetIfChanged(ref region1Mask, value);
        }

        private ReactiveScreenMask region2Mask = new ReactiveScreenMask();
        public ReactiveScreenMask Region2Mask
        {
            get => region2Mask;
            set => this.RaiseAndSetIfChanged(ref region2Mask, value);
        }

        private ReactiveScreenMask region3Mask = new ReactiveScreenMask();
        public ReactiveScreenMask Region3Mask
        {
            get => region3Mask;
            set => this.RaiseAndSetIfChanged(ref region3Mask, value);
        }

        private ReactiveScreenMask region4Mask = new ReactiveScreenMask();
        public ReactiveScreenMask Region4Mask
        {
            get => region4Mask;
            set => this.RaiseAndSetIfChanged(ref region4Mask, value);
        }

        private AllowedTouches region1AllowedTouches;
        public AllowedTouches Region1AllowedTouches
        {
            get => region1AllowedTouches;
            set => this.RaiseAndSetIfChanged(ref region1AllowedTouches, value);
        }

        private AllowedTouches region2AllowedTouches;
        public AllowedTouches Region2AllowedTouches
        {
            get => region2AllowedTouches;
            set => this.RaiseAndSetIfChanged(ref region2AllowedTouches, value);
        }

        private AllowedTouches region3AllowedTouches;
        public AllowedTouches Region3AllowedTouches
        {
            get => region3AllowedTouches;
            set => this.RaiseAndSetIfChanged(ref region3AllowedTouches, value);
        }

        private AllowedTouches region4AllowedTouches;
        public AllowedTouches Region4AllowedTouches
        {
            get => region4AllowedTouches;
            set => this.RaiseAndSetIfChanged(ref region4AllowedTouches, value);
        }

        #endregion

        #region Screen mask
        private bool screenMaskEnable;
        public bool ScreenMaskEnable
        {
            get => screenMaskEnable;
            set => this.RaiseAndSetIfChanged(ref screenMaskEnable, value);
        }

        /// <summary>
        /// This field is readonly and created once, so every reference taken to ScreenMask stays
        /// the live object for this instance's lifetime.
        /// </summary>
        private readonly ReactiveScreenMask screenMask = new ReactiveScreenMask();
        /// <summary>
        /// One object for the whole run, which the Charms page keeps; setting a mask copies its
        /// values into it.
        /// </summary>
        public ReactiveScreenMask ScreenMask
        {
            get => screenMask;
            // Copies the four values instead of replacing the object. Each copy raises a change on
            // the inner mask only if that value differs, and no change is raised for ScreenMask
            // itself. A null value throws on reading Left before anything is copied.
            set
            {
                screenMask.Left = value.Left;
                screenMask.Top = value.Top;
                screenMask.Right = value.Right;
                screenMask.Bottom = value.Bottom;
            }
        }

        #endregion

        #region Stylus
        private bool stylusEnable;
        public bool StylusEnable
        {
            get => stylusEnable;
            set => this.RaiseAndSetIfChanged(ref stylusEnable, value);
        }

        private bool eraserEnable;
        public bool EraserEnable
        {
            get => eraserEnable;
            set => this.RaiseAndSetIfChanged(ref eraserEnable, value);
        }

        /// <summary>
        /// The stylus and eraser areas follow the touch-reject pattern: the area is stored as
        /// ushort square millimetres, and the diameter is notified on every set.
        /// </summary>
        private ushort stylusMaximumArea;
        public ushort StylusMaximumArea
        {
            get => stylusMaximumArea;
            set
            {
                this.RaiseAndSetIfChanged(ref stylusMaximumArea, value);
                this.RaisePropertyChanged(nameof(StylusMaximumDiameter));
            }
        }

        /// <summary>
        /// StylusMaximumArea as the diameter, in millimetres, of a circle with that area.
        /// </summary>
        public double StylusMaximumDiameter
        {
            get => AreaToDiameter(StylusMaximumArea);
            // The designer's 10 mm stylus maximum becomes round(78.54) = 79 mm², which reads back
            // as ≈ 10.03 mm.
            set => StylusMaximumArea = DiameterToArea(value);
        }

        private ushort stylusMinimumArea;
        public ushort StylusMinimumArea
        {
            get => stylusMinimumArea;
            set
            {
                this.RaiseAndSetIfChanged(ref stylusMinimumArea, value);
                this.RaisePropertyChanged(nameof(StylusMinimumDiameter));
            }
        }

        /// <summary>
        /// StylusMinimumArea as the diameter, in millimetres, of a circle with that area.
        /// </summary>
        public double StylusMinimumDiameter
        {
            get => AreaToDiameter(StylusMinimumArea);
            // A 1 mm minimum becomes round(0.785) = 1 mm², which reads back as ≈ 1.13 mm, so small
            // diameters shift most from rounding.
            set => StylusMinimumArea = DiameterToArea(value);
        }

        private ushort eraserMaximumArea;
        public ushort EraserMaximumArea
        {
            get => eraserMaximumArea;
            set
            {
                this.RaiseAndSetIfChanged(ref eraserMaximumArea, value);
                this.RaisePropertyChanged(nameof(EraserMaximumDiameter));
            }
        }

        /// <summary>
        /// EraserMaximumArea as the diameter, in millimetres, of a circle with that area.
        /// </summary>
        public double EraserMaximumDiameter
        {
            get => AreaToDiameter(EraserMaximumArea);
            // A 50 mm eraser maximum gives round(1963.495) = 1963 mm², which reads back as ≈ 49.99
            // mm.
            set => EraserMaximumArea = DiameterToArea(value);
        }

        private ushort eraserMinimumArea;
        public ushort EraserMinimumArea
        {
            get => eraserMinimumArea;
            set
            {
                this.RaiseAndSetIfChanged(ref eraserMinimumArea, value);
                this.RaisePropertyChanged(nameof(EraserMinimumDiameter));
            }
        }

        /// <summary>
        /// EraserMinimumArea as the diameter, in millimetres, of a circle with that area.
        /// </summary>
        public double EraserMinimumDiameter
        {
            get => AreaToDiameter(EraserMinimumArea);
            set => EraserMinimumArea = DiameterToArea(value);
        }

        #endregion

        #region Stylus shadows
        /// <summary>
        /// The shadow area limits have no diameter views and notify only themselves.
        /// </summary>
        private ushort stylusShadowMaximumArea;
        public ushort StylusShadowMaximumArea
        {
            get => stylusShadowMaximumArea;
            set => this.RaiseAndSetIfChanged(ref stylusShadowMaximumArea, value);
        }

        private ushort stylusShadowMinimumArea;
        public ushort StylusShadowMinimumArea
        {
            get => stylusShadowMinimumArea;
            set => this.RaiseAndSetIfChanged(ref stylusShadowMinimumArea, value);
        }

        private ushort eraserShadowMaximumArea;
        public ushort EraserShadowMaximumArea
        {
            get => eraserShadowMaximumArea;
            set => this.RaiseAndSetIfChanged(ref eraserShadowMaximumArea, value);
        }

        private ushort eraserShadowMinimumArea;
        public ushort EraserShadowMinimumArea
        {
            get => eraserShadowMinimumArea;
            set => this.RaiseAndSetIfChanged(ref eraserShadowMinimumArea, value);
        }

        private ushort stylusPalmRejectionRadius;
        public ushort StylusPalmRejectionRadius
        {
            get => stylusPalmRejectionRadius;
            set => this.RaiseAndSetIfChanged(ref stylusPalmRejectionRadius, value);
        }

        private byte iRFrequency;
        public byte IRFrequency
        {
            get => iRFrequency;
            set => this.RaiseAndSetIfChanged(ref iRFrequency, value);
        }

        private byte stylusUpThreshold;
        public byte StylusUpThreshold
        {
            get => stylusUpThreshold;
            set => this.RaiseAndSetIfChanged(ref stylusUpThreshold, value);
        }

        #endregion

        #region Touch modes
        private MouseMode mouseMode;
        public MouseMode MouseMode
        {
            get => mouseMode;
            set => this.RaiseAndSetIfChanged(ref mouseMode, value);
        }

        /// <summary>
        /// The three pipe-enable setters mark UsbPipesDirty when the new value differs from the
        /// stored one; the data-enable flags do not.
        /// </summary>
        private bool windowsTouchPipeEnable;
        public bool WindowsTouchPipeEnable
        {
            get => windowsTouchPipeEnable;
            set
            {
                // The comparison must happen before RaiseAndSetIfChanged overwrites the field,
                // because afterwards the two would always be equal. Only an outside assignment
                // clears the flag, so going true → false → true still leaves UsbPipesDirty true.
                if (windowsTouchPipeEnable != value)
                    UsbPipesDirty = true;
                this.RaiseAndSetIfChanged(ref windowsTouchPipeEnable, value);
            }
        }

        private bool windowsTouchDataEnable;
        public bool WindowsTouchDataEnable
        {
            get => windowsTouchDataEnable;
            set => this.RaiseAndSetIfChanged(ref windowsTouchDataEnable, value);
        }

        private bool selbeVioTouchPipeEnable;
        public bool SelbeVioTouchPipeEnable
        {
            get => selbeVioTouchPipeEnable;
            set
            {
                // Uses the same order as WindowsTouchPipeEnable: compare, mark dirty, then store.
                if (selbeVioTouchPipeEnable != value)
                    UsbPipesDirty = true;
                this.RaiseAndSetIfChanged(ref selbeVioTouchPipeEnable, value);
            }
        }

        private bool selbeVioTouchDataEnable;
        public bool SelbeVioTouchDataEnable
        {
            get => selbeVioTouchDataEnable;
            set => this.RaiseAndSetIfChanged(ref selbeVioTouchDataEnable, value);
        }

        private bool mousePipeEnable;
        public bool MousePipeEnable
        {
            get => mousePipeEnable;
            set
            {
                if (mousePipeEnable != value)
                    UsbPipesDirty = true;
                this.RaiseAndSetIfChanged(ref mousePipeEnable, value);
            }
        }

        private bool mouseDataEnable;
        public bool MouseDataEnable
        {
            get => mouseDataEnable;
            set => this.RaiseAndSetIfChanged(ref mouseDataEnable, value);
        }

        private bool mouseRightClickEnable;
        public bool MouseRightClickEnable
        {
            get => mouseRightClickEnable;
            set => this.RaiseAndSetIfChanged(ref mouseRightClickEnable, value);
        }

        private bool mouseMoveTrackModeEnable;
        public bool MouseMoveTrackModeEnable
        {
            get => mouseMoveTrackModeEnable;
            set => this.RaiseAndSetIfChanged(ref mouseMoveTrackModeEnable, value);
        }

        private byte mouseRightClickSensitivity;
        public byte MouseRightClickSensitivity
        {
            get => mouseRightClickSensitivity;
            set => this.RaiseAndSetIfChanged(ref mouseRightClickSensitivity, value);
        }

        private byte mouseDeadband;
        public byte MouseDeadband
        {
            get => mouseDeadband;
            set => this.RaiseAndSetIfChanged(ref mouseDeadband, value);
        }

        private byte hoverThreshold;
        public byte HoverThreshold
        {
            get => hoverThreshold;
            set => this.RaiseAndSetIfChanged(ref hoverThreshold, value);
        }

        /// <summary>
        /// Set to true only by the three pipe setters in this class; any clearing must come from
        /// outside.
        /// </summary>
        private bool usbPipesDirty;
        public bool UsbPipesDirty
        {
            get => usbPipesDirty;
            set => this.RaiseAndSetIfChanged(ref usbPipesDirty, value);
        }

        #endregion

        #region Touch transform
        private bool transformMode;
        public bool TransformMode
        {
            get => transformMode;
            set => this.RaiseAndSetIfChanged(ref transformMode, value);
        }

        /// <summary>
        /// Starts as an identity matrix. Replacing it raises Transform, while edits to its cells
        /// raise changes only on the matrix itself.
        /// </summary>
        private ReactiveMatrix transform = new ReactiveMatrix();
        public ReactiveMatrix Transform
        {
            get => transform;
            set => this.RaiseAndSetIfChanged(ref transform, value);
        }

        private ReactiveAltTransform altTransform = new ReactiveAltTransform();
        public ReactiveAltTransform AltTransform
        {
            get => altTransform;
            set => this.RaiseAndSetIfChanged(ref altTransform, value);
        }

        private bool macTransformEnable;
        public bool MacTransformEnable
        {
            get => macTransformEnable;
            set => this.RaiseAndSetIfChanged(ref macTransformEnable, value);
        }

        private ScreenOrientation screenOrientation;
        public ScreenOrientation ScreenOrientation
        {
            get => screenOrientation;
            set => this.RaiseAndSetIfChanged(ref screenOrientation, value);
        }

        #endregion

        #region Water report
        private WaterRejectMode waterRejectMode;
        public WaterRejectMode WaterRejectMode
        {
            get => waterRejectMode;
            set => this.RaiseAndSetIfChanged(ref waterRejectMode, value);
        }

        private byte waterRejectAmount;
        public byte WaterRejectAmount
        {
            get => waterRejectAmount;
            set => this.RaiseAndSetIfChanged(ref waterRejectAmount, value);
        }

        /// <summary>
        /// The water shadow limits are raw ushort areas, each notified alone and with no diameter
        /// view.
        /// </summary>
        private ushort waterShadowMaximumArea;
        public ushort WaterShadowMaximumArea
        {
            get => waterShadowMaximumArea;
            set => this.RaiseAndSetIfChanged(ref waterShadowMaximumArea, value);
        }

        private ushort waterShadowMinimumArea;
        public ushort WaterShadowMinimumArea
        {
            get => waterShadowMinimumArea;
            set => this.RaiseAndSetIfChanged(ref waterShadowMinimumArea, value);
        }

        #endregion

        #region Auxiliary ports
        /// <summary>
        /// Both ports start as new ReactiveAuxiliaryPort objects with its defaults: disabled,
        /// 115200 baud, seven data bits, no parity and one stop bit.
        /// </summary>
        private ReactiveAuxiliaryPort portRS232 = new ReactiveAuxiliaryPort();
        public ReactiveAuxiliaryPort PortRS232
        {
            get => portRS232;
            // Replacing the port raises PortRS232. Edits to its fields raise changes only on the
            // port object, so observers of this class alone do not see them.
            set => this.RaiseAndSetIfChanged(ref portRS232, value);
        }

        private ReactiveAuxiliaryPort portTTL = new ReactiveAuxiliaryPort();
        public ReactiveAuxiliaryPort PortTTL
        {
            get => portTTL;
            set => this.RaiseAndSetIfChanged(ref portTTL, value);
        }

        private bool enableGpio;
        public bool EnableGpio
        {
            get => enableGpio;
            set => this.RaiseAndSetIfChanged(ref enableGpio, value);
        }

        /// <summary>
        /// Each GPIO line gets its own ReactiveGpioPort, which starts with UartFunction
        /// WakeOnSensorLow. EnableGpio is a separate flag from the three lines.
        /// </summary>
        private ReactiveGpioPort gpioRx = new ReactiveGpioPort();
        public ReactiveGpioPort GpioRx
        {
            get => gpioRx;
            set => this.RaiseAndSetIfChanged(ref gpioRx, value);
        }

        private ReactiveGpioPort gpioTx = new ReactiveGpioPort();
        public ReactiveGpioPort GpioTx
        {
            get => gpioTx;
            set => this.RaiseAndSetIfChanged(ref gpioTx, value);
        }

        private ReactiveGpioPort gpioSel = new ReactiveGpioPort();
        public ReactiveGpioPort GpioSel
        {
            get => gpioSel;
            set => this.RaiseAndSetIfChanged(ref gpioSel, value);
        }

        #endregion

        #region Virtual buttons
        /// <summary>
        /// The list is built with eight buttons, with Id 0 to 7.
        /// </summary>
        private ReactiveVirtualButtonList virtualButtonList = new ReactiveVirtualButtonList();
        public ReactiveVirtualButtonList VirtualButtonList
        {
            get => virtualButtonList;
            set => this.RaiseAndSetIfChanged(ref virtualButtonList, value);
        }

        private int controlSequenceMaxBytes;
        public int ControlSequenceMaxBytes
        {
            get => controlSequenceMaxBytes;
            set => this.RaiseAndSetIfChanged(ref controlSequenceMaxBytes, value);
        }

        #endregion

        #region Load progress
        /// <summary>
        /// ExpectedLoadSteps and ActualLoadSteps are separate values that are set from outside, and
        /// nothing in this class compares them.
        /// </summary>
        private SelbeVioSettingsStep expectedLoadSteps;
        public SelbeVioSettingsStep ExpectedLoadSteps
        {
            get => expectedLoadSteps;
            set => this.RaiseAndSetIfChanged(ref expectedLoadSteps, value);
        }

        private SelbeVioSettingsStep actualLoadSteps;
        public SelbeVioSettingsStep ActualLoadSteps
        {
            get => actualLoadSteps;
            set => this.RaiseAndSetIfChanged(ref actualLoadSteps, value);
        }

        #endregion

        #region Diameter and area

        /// <summary>
        /// The diameter, in millimetres, of a circle of the given area in square millimetres.
        /// </summary>
        public static double AreaToDiameter(ushort area)
        {
            // Inverts A = π(d/2)² to give d = 2√(A/π). For example, 79 mm² gives ≈ 10.03 mm and 0
            // gives 0, and the ushort argument rules out negative areas.
            return 2.0 * Math.Sqrt(area / Math.PI);
        }

        /// <summary>
        /// The area, in square millimetres and rounded to the nearest whole one, of a circle of the
        /// given diameter in millimetres; clamped to the range the device stores.
        /// </summary>
        public static ushort DiameterToArea(double diameter)
        {
            // Math.Round uses banker's rounding by default, so a value exactly halfway goes to the
            // even number; for example, 2.5 becomes 2.
            var area = Math.Round(Math.PI * diameter * diameter / 4.0);
            // Clamps before the cast, so large diameters stop at 65535 instead of wrapping. A
            // negative diameter squares to a positive area, so −10 mm gives 79 mm², the same as 10
            // mm.
            return (ushort)Math.Max(ushort.MinValue, Math.Min(ushort.MaxValue, area));
        }

        #endregion

        /// <summary>
        /// Settings for the design-time views: every stylus and port option on, with or without
        /// the virtual buttons enabled.
        /// </summary>
        public static SelbeVioSettings CreateDesignerSettings(bool virtualButtonsEnabled)
        {
            // The diameter initialisers run through DiameterToArea, so the stored areas are 1, 79,
            // 79 and 1963 mm² for stylus minimum, stylus maximum, eraser minimum and eraser
            // maximum.
            var settings = new SelbeVioSettings
            {
                StylusEnable = true,
                EraserEnable = true,
                StylusMinimumDiameter = 1,
                StylusMaximumDiameter = 10,
                EraserMinimumDiameter = 10,
                EraserMaximumDiameter = 50,
                ControlSequenceMaxBytes = 8
            };
            // Ports and buttons are enabled through the nested objects the constructor created,
            // not by assigning new ones.
            settings.PortRS232.Enable = true;
            settings.PortTTL.Enable = true;
            // Sets ButtonEnabled alike on each of the eight buttons.
            foreach (var b in settings.VirtualButtonList.Buttons)
                b.ButtonEnabled = virtualButtonsEnabled;
            return settings;
        }
    }
}
