using System.Collections.Generic;

namespace SelbeVio.Models
{
    /// <summary>
    /// The device settings a DeviceSettings also holds: the values of each settings report, by
    /// the same names as the reports' fields, so that the monitor's copy of a device, a settings
    /// file and the media defaults carry them.
    /// </summary>
    public partial class DeviceSettings
    {
        // Calibration data
        public byte UsbBootDelay { get; set; }
        public byte NewTouchDelay { get; set; }
        public byte SeparationThreshold { get; set; }
        public byte MaximumShadow { get; set; }
        public byte MinimumShadow { get; set; }
        public byte FilterSize { get; set; }
        public byte CalibrationPeriod { get; set; }
        public byte RecoverySpeed { get; set; }
        public byte FilterDepth { get; set; }
        public int CompilerOptionsInteger { get; set; }

        // Calibration data (extended)
        public bool TouchRejectMaxAreaFullScreen { get; set; }
        public bool TouchRejectEnable { get; set; }
        public ushort TouchRejectMinimumArea { get; set; }
        public ushort TouchRejectMaximumArea { get; set; }
        public byte ActiveModeLedBrightness { get; set; }
        public byte ActiveModeFrameTime { get; set; }
        public ushort IdleModeTimeUntilIdle { get; set; }
        public byte IdleModeLedBrightness { get; set; }
        public ushort IdleModeFrameTime { get; set; }

        // Power mode
        public DevicePowerMode PowerMode { get; set; }

        // Regions mask
        public bool AllowTouchInRegion { get; set; }
        public bool Region1Enable { get; set; }
        public bool Region2Enable { get; set; }
        public bool Region3Enable { get; set; }
        public bool Region4Enable { get; set; }
        public ScreenMask Region1Mask { get; set; }
        public ScreenMask Region2Mask { get; set; }
        public ScreenMask Region3Mask { get; set; }
        public ScreenMask Region4Mask { get; set; }

        // Screen mask
        public bool ScreenMaskEnable { get; set; }
        public ScreenMask ScreenMask { get; set; }

        // Stylus
        public bool StylusEnable { get; set; }
        public bool EraserEnable { get; set; }
        public ushort StylusMinimumArea { get; set; }
        public ushort StylusMaximumArea { get; set; }
        public ushort EraserMinimumArea { get; set; }
        public ushort EraserMaximumArea { get; set; }

        // Stylus shadows
        public ushort StylusShadowMinimumArea { get; set; }
        public ushort StylusShadowMaximumArea { get; set; }
        public ushort EraserShadowMinimumArea { get; set; }
        public ushort EraserShadowMaximumArea { get; set; }
        public ushort StylusPalmRejectionRadius { get; set; }
        public byte StylusUpThreshold { get; set; }
        public byte IRFrequency { get; set; }

        // Touch modes
        public byte HoverThreshold { get; set; }
        public bool MouseDataEnable { get; set; }
        public byte MouseDeadband { get; set; }
        public MouseMode MouseMode { get; set; }
        public bool MouseMoveTrackModeEnable { get; set; }
        public bool MousePipeEnable { get; set; }
        public bool MouseRightClickEnable { get; set; }
        public byte MouseRightClickSensitivity { get; set; }
        public bool SelbeVioTouchDataEnable { get; set; }
        public bool SelbeVioTouchPipeEnable { get; set; }
        public bool WindowsTouchDataEnable { get; set; }
        public bool WindowsTouchPipeEnable { get; set; }

        // Touch transform
        public bool TransformMode { get; set; }
        public bool MacTransformEnable { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public TransformMatrix Transform { get; set; }
        public AltTransform AltTransform { get; set; }

        // Water report
        public WaterRejectMode WaterRejectMode { get; set; }
        public byte WaterRejectAmount { get; set; }
        public ushort WaterShadowMinimumArea { get; set; }
        public ushort WaterShadowMaximumArea { get; set; }

        // Auxiliary ports and virtual buttons
        public AuxiliaryPortData PortData { get; set; }
        public List<VirtualButtonData> VirtualButtonDataList { get; set; }
    }

    /// <summary>
    /// The 3 × 3 touch transform matrix, row by row.
    /// </summary>
    public class TransformMatrix
    {
        public double M11 { get; set; } = 1.0;
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; } = 1.0;
        public double M23 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; } = 1.0;
    }
}
