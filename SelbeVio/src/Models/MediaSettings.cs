using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelbeVio.Models
{
    public enum VisibilityUsage
    {
        None,
        Always,
        Individual,
        Loaded,
    }

    /// <summary>
    /// How an LED bar runs: the LED numbering direction around the frame, or a bar's placement.
    /// </summary>
    public enum LedBarOrientation
    {
        Clockwise,
        CounterClockwise,
        Horizontal,
        Vertical,
        FrontTopLeft,
    }

    /// <summary>
    /// The sensor bars behind the master: how many and which firmware version they run.
    /// </summary>
    [Serializable]
    public class SlavesSettings
    {
        public int SlavesNumber { get; set; }
        public SelbeVioVersion VersionNumber { get; set; } = new SelbeVioVersion();

        public SlavesSettings Clone()
        {
            return new SlavesSettings() { SlavesNumber = SlavesNumber, VersionNumber = VersionNumber?.Clone() };
        }
    }

    /// <summary>
    /// One target of the tap test, as fractions of the screen.
    /// </summary>
    [Serializable]
    public class TapTestDot
    {
        [XmlAttribute]
        public double X { get; set; }
        [XmlAttribute]
        public double Y { get; set; }
        [XmlAttribute]
        public double Width { get; set; }
        [XmlAttribute]
        public double Height { get; set; }
        // Millimetres on the frame; used instead of X, Y, Width and Height when both sizes are set.
        [XmlAttribute]
        public double PhysicalX { get; set; }
        [XmlAttribute]
        public double PhysicalY { get; set; }
        [XmlAttribute]
        public double PhysicalWidth { get; set; }
        [XmlAttribute]
        public double PhysicalHeight { get; set; }
    }

    [Serializable]
    public class TapTestSettings
    {
        public int TestTimeout { get; set; }
        public List<TapTestDot> Dots { get; set; } = new List<TapTestDot>();
    }

    /// <summary>
    /// Draw test limits: how far a drawn line may stray from the target, and the time allowed.
    /// </summary>
    [Serializable]
    public class DrawTestSettings
    {
        public int TestTimeout { get; set; }
        public double Tolerance { get; set; }
        public int Lines { get; set; }
        // The drawn path in pixels, or in millimetres where the physical size is not -1, and the
        // filler in millimetres (-1: none).
        public double Width { get; set; } = 800;
        public double Height { get; set; } = 800;
        public double PhysicalWidth { get; set; } = -1;
        public double PhysicalHeight { get; set; } = -1;
        public double FillerWidth { get; set; } = -1;
        public double FillerHeight { get; set; } = -1;

        public DrawTestSettings Clone()
        {
            return (DrawTestSettings)MemberwiseClone();
        }
    }

    /// <summary>
    /// A named set of settings a device model offers besides its defaults.
    /// </summary>
    [Serializable]
    public class DeviceProfile
    {
        [XmlAttribute]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The profile's settings; none means the device settings themselves (the Default
        /// profile).
        /// </summary>
        public DeviceSettings Settings { get; set; }
    }

    /// <summary>
    /// The settings of a device: what a device model ships with (its media file, with the test
    /// limits and profiles) and what a settings file saves and loads. Element names are those of
    /// the settings files.
    /// </summary>
    [Serializable]
    [XmlRoot("DeviceSettings")]
    public partial class DeviceSettings
    {
        public string VersionNumber { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public int TestTimeout { get; set; }
        public double LedThresholdMin { get; set; }
        public int LedThresholdMinCap { get; set; }
        public double LedThresholdMax { get; set; }
        public int LedThresholdMaxCap { get; set; }
        public LedBarOrientation LEDOrientation { get; set; }
        public VisibilityUsage VisibilityUsage { get; set; }
        public SlavesSettings Slaves { get; set; }
        public DrawTestSettings DrawTestConfig { get; set; }
        [XmlArrayItem("Dot")]
        public List<TapTestDot> TapTestConfig { get; set; }
        public List<DeviceProfile> Profiles { get; set; }

        [XmlElement("TouchRejectMaxArea")] public ushort TouchRejectMaximumArea { get; set; }
        [XmlElement("TouchRejectMinArea")] public ushort TouchRejectMinimumArea { get; set; }
        public ScreenMask ScreenMask { get; set; } = new ScreenMask();
        [XmlElement("RegionEnabled1")] public bool Region1Enable { get; set; }
        [XmlElement("RegionEnabled2")] public bool Region2Enable { get; set; }
        [XmlElement("RegionEnabled3")] public bool Region3Enable { get; set; }
        [XmlElement("RegionEnabled4")] public bool Region4Enable { get; set; }
        public ScreenMask Region1Mask { get; set; } = new ScreenMask();
        public ScreenMask Region2Mask { get; set; } = new ScreenMask();
        public ScreenMask Region3Mask { get; set; } = new ScreenMask();
        public ScreenMask Region4Mask { get; set; } = new ScreenMask();
        public ushort IdleModeFrameTime { get; set; }
        public byte IdleModeLedBrightness { get; set; }
        public ushort IdleModeTimeUntilIdle { get; set; }
        public byte ActiveModeFrameTime { get; set; }
        public byte ActiveModeLedBrightness { get; set; }
        [XmlElement("TouchWindowsEnableData")] public bool WindowsTouchDataEnable { get; set; }
        [XmlElement("TouchWindowsEnablePipe")] public bool WindowsTouchPipeEnable { get; set; }
        [XmlElement("TouchTelreroEnableData")] public bool SelbeVioTouchDataEnable { get; set; }
        [XmlElement("TouchTelreroEnablePipe")] public bool SelbeVioTouchPipeEnable { get; set; }
        [XmlElement("MouseEnableData")] public bool MouseDataEnable { get; set; }
        [XmlElement("MouseEnablePipe")] public bool MousePipeEnable { get; set; }
        [XmlElement("MouseMoveTrackMode")] public bool MouseMoveTrackModeEnable { get; set; }
        [XmlElement("SelectedTouchTransformMode")] public bool TransformMode { get; set; }
        [XmlElement("TouchMacTransformEnable")] public bool MacTransformEnable { get; set; }
        public TransformMatrix Transform { get; set; } = new TransformMatrix();
        public AltTransform AltTransform { get; set; } = new AltTransform();
        [XmlElement("StylusEnabled")] public bool StylusEnable { get; set; }
        [XmlElement("StylusMaxArea")] public ushort StylusMaximumArea { get; set; }
        [XmlElement("StylusMinArea")] public ushort StylusMinimumArea { get; set; }
        [XmlElement("EraserEnabled")] public bool EraserEnable { get; set; }
        [XmlElement("EraserMaxArea")] public ushort EraserMaximumArea { get; set; }
        [XmlElement("EraserMinArea")] public ushort EraserMinimumArea { get; set; }
        [XmlElement("StylusShadowMaxArea")] public ushort StylusShadowMaximumArea { get; set; }
        [XmlElement("StylusShadowMinArea")] public ushort StylusShadowMinimumArea { get; set; }
        [XmlElement("EraserShadowMaxArea")] public ushort EraserShadowMaximumArea { get; set; }
        [XmlElement("EraserShadowMinArea")] public ushort EraserShadowMinimumArea { get; set; }
        [XmlElement("WaterShadowMaxArea")] public ushort WaterShadowMaximumArea { get; set; }
        [XmlElement("WaterShadowMinArea")] public ushort WaterShadowMinimumArea { get; set; }
        public AuxiliaryPortData PortData { get; set; }
        public List<VirtualButtonData> VirtualButtonDataList { get; set; }

        /// <summary>
        /// The settings a profile applies: its own, or these settings for a profile without
        /// any (the Default profile).
        /// </summary>
        public DeviceSettings GetProfileSettings(DeviceProfile profile)
        {
            return profile?.Settings ?? this;
        }

        /// <summary>
        /// A copy of every setting (the DeviceSettings part of a derived object too); lists and
        /// masks are new objects.
        /// </summary>
        public DeviceSettings CloneSettings()
        {
            var copy = new DeviceSettings();
            foreach (var property in typeof(DeviceSettings).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(copy, property.GetValue(this));
            }
            copy.Slaves = Slaves?.Clone();
            copy.DrawTestConfig = DrawTestConfig?.Clone();
            copy.TapTestConfig = TapTestConfig?.ToList();
            copy.Profiles = Profiles?.ToList();
            copy.ScreenMask = ScreenMask?.Clone();
            copy.Region1Mask = Region1Mask?.Clone();
            copy.Region2Mask = Region2Mask?.Clone();
            copy.Region3Mask = Region3Mask?.Clone();
            copy.Region4Mask = Region4Mask?.Clone();
            copy.VirtualButtonDataList = VirtualButtonDataList?.ToList();
            return copy;
        }
    }

    /// <summary>
    /// A device model's media configuration: the screen size, the sensor bars with their cameras
    /// and the LED values (and limits) each camera is expected to see.
    /// </summary>
    [Serializable]
    [XmlRoot("DeviceSettings")]
    public class DeviceMediaConfiguration
    {
        [XmlIgnore]
        public SelbeVioVersion Version { get; set; } = new SelbeVioVersion();

        /// <summary>
        /// The device model (product name) the configuration is for.
        /// </summary>
        public string Type { get; set; } = string.Empty;
        public string Serial { get; set; } = string.Empty;

        /// <summary>
        /// When the LED values were taken (exported configurations).
        /// </summary>
        public string LedRefreshTime { get; set; } = string.Empty;
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public int CamerasPerSensorBar { get; set; }
        public int VerticalLeds { get; set; }
        public int HorizontalLeds { get; set; }
        public int CornerLeds { get; set; }
        public bool HasLimitFile { get; set; } = true;
        public LedBarOrientation LEDOrientation { get; set; }
        public VisibilityUsage VisibilityUsage { get; set; }

        [XmlElement("SensorBar")]
        public List<SensorBar> SensorBars { get; set; } = new List<SensorBar>();

        /// <summary>
        /// The camera with this id on any sensor bar, or null.
        /// </summary>
        public Camera GetCameraById(int id)
        {
            foreach (var sensorBar in SensorBars)
            {
                var camera = sensorBar.GetCameraById(id);
                if (camera != null)
                {
                    return camera;
                }
            }
            return null;
        }
    }
}

namespace SelbeVio.Models.Legacy
{
    /// <summary>
    /// The device settings file as older media and settings files store it
    /// (&lt;device&gt;_config.xml): the same settings, with the masks, transforms and mode settings
    /// as the flat elements of that format, which read into and write from the structured ones.
    /// Clone gives the DeviceSettings the program works with.
    /// </summary>
    [Serializable]
    [XmlRoot("DeviceSettings")]
    public class OldDeviceSettings : DeviceSettings
    {
        public double TopMask { get => ScreenMask.Top; set => ScreenMask.Top = value; }
        public double LeftMask { get => ScreenMask.Left; set => ScreenMask.Left = value; }
        public double RightMask { get => ScreenMask.Right; set => ScreenMask.Right = value; }
        public double BottomMask { get => ScreenMask.Bottom; set => ScreenMask.Bottom = value; }
        public double RegionMaskTop1 { get => Region1Mask.Top; set => Region1Mask.Top = value; }
        public double RegionMaskLeft1 { get => Region1Mask.Left; set => Region1Mask.Left = value; }
        public double RegionMaskBottom1 { get => Region1Mask.Bottom; set => Region1Mask.Bottom = value; }
        public double RegionMaskRight1 { get => Region1Mask.Right; set => Region1Mask.Right = value; }
        public double RegionMaskTop2 { get => Region2Mask.Top; set => Region2Mask.Top = value; }
        public double RegionMaskLeft2 { get => Region2Mask.Left; set => Region2Mask.Left = value; }
        public double RegionMaskBottom2 { get => Region2Mask.Bottom; set => Region2Mask.Bottom = value; }
        public double RegionMaskRight2 { get => Region2Mask.Right; set => Region2Mask.Right = value; }
        public double RegionMaskTop3 { get => Region3Mask.Top; set => Region3Mask.Top = value; }
        public double RegionMaskLeft3 { get => Region3Mask.Left; set => Region3Mask.Left = value; }
        public double RegionMaskBottom3 { get => Region3Mask.Bottom; set => Region3Mask.Bottom = value; }
        public double RegionMaskRight3 { get => Region3Mask.Right; set => Region3Mask.Right = value; }
        public double RegionMaskTop4 { get => Region4Mask.Top; set => Region4Mask.Top = value; }
        public double RegionMaskLeft4 { get => Region4Mask.Left; set => Region4Mask.Left = value; }
        public double RegionMaskBottom4 { get => Region4Mask.Bottom; set => Region4Mask.Bottom = value; }
        public double RegionMaskRight4 { get => Region4Mask.Right; set => Region4Mask.Right = value; }
        public byte IdleModeBrightness { get => IdleModeLedBrightness; set => IdleModeLedBrightness = value; }
        public ushort IdleModeIdleTime { get => IdleModeTimeUntilIdle; set => IdleModeTimeUntilIdle = value; }
        public byte ActiveModeBrightness { get => ActiveModeLedBrightness; set => ActiveModeLedBrightness = value; }
        public double TouchTransformM11 { get => Transform.M11; set => Transform.M11 = value; }
        public double TouchTransformM12 { get => Transform.M12; set => Transform.M12 = value; }
        public double TouchTransformM13 { get => Transform.M13; set => Transform.M13 = value; }
        public double TouchTransformM21 { get => Transform.M21; set => Transform.M21 = value; }
        public double TouchTransformM22 { get => Transform.M22; set => Transform.M22 = value; }
        public double TouchTransformM23 { get => Transform.M23; set => Transform.M23 = value; }
        public double TouchTransformM31 { get => Transform.M31; set => Transform.M31 = value; }
        public double TouchTransformM32 { get => Transform.M32; set => Transform.M32 = value; }
        public double TouchTransformM33 { get => Transform.M33; set => Transform.M33 = value; }
        public double TouchPositionGainX { get => AltTransform.GainX; set => AltTransform.GainX = value; }
        public double TouchPositionGainY { get => AltTransform.GainY; set => AltTransform.GainY = value; }
        public double TouchPositionOffsetX { get => AltTransform.OffsetX; set => AltTransform.OffsetX = value; }
        public double TouchPositionOffsetY { get => AltTransform.OffsetY; set => AltTransform.OffsetY = value; }

        public DeviceSettings Clone()
        {
            return CloneSettings();
        }
    }
}
