using System;
using System.Collections.Generic;

namespace SelbeVio.Models
{
    /// <summary>
    /// A rectangle of the screen given by its edges in percent of the screen (0 to 100).
    /// </summary>
    public class ScreenMask
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public ScreenMask Clone()
        {
            return (ScreenMask)MemberwiseClone();
        }
    }

    /// <summary>
    /// The 3x3 touch transform matrix as a settings file stores it.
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

    /// <summary>
    /// Gain and offset of the touch position transform (the alternative to a full matrix).
    /// </summary>
    public class AltTransform
    {
        public double GainX { get; set; } = 1.0;
        public double GainY { get; set; } = 1.0;
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }

    /// <summary>
    /// A peek or poke of device memory: the address, the word count minus one, and the words as
    /// four bytes each.
    /// </summary>
    public class PeekPokeMemoryData
    {
        public UInt32 Address { get; set; }
        public byte MemoryByteListSize { get; set; }
        public List<byte[]> MemoryByteList { get; set; } = new List<byte[]>();
    }
}

namespace SelbeVio
{
    using SelbeVio.Models;

    /// <summary>
    /// The kind of sensor data a clear or playback output report addresses; DataTypeMix plays
    /// back raw and delta data together.
    /// </summary>
    public enum SensorControlMode : byte
    {
        None = 0,
        Raw = 1,
        Delta = 2,
        Percent = 3,
        DataTypeMix = 4,
    }

    public class PowerModeData
    {
        public DevicePowerMode PowerMode { get; set; }
    }

    public class ScreenMaskData
    {
        public bool Enable { get; set; }
        public ScreenMask Mask { get; set; } = new ScreenMask();
    }

    /// <summary>
    /// Four regions of the screen in which touches are rejected (or, with AllowTouchInRegion,
    /// the only places touches are accepted).
    /// </summary>
    public class RegionsMaskData
    {
        public bool AllowTouchInRegion { get; set; }
        public bool Region1Enable { get; set; }
        public bool Region2Enable { get; set; }
        public bool Region3Enable { get; set; }
        public bool Region4Enable { get; set; }
        public ScreenMask Region1 { get; set; } = new ScreenMask();
        public ScreenMask Region2 { get; set; } = new ScreenMask();
        public ScreenMask Region3 { get; set; } = new ScreenMask();
        public ScreenMask Region4 { get; set; } = new ScreenMask();
    }

    public class StylusData
    {
        public bool StylusEnable { get; set; }
        public ushort StylusMinimumArea { get; set; }
        public ushort StylusMaximumArea { get; set; }
        public ushort EraserMinimumArea { get; set; }
        public ushort EraserMaximumArea { get; set; }
        public bool EraserEnable { get; set; }
    }

    public class StylusShadowsData
    {
        public ushort StylusShadowMinimumArea { get; set; }
        public ushort StylusShadowMaximumArea { get; set; }
        public ushort EraserShadowMinimumArea { get; set; }
        public ushort EraserShadowMaximumArea { get; set; }
        public ushort StylusPalmRejectionRadius { get; set; }
        public byte StylusUpThreshold { get; set; }
        public byte IRFrequency { get; set; }
    }

    public class TouchModesData
    {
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
    }

    /// <summary>
    /// The touch position transform: either gain and offset (TransformMode true) or a 3x3 matrix,
    /// plus the Mac transform switch and the screen orientation.
    /// </summary>
    public class TouchTransformData
    {
        public bool TransformMode { get; set; }
        public bool MacTransformEnable { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public double TouchPositionGainX { get; set; } = 1.0;
        public double TouchPositionGainY { get; set; } = 1.0;
        public double TouchPositionOffsetX { get; set; }
        public double TouchPositionOffsetY { get; set; }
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

    /// <summary>
    /// A response a sensor bar passed through the device (ComStatus setup report).
    /// </summary>
    public class ResponseData
    {
        public ComPassThroughPacketType Type { get; set; }
        public byte Length { get; set; }
        public List<byte> Payload { get; set; } = new List<byte>();
    }

    /// <summary>
    /// Status of the sensor bars as an RS103 host reads it: one row of values per sensor bar.
    /// </summary>
    public class RS103Info
    {
        public RS103Info(int sensorBars, int valuesPerSensorBar)
        {
            Values = new List<List<int>>();
            for (int i = 0; i < sensorBars; i++)
            {
                Values.Add(new List<int>(new int[valuesPerSensorBar]));
            }
        }

        public long Tick { get; set; }
        public List<List<int>> Values { get; private set; }
    }
}
