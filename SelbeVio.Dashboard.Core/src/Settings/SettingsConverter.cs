/*
 * Copies the fields of each settings group among three shapes: a device data report, the
 * dashboard's SelbeVioSettings and a DeviceSettings. For most groups there are four methods. One
 * fills SelbeVioSettings from a report, one builds a report from SelbeVioSettings, and one copies
 * a report into DeviceSettings. The fourth builds a report from DeviceSettings, which
 * SelbeVioSettingsTest uses for the default values it compares with. Power mode, regions mask and
 * touch transform lack that fourth direction. Auxiliary ports have only the two SelbeVioSettings
 * directions, and virtual buttons only the reading one. Masks, ports, buttons and transforms
 * change between plain and reactive types through conversion extension methods, while scalars are
 * assigned as they are.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// Copies each group of device settings between the device's data reports, the dashboard's
    /// SelbeVioSettings and the DeviceSettings (the monitor's copy of the device, and the defaults).
    /// </summary>
    internal static class SettingsConverter
    {
        #region Calibration data

        /// <summary>
        /// Overwrites the ten calibration fields of s and leaves every other setting on s as it
        /// was. Neither argument is checked, so a null one throws NullReferenceException.
        /// </summary>
        public static void CalibrationDataToSettings(CalibrationData d, SelbeVioSettings s)
        {
            s.UsbBootDelay = d.UsbBootDelay;
            s.NewTouchDelay = d.NewTouchDelay;
            s.SeparationThreshold = d.SeparationThreshold;
            s.MaximumShadow = d.MaximumShadow;
            s.MinimumShadow = d.MinimumShadow;
            s.FilterSize = d.FilterSize;
            s.CalibrationPeriod = d.CalibrationPeriod;
            s.RecoverySpeed = d.RecoverySpeed;
            s.FilterDepth = d.FilterDepth;
            s.CompilerOptions = d.CompilerOptions;
        }

        /// <summary>
        /// Builds a new report from the same ten fields that CalibrationDataToSettings writes. A
        /// field added to one of the pair has to be added to the other, or it is lost on the way
        /// between report and settings.
        /// </summary>
        public static CalibrationData SettingsToCalibrationData(SelbeVioSettings s)
        {
            return new CalibrationData
            {
                UsbBootDelay = s.UsbBootDelay,
                NewTouchDelay = s.NewTouchDelay,
                SeparationThreshold = s.SeparationThreshold,
                MaximumShadow = s.MaximumShadow,
                MinimumShadow = s.MinimumShadow,
                FilterSize = s.FilterSize,
                CalibrationPeriod = s.CalibrationPeriod,
                RecoverySpeed = s.RecoverySpeed,
                FilterDepth = s.FilterDepth,
                CompilerOptions = s.CompilerOptions
            };
        }

        /// <summary>
        /// Returns at once when s is null, so d is only used when there is a target to write.
        /// </summary>
        public static void CalibrationDataToDeviceSettings(CalibrationData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.UsbBootDelay = d.UsbBootDelay;
            s.NewTouchDelay = d.NewTouchDelay;
            s.SeparationThreshold = d.SeparationThreshold;
            s.MaximumShadow = d.MaximumShadow;
            s.MinimumShadow = d.MinimumShadow;
            s.FilterSize = d.FilterSize;
            s.CalibrationPeriod = d.CalibrationPeriod;
            s.RecoverySpeed = d.RecoverySpeed;
            s.FilterDepth = d.FilterDepth;
            // DeviceSettings holds the compiler options as an int. The cast stores the enum's
            // underlying number, and DeviceSettingsToCalibrationData casts it back. A value of 3
            // is stored as 3 and returns as (CompilerState)3, whether or not 3 names a member.
            s.CompilerOptionsInteger = (int)d.CompilerOptions;
        }

        /// <summary>
        /// No null check on s; SelbeVioSettingsTest checks defaultSettings in
        /// OnEnterInitializeAsync before queuing any compare state that calls this.
        /// </summary>
        public static CalibrationData DeviceSettingsToCalibrationData(DeviceSettings s)
        {
            return new CalibrationData
            {
                UsbBootDelay = s.UsbBootDelay,
                NewTouchDelay = s.NewTouchDelay,
                SeparationThreshold = s.SeparationThreshold,
                MaximumShadow = s.MaximumShadow,
                MinimumShadow = s.MinimumShadow,
                FilterSize = s.FilterSize,
                CalibrationPeriod = s.CalibrationPeriod,
                RecoverySpeed = s.RecoverySpeed,
                FilterDepth = s.FilterDepth,
                CompilerOptions = (CompilerState)s.CompilerOptionsInteger
            };
        }

        #endregion

        #region Calibration data (extended)

        /// <summary>
        /// Nine extended calibration fields are copied as they are, with no type conversion, unlike
        /// CompilerOptions in the basic calibration group.
        /// </summary>
        public static void CalibrationDataExToSettings(CalibrationDataEx d, SelbeVioSettings s)
        {
            s.TouchRejectMaxAreaFullScreen = d.TouchRejectMaxAreaFullScreen;
            s.TouchRejectEnable = d.TouchRejectEnable;
            s.TouchRejectMinimumArea = d.TouchRejectMinimumArea;
            s.TouchRejectMaximumArea = d.TouchRejectMaximumArea;
            s.ActiveModeLedBrightness = d.ActiveModeLedBrightness;
            s.ActiveModeFrameTime = d.ActiveModeFrameTime;
            s.IdleModeTimeUntilIdle = d.IdleModeTimeUntilIdle;
            s.IdleModeLedBrightness = d.IdleModeLedBrightness;
            s.IdleModeFrameTime = d.IdleModeFrameTime;
        }

        /// <summary>
        /// Mirror of CalibrationDataExToSettings: the same nine fields are read from s into a new
        /// report.
        /// </summary>
        public static CalibrationDataEx SettingsToCalibrationDataEx(SelbeVioSettings s)
        {
            return new CalibrationDataEx
            {
                TouchRejectMaxAreaFullScreen = s.TouchRejectMaxAreaFullScreen,
                TouchRejectEnable = s.TouchRejectEnable,
                TouchRejectMinimumArea = s.TouchRejectMinimumArea,
                TouchRejectMaximumArea = s.TouchRejectMaximumArea,
                ActiveModeLedBrightness = s.ActiveModeLedBrightness,
                ActiveModeFrameTime = s.ActiveModeFrameTime,
                IdleModeTimeUntilIdle = s.IdleModeTimeUntilIdle,
                IdleModeLedBrightness = s.IdleModeLedBrightness,
                IdleModeFrameTime = s.IdleModeFrameTime
            };
        }

        /// <summary>
        /// Skipped entirely when s is null; otherwise it overwrites the nine extended fields and
        /// nothing else on s.
        /// </summary>
        public static void CalibrationDataExToDeviceSettings(CalibrationDataEx d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.TouchRejectMaxAreaFullScreen = d.TouchRejectMaxAreaFullScreen;
            s.TouchRejectEnable = d.TouchRejectEnable;
            s.TouchRejectMinimumArea = d.TouchRejectMinimumArea;
            s.TouchRejectMaximumArea = d.TouchRejectMaximumArea;
            s.ActiveModeLedBrightness = d.ActiveModeLedBrightness;
            s.ActiveModeFrameTime = d.ActiveModeFrameTime;
            s.IdleModeTimeUntilIdle = d.IdleModeTimeUntilIdle;
            s.IdleModeLedBrightness = d.IdleModeLedBrightness;
            s.IdleModeFrameTime = d.IdleModeFrameTime;
        }

        /// <summary>
        /// Supplies the default values for the extended calibration compare; s must not be null.
        /// </summary>
        public static CalibrationDataEx DeviceSettingsToCalibrationDataEx(DeviceSettings s)
        {
            return new CalibrationDataEx
            {
                TouchRejectMaxAreaFullScreen = s.TouchRejectMaxAreaFullScreen,
                TouchRejectEnable = s.TouchRejectEnable,
                TouchRejectMinimumArea = s.TouchRejectMinimumArea,
                TouchRejectMaximumArea = s.TouchRejectMaximumArea,
                ActiveModeLedBrightness = s.ActiveModeLedBrightness,
                ActiveModeFrameTime = s.ActiveModeFrameTime,
                IdleModeTimeUntilIdle = s.IdleModeTimeUntilIdle,
                IdleModeLedBrightness = s.IdleModeLedBrightness,
                IdleModeFrameTime = s.IdleModeFrameTime
            };
        }

        #endregion

        #region Power mode

        /// <summary>
        /// The report's single PowerMode value lands in CurrentPowerMode on the dashboard side; no
        /// other setting changes.
        /// </summary>
        public static void PowerModeDataToSettings(PowerModeData d, SelbeVioSettings s)
        {
            s.CurrentPowerMode = d.PowerMode;
        }

        /// <summary>
        /// Produces a report that holds only the power mode, taken from CurrentPowerMode.
        /// </summary>
        public static PowerModeData SettingsToPowerModeData(SelbeVioSettings s)
        {
            return new PowerModeData { PowerMode = s.CurrentPowerMode };
        }

        /// <summary>
        /// Follows the same null rule as the other DeviceSettings writers, written as a guarded
        /// assignment. This class has no method that builds a PowerModeData from DeviceSettings.
        /// </summary>
        public static void PowerModeDataToDeviceSettings(PowerModeData d, DeviceSettings s)
        {
            if (s != null)
                s.PowerMode = d.PowerMode;
        }

        #endregion

        #region Regions mask

        public static void RegionsMaskDataToSettings(RegionsMaskData d, SelbeVioSettings s)
        {
            // The report carries one allow flag for all regions, so every region gets the same
            // AllowedTouches: true gives All to each of the four, and false gives None.
            var allowed = d.AllowTouchInRegion ? AllowedTouches.All : AllowedTouches.None;
            s.Region1Enable = d.Region1Enable;
            s.Region2Enable = d.Region2Enable;
            s.Region3Enable = d.Region3Enable;
            s.Region4Enable = d.Region4Enable;
            // Each region mask is converted to its reactive form, while the enable flags are
            // copied as they are.
            s.Region1Mask = d.Region1.ConvertToReactiveScreenMask();
            s.Region2Mask = d.Region2.ConvertToReactiveScreenMask();
            s.Region3Mask = d.Region3.ConvertToReactiveScreenMask();
            s.Region4Mask = d.Region4.ConvertToReactiveScreenMask();
            s.Region1AllowedTouches = allowed;
            s.Region2AllowedTouches = allowed;
            s.Region3AllowedTouches = allowed;
            s.Region4AllowedTouches = allowed;
        }

        /// <summary>
        /// The device has one switch for all regions: touches are allowed in the regions when any
        /// region allows them.
        /// </summary>
        public static RegionsMaskData SettingsToRegionsMaskData(SelbeVioSettings s)
        {
            // Worked case for the any-rule: regions 1 to 3 set to None and region 4 set to any
            // other value give true. The next read then turns that into All for all four regions.
            return new RegionsMaskData
            {
                AllowTouchInRegion = new[] { s.Region1AllowedTouches, s.Region2AllowedTouches, s.Region3AllowedTouches, s.Region4AllowedTouches }
                    .Any(a => a != AllowedTouches.None),
                Region1Enable = s.Region1Enable,
                Region2Enable = s.Region2Enable,
                Region3Enable = s.Region3Enable,
                Region4Enable = s.Region4Enable,
                Region1 = s.Region1Mask.ConvertToSelbeVioScreenMask(),
                Region2 = s.Region2Mask.ConvertToSelbeVioScreenMask(),
                Region3 = s.Region3Mask.ConvertToSelbeVioScreenMask(),
                Region4 = s.Region4Mask.ConvertToSelbeVioScreenMask()
            };
        }

        /// <summary>
        /// DeviceSettings keeps the single allow flag and the report's plain mask objects, with no
        /// conversion. This class has no reverse method for this group.
        /// </summary>
        public static void RegionsMaskDataToDeviceSettings(RegionsMaskData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.AllowTouchInRegion = d.AllowTouchInRegion;
            s.Region1Enable = d.Region1Enable;
            s.Region2Enable = d.Region2Enable;
            s.Region3Enable = d.Region3Enable;
            s.Region4Enable = d.Region4Enable;
            s.Region1Mask = d.Region1;
            s.Region2Mask = d.Region2;
            s.Region3Mask = d.Region3;
            s.Region4Mask = d.Region4;
        }

        #endregion

        #region Screen mask

        /// <summary>
        /// The enable flag is copied, and the mask is converted to its reactive type and replaces
        /// the previous ScreenMask value on s.
        /// </summary>
        public static void ScreenMaskDataToSettings(ScreenMaskData d, SelbeVioSettings s)
        {
            s.ScreenMaskEnable = d.Enable;
            s.ScreenMask = d.Mask.ConvertToReactiveScreenMask();
        }

        /// <summary>
        /// Converts the reactive mask back to the device's mask type; s.ScreenMask is used without
        /// a null check.
        /// </summary>
        public static ScreenMaskData SettingsToScreenMaskData(SelbeVioSettings s)
        {
            return new ScreenMaskData { Enable = s.ScreenMaskEnable, Mask = s.ScreenMask.ConvertToSelbeVioScreenMask() };
        }

        /// <summary>
        /// Stores the report's mask object on DeviceSettings as it is; nothing happens when s is
        /// null.
        /// </summary>
        public static void ScreenMaskDataToDeviceSettings(ScreenMaskData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.ScreenMaskEnable = d.Enable;
            s.ScreenMask = d.Mask;
        }

        public static ScreenMaskData DeviceSettingsToScreenMaskData(DeviceSettings s)
        {
            // A null ScreenMask on DeviceSettings is replaced by a newly constructed ScreenMask,
            // so the report handed to the screen-mask compare never carries a null mask.
            return new ScreenMaskData { Enable = s.ScreenMaskEnable, Mask = s.ScreenMask ?? new ScreenMask() };
        }

        #endregion

        #region Stylus

        /// <summary>
        /// Six stylus and eraser fields, copied with no conversion or range checks.
        /// </summary>
        public static void StylusDataToSettings(StylusData d, SelbeVioSettings s)
        {
            s.StylusEnable = d.StylusEnable;
            s.EraserEnable = d.EraserEnable;
            s.StylusMinimumArea = d.StylusMinimumArea;
            s.StylusMaximumArea = d.StylusMaximumArea;
            s.EraserMinimumArea = d.EraserMinimumArea;
            s.EraserMaximumArea = d.EraserMaximumArea;
        }

        /// <summary>
        /// Inverse of StylusDataToSettings over the same six fields.
        /// </summary>
        public static StylusData SettingsToStylusData(SelbeVioSettings s)
        {
            return new StylusData
            {
                StylusEnable = s.StylusEnable,
                EraserEnable = s.EraserEnable,
                StylusMinimumArea = s.StylusMinimumArea,
                StylusMaximumArea = s.StylusMaximumArea,
                EraserMinimumArea = s.EraserMinimumArea,
                EraserMaximumArea = s.EraserMaximumArea
            };
        }

        /// <summary>
        /// A null s skips the copy; otherwise the six stylus and eraser fields are overwritten.
        /// </summary>
        public static void StylusDataToDeviceSettings(StylusData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.StylusEnable = d.StylusEnable;
            s.EraserEnable = d.EraserEnable;
            s.StylusMinimumArea = d.StylusMinimumArea;
            s.StylusMaximumArea = d.StylusMaximumArea;
            s.EraserMinimumArea = d.EraserMinimumArea;
            s.EraserMaximumArea = d.EraserMaximumArea;
        }

        /// <summary>
        /// Feeds the stylus compare in SelbeVioSettingsTest with the default values; s must not be
        /// null.
        /// </summary>
        public static StylusData DeviceSettingsToStylusData(DeviceSettings s)
        {
            return new StylusData
            {
                StylusEnable = s.StylusEnable,
                EraserEnable = s.EraserEnable,
                StylusMinimumArea = s.StylusMinimumArea,
                StylusMaximumArea = s.StylusMaximumArea,
                EraserMinimumArea = s.EraserMinimumArea,
                EraserMaximumArea = s.EraserMaximumArea
            };
        }

        #endregion

        #region Stylus shadows

        /// <summary>
        /// Seven fields for shadow areas, palm rejection, the up threshold and the IR frequency,
        /// copied as they are.
        /// </summary>
        public static void StylusShadowsDataToSettings(StylusShadowsData d, SelbeVioSettings s)
        {
            s.StylusShadowMinimumArea = d.StylusShadowMinimumArea;
            s.StylusShadowMaximumArea = d.StylusShadowMaximumArea;
            s.EraserShadowMinimumArea = d.EraserShadowMinimumArea;
            s.EraserShadowMaximumArea = d.EraserShadowMaximumArea;
            s.StylusPalmRejectionRadius = d.StylusPalmRejectionRadius;
            s.StylusUpThreshold = d.StylusUpThreshold;
            s.IRFrequency = d.IRFrequency;
        }

        /// <summary>
        /// Builds the stylus shadows report from the same seven fields.
        /// </summary>
        public static StylusShadowsData SettingsToStylusShadowsData(SelbeVioSettings s)
        {
            return new StylusShadowsData
            {
                StylusShadowMinimumArea = s.StylusShadowMinimumArea,
                StylusShadowMaximumArea = s.StylusShadowMaximumArea,
                EraserShadowMinimumArea = s.EraserShadowMinimumArea,
                EraserShadowMaximumArea = s.EraserShadowMaximumArea,
                StylusPalmRejectionRadius = s.StylusPalmRejectionRadius,
                StylusUpThreshold = s.StylusUpThreshold,
                IRFrequency = s.IRFrequency
            };
        }

        /// <summary>
        /// A null s skips the copy, as in every DeviceSettings writer here.
        /// </summary>
        public static void StylusShadowsDataToDeviceSettings(StylusShadowsData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.StylusShadowMinimumArea = d.StylusShadowMinimumArea;
            s.StylusShadowMaximumArea = d.StylusShadowMaximumArea;
            s.EraserShadowMinimumArea = d.EraserShadowMinimumArea;
            s.EraserShadowMaximumArea = d.EraserShadowMaximumArea;
            s.StylusPalmRejectionRadius = d.StylusPalmRejectionRadius;
            s.StylusUpThreshold = d.StylusUpThreshold;
            s.IRFrequency = d.IRFrequency;
        }

        /// <summary>
        /// Source of the default stylus shadows report for the test's compare; there is no null
        /// check on s.
        /// </summary>
        public static StylusShadowsData DeviceSettingsToStylusShadowsData(DeviceSettings s)
        {
            return new StylusShadowsData
            {
                StylusShadowMinimumArea = s.StylusShadowMinimumArea,
                StylusShadowMaximumArea = s.StylusShadowMaximumArea,
                EraserShadowMinimumArea = s.EraserShadowMinimumArea,
                EraserShadowMaximumArea = s.EraserShadowMaximumArea,
                StylusPalmRejectionRadius = s.StylusPalmRejectionRadius,
                StylusUpThreshold = s.StylusUpThreshold,
                IRFrequency = s.IRFrequency
            };
        }

        #endregion

        #region Touch modes

        /// <summary>
        /// Twelve touch mode fields cover hover, mouse behaviour and the touch data and pipe
        /// switches, all copied with no conversion.
        /// </summary>
        public static void TouchModesDataToSettings(TouchModesData d, SelbeVioSettings s)
        {
            s.HoverThreshold = d.HoverThreshold;
            s.MouseDataEnable = d.MouseDataEnable;
            s.MouseDeadband = d.MouseDeadband;
            s.MouseMode = d.MouseMode;
            s.MouseMoveTrackModeEnable = d.MouseMoveTrackModeEnable;
            s.MousePipeEnable = d.MousePipeEnable;
            s.MouseRightClickEnable = d.MouseRightClickEnable;
            s.MouseRightClickSensitivity = d.MouseRightClickSensitivity;
            s.SelbeVioTouchDataEnable = d.SelbeVioTouchDataEnable;
            s.SelbeVioTouchPipeEnable = d.SelbeVioTouchPipeEnable;
            s.WindowsTouchDataEnable = d.WindowsTouchDataEnable;
            s.WindowsTouchPipeEnable = d.WindowsTouchPipeEnable;
        }

        /// <summary>
        /// The same twelve fields in the opposite direction; keep the two lists in step when a
        /// field is added.
        /// </summary>
        public static TouchModesData SettingsToTouchModesData(SelbeVioSettings s)
        {
            return new TouchModesData
            {
                HoverThreshold = s.HoverThreshold,
                MouseDataEnable = s.MouseDataEnable,
                MouseDeadband = s.MouseDeadband,
                MouseMode = s.MouseMode,
                MouseMoveTrackModeEnable = s.MouseMoveTrackModeEnable,
                MousePipeEnable = s.MousePipeEnable,
                MouseRightClickEnable = s.MouseRightClickEnable,
                MouseRightClickSensitivity = s.MouseRightClickSensitivity,
                SelbeVioTouchDataEnable = s.SelbeVioTouchDataEnable,
                SelbeVioTouchPipeEnable = s.SelbeVioTouchPipeEnable,
                WindowsTouchDataEnable = s.WindowsTouchDataEnable,
                WindowsTouchPipeEnable = s.WindowsTouchPipeEnable
            };
        }

        /// <summary>
        /// Returns early on a null s; otherwise it writes all twelve touch mode fields.
        /// </summary>
        public static void TouchModesDataToDeviceSettings(TouchModesData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.HoverThreshold = d.HoverThreshold;
            s.MouseDataEnable = d.MouseDataEnable;
            s.MouseDeadband = d.MouseDeadband;
            s.MouseMode = d.MouseMode;
            s.MouseMoveTrackModeEnable = d.MouseMoveTrackModeEnable;
            s.MousePipeEnable = d.MousePipeEnable;
            s.MouseRightClickEnable = d.MouseRightClickEnable;
            s.MouseRightClickSensitivity = d.MouseRightClickSensitivity;
            s.SelbeVioTouchDataEnable = d.SelbeVioTouchDataEnable;
            s.SelbeVioTouchPipeEnable = d.SelbeVioTouchPipeEnable;
            s.WindowsTouchDataEnable = d.WindowsTouchDataEnable;
            s.WindowsTouchPipeEnable = d.WindowsTouchPipeEnable;
        }

        /// <summary>
        /// Provides the default touch modes report for the compare; s must not be null.
        /// </summary>
        public static TouchModesData DeviceSettingsToTouchModesData(DeviceSettings s)
        {
            return new TouchModesData
            {
                HoverThreshold = s.HoverThreshold,
                MouseDataEnable = s.MouseDataEnable,
                MouseDeadband = s.MouseDeadband,
                MouseMode = s.MouseMode,
                MouseMoveTrackModeEnable = s.MouseMoveTrackModeEnable,
                MousePipeEnable = s.MousePipeEnable,
                MouseRightClickEnable = s.MouseRightClickEnable,
                MouseRightClickSensitivity = s.MouseRightClickSensitivity,
                SelbeVioTouchDataEnable = s.SelbeVioTouchDataEnable,
                SelbeVioTouchPipeEnable = s.SelbeVioTouchPipeEnable,
                WindowsTouchDataEnable = s.WindowsTouchDataEnable,
                WindowsTouchPipeEnable = s.WindowsTouchPipeEnable
            };
        }

        #endregion

        #region Touch transform

        /// <summary>
        /// Replaces s.AltTransform and s.Transform with new objects instead of updating the
        /// existing ones. The four position gains and offsets are cast to float for the reactive
        /// type.
        /// </summary>
        public static void TouchTransformDataToSettings(TouchTransformData d, SelbeVioSettings s)
        {
            s.TransformMode = d.TransformMode;
            s.MacTransformEnable = d.MacTransformEnable;
            s.ScreenOrientation = d.ScreenOrientation;
            s.AltTransform = new ReactiveAltTransform((float)d.TouchPositionOffsetX, (float)d.TouchPositionOffsetY, (float)d.TouchPositionGainX, (float)d.TouchPositionGainY);
            // The nine elements are copied row by row, each Mrc going to the same Mrc.
            s.Transform = new ReactiveMatrix
            {
                M11 = d.M11, M12 = d.M12, M13 = d.M13,
                M21 = d.M21, M22 = d.M22, M23 = d.M23,
                M31 = d.M31, M32 = d.M32, M33 = d.M33
            };
        }

        /// <summary>
        /// Reads s.AltTransform and s.Transform without checks, so both must be set, as
        /// TouchTransformDataToSettings leaves them.
        /// </summary>
        public static TouchTransformData SettingsToTouchTransformData(SelbeVioSettings s)
        {
            return new TouchTransformData
            {
                TransformMode = s.TransformMode,
                MacTransformEnable = s.MacTransformEnable,
                ScreenOrientation = s.ScreenOrientation,
                TouchPositionGainX = s.AltTransform.GainX,
                TouchPositionGainY = s.AltTransform.GainY,
                TouchPositionOffsetX = s.AltTransform.OffsetX,
                TouchPositionOffsetY = s.AltTransform.OffsetY,
                M11 = s.Transform.M11, M12 = s.Transform.M12, M13 = s.Transform.M13,
                M21 = s.Transform.M21, M22 = s.Transform.M22, M23 = s.Transform.M23,
                M31 = s.Transform.M31, M32 = s.Transform.M32, M33 = s.Transform.M33
            };
        }

        /// <summary>
        /// Also replaces both transform objects with new ones, but makes no float cast on this
        /// side. This class has no reverse method for this group.
        /// </summary>
        public static void TouchTransformDataToDeviceSettings(TouchTransformData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.TransformMode = d.TransformMode;
            s.MacTransformEnable = d.MacTransformEnable;
            s.ScreenOrientation = d.ScreenOrientation;
            s.AltTransform = new AltTransform { GainX = d.TouchPositionGainX, GainY = d.TouchPositionGainY, OffsetX = d.TouchPositionOffsetX, OffsetY = d.TouchPositionOffsetY };
            s.Transform = new TransformMatrix
            {
                M11 = d.M11, M12 = d.M12, M13 = d.M13,
                M21 = d.M21, M22 = d.M22, M23 = d.M23,
                M31 = d.M31, M32 = d.M32, M33 = d.M33
            };
        }

        #endregion

        #region Water report

        /// <summary>
        /// Four water rejection fields, copied as they are.
        /// </summary>
        public static void WaterReportDataToSettings(WaterReportData d, SelbeVioSettings s)
        {
            s.WaterRejectMode = d.WaterRejectMode;
            s.WaterRejectAmount = d.WaterRejectAmount;
            s.WaterShadowMinimumArea = d.WaterShadowMinimumArea;
            s.WaterShadowMaximumArea = d.WaterShadowMaximumArea;
        }

        /// <summary>
        /// Builds the water report from the same four fields.
        /// </summary>
        public static WaterReportData SettingsToWaterReportData(SelbeVioSettings s)
        {
            return new WaterReportData
            {
                WaterRejectMode = s.WaterRejectMode,
                WaterRejectAmount = s.WaterRejectAmount,
                WaterShadowMinimumArea = s.WaterShadowMinimumArea,
                WaterShadowMaximumArea = s.WaterShadowMaximumArea
            };
        }

        /// <summary>
        /// A null s skips the copy.
        /// </summary>
        public static void WaterReportDataToDeviceSettings(WaterReportData d, DeviceSettings s)
        {
            if (s == null)
                return;

            s.WaterRejectMode = d.WaterRejectMode;
            s.WaterRejectAmount = d.WaterRejectAmount;
            s.WaterShadowMinimumArea = d.WaterShadowMinimumArea;
            s.WaterShadowMaximumArea = d.WaterShadowMaximumArea;
        }

        /// <summary>
        /// Supplies the default water report for the test's compare; s must not be null.
        /// </summary>
        public static WaterReportData DeviceSettingsToWaterReportData(DeviceSettings s)
        {
            return new WaterReportData
            {
                WaterRejectMode = s.WaterRejectMode,
                WaterRejectAmount = s.WaterRejectAmount,
                WaterShadowMinimumArea = s.WaterShadowMinimumArea,
                WaterShadowMaximumArea = s.WaterShadowMaximumArea
            };
        }

        #endregion

        #region Auxiliary ports and virtual buttons

        /// <summary>
        /// Port 1 is the RS232 port, port 2 the TTL one.
        /// </summary>
        public static void AuxiliaryPortDataToSettings(AuxiliaryPortData d, SelbeVioSettings s)
        {
            // A port or GPIO pin that the report leaves null keeps its current value on s. Only
            // EnableGpio is written unconditionally.
            if (d.Port1 != null)
                s.PortRS232 = d.Port1.ConvertToReactiveAuxiliaryPort();
            if (d.Port2 != null)
                s.PortTTL = d.Port2.ConvertToReactiveAuxiliaryPort();
            s.EnableGpio = d.GpioEnable;
            if (d.GpioRx != null)
                s.GpioRx = d.GpioRx.ConvertToReactiveGpioPort();
            if (d.GpioTx != null)
                s.GpioTx = d.GpioTx.ConvertToReactiveGpioPort();
            if (d.GpioSel != null)
                s.GpioSel = d.GpioSel.ConvertToReactiveGpioPort();
        }

        /// <summary>
        /// Unlike the reading direction, there are no null checks here: each of the five reactive
        /// objects on s goes straight to its conversion extension method.
        /// </summary>
        public static AuxiliaryPortData SettingsToAuxiliaryPortData(SelbeVioSettings s)
        {
            return new AuxiliaryPortData
            {
                Port1 = s.PortRS232.ConvertToAuxiliaryPort(),
                Port2 = s.PortTTL.ConvertToAuxiliaryPort(),
                GpioEnable = s.EnableGpio,
                GpioRx = s.GpioRx.ConvertToGpioPort(),
                GpioTx = s.GpioTx.ConvertToGpioPort(),
                GpioSel = s.GpioSel.ConvertToGpioPort()
            };
        }

        /// <summary>
        /// The buttons read, by Id; buttons the device did not send keep their settings.
        /// </summary>
        public static void VirtualButtonDataToSettings(IEnumerable<VirtualButtonData> buttons, SelbeVioSettings s)
        {
            foreach (var data in buttons)
            {
                // Converted first, so the Id is compared in the same form as the buttons already
                // in the list.
                var read = data.ConvertToReactiveVirtualButton();
                // Matches by Id, and FirstOrDefault picks the first of any duplicates. A read
                // button with no match is skipped, and an empty sequence changes nothing.
                var button = s.VirtualButtonList.Buttons.FirstOrDefault(b => b.Id == read.Id);
                if (button == null)
                    continue;

                // Only these four properties change. The existing button object stays in the list
                // and keeps its Id and any other properties.
                button.ButtonEnabled = read.ButtonEnabled;
                button.Type = read.Type;
                button.ButtonMask = read.ButtonMask;
                button.Control = read.Control;
            }
        }

        #endregion
    }
}
