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

    public enum LedBarOrientation
    {
        Clockwise,
        CounterClockwise,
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

        public DrawTestSettings Clone()
        {
            return (DrawTestSettings)MemberwiseClone();
        }
    }

    /// <summary>
    /// The settings a device model ships with (its media file), as the program uses them.
    /// </summary>
    [Serializable]
    [XmlRoot("DeviceSettings")]
    public class DeviceSettings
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
        public List<TapTestDot> TapTestConfig { get; set; }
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
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public int CamerasPerSensorBar { get; set; }
        public bool HasLimitFile { get; set; } = true;
        public LedBarOrientation LEDOrientation { get; set; }
        public VisibilityUsage VisibilityUsage { get; set; }

        [XmlElement("SensorBar")]
        public List<SensorBar> SensorBars { get; set; } = new List<SensorBar>();
    }
}

namespace SelbeVio.Models.Legacy
{
    /// <summary>
    /// The device settings file as older media store it (&lt;device&gt;_config.xml); Clone gives
    /// the DeviceSettings the program works with.
    /// </summary>
    [Serializable]
    [XmlRoot("DeviceSettings")]
    public class OldDeviceSettings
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

        public DeviceSettings Clone()
        {
            return new DeviceSettings()
            {
                VersionNumber = VersionNumber,
                ScreenWidth = ScreenWidth,
                ScreenHeight = ScreenHeight,
                TestTimeout = TestTimeout,
                LedThresholdMin = LedThresholdMin,
                LedThresholdMinCap = LedThresholdMinCap,
                LedThresholdMax = LedThresholdMax,
                LedThresholdMaxCap = LedThresholdMaxCap,
                LEDOrientation = LEDOrientation,
                VisibilityUsage = VisibilityUsage,
                Slaves = Slaves?.Clone(),
                DrawTestConfig = DrawTestConfig?.Clone(),
                TapTestConfig = TapTestConfig?.ToList(),
            };
        }
    }
}
