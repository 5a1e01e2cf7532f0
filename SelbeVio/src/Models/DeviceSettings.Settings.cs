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

        // Power mode
        public DevicePowerMode PowerMode { get; set; }

        // Regions mask
        public bool AllowTouchInRegion { get; set; }

        // Screen mask
        public bool ScreenMaskEnable { get; set; }

        // Stylus shadows
        public ushort StylusPalmRejectionRadius { get; set; }
        public byte StylusUpThreshold { get; set; }
        public byte IRFrequency { get; set; }

        // Touch modes
        public byte HoverThreshold { get; set; }
        public byte MouseDeadband { get; set; }
        public MouseMode MouseMode { get; set; }
        public bool MouseRightClickEnable { get; set; }
        public byte MouseRightClickSensitivity { get; set; }

        // Touch transform
        public ScreenOrientation ScreenOrientation { get; set; }

        // Water report
        public WaterRejectMode WaterRejectMode { get; set; }
        public byte WaterRejectAmount { get; set; }
    }
}
