using System;

namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// The groups of device settings that a load, apply, reset or test run works through, one flag
    /// per data report. A run collects the supported ones in Expected and the finished ones in
    /// Processed.
    /// </summary>
    [Flags]
    public enum SelbeVioSettingsStep
    {
        None = 0,
        Welcome = 1 << 0,
        AuxiliaryPortData = 1 << 1,
        CalibrationData = 1 << 2,
        CalibrationDataEx = 1 << 3,
        PowerModeData = 1 << 4,
        RegionsMaskData = 1 << 5,
        ScreenMaskData = 1 << 6,
        StylusData = 1 << 7,
        StylusShadowsData = 1 << 8,
        TouchTransformData = 1 << 9,
        WaterReportData = 1 << 10,
        TouchModesData = 1 << 11,
        VirtualButtonData = 1 << 12
    }
}
