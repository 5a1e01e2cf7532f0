/*
 * Builds and parses the byte layouts for device settings that are read with a sub-id feature
 * request and written as acknowledged feature reports. Each setting pairs a request class, which
 * fixes the report id and a default retry count of 10, with a handler that plugs its field order
 * into one of two generic bases. The read base writes a query of three enum values, then on reply
 * skips the optional prefix, checks the report id and hands the reader to ParseFields. The write
 * base writes the prefix and the id, then hands the writer to WriteFields. Each ParseFields here
 * consumes fields in the order the matching WriteFields emits them, so the two must change
 * together.
 */
using System;
using System.Threading;
using SelbeVio.Models;
using SelbeVio.Utils;

namespace SelbeVio
{
    /// <summary>
    /// The settings blocks read with a sub-id request and written with an acknowledged feature
    /// report: power mode, screen mask, regions mask, stylus, stylus shadows, touch modes and the
    /// touch transform read, plus the extended calibration write. Each read asks with
    /// Output, SubID, report id and parses the reply (Output prefix only on sub-id devices, then
    /// the report id and the fields); each write sends the same fields in the same order.
    /// </summary>
    internal static class SettingsLayout
    {
        /// <summary>
        /// Emits the four edges as UInt16 values in left, top, right, bottom order, each converted
        /// by MaskUtils.ScreenMaskToData; ReadMask consumes them in that same order, so reordering
        /// either method alone swaps edges on a round trip.
        /// </summary>
        public static void WriteMask(ref DataBufferWriter writer, ScreenMask mask)
        {
            writer.WriteUInt16(MaskUtils.ScreenMaskToData(mask.Left));
            writer.WriteUInt16(MaskUtils.ScreenMaskToData(mask.Top));
            writer.WriteUInt16(MaskUtils.ScreenMaskToData(mask.Right));
            writer.WriteUInt16(MaskUtils.ScreenMaskToData(mask.Bottom));
        }

        /// <summary>
        /// C# evaluates object initializers in source order, so the four reads happen left, top,
        /// right, bottom, matching the order WriteMask writes.
        /// </summary>
        public static ScreenMask ReadMask(ref DataBufferReader reader)
        {
            return new ScreenMask()
            {
                Left = MaskUtils.DataToScreenMask(reader.ReadUInt16()),
                Top = MaskUtils.DataToScreenMask(reader.ReadUInt16()),
                Right = MaskUtils.DataToScreenMask(reader.ReadUInt16()),
                Bottom = MaskUtils.DataToScreenMask(reader.ReadUInt16()),
            };
        }
    }

    /// <summary>
    /// Shared request and reply framing for the settings reads.
    /// </summary>
    abstract class ReadSettingsRequestHandler<TReturn, TRequest> : ReadSubIdFeatureReportRequestHandler<TReturn, TRequest> where TRequest : ReadSubIdFeatureReportRequest<TReturn>
    {
        /// <summary>
        /// reportId is the input report the reply must carry; getReportSupport is the capability
        /// selector handed to the base for its support check.
        /// </summary>
        protected ReadSettingsRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport, InFeatureReport reportId)
            : base(q, getReportSupport, reportId)
        {
        }

        public override bool FormatWriteBuffer(TRequest request, out byte[] data)
        {
            // The query buffer is sized as the SubID output report whatever setting is read, and
            // carries Output, SubID and the id of the setting, so every read in this file sends
            // the same shape of query.
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.SubID));
            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.SubID);
            writer.WriteEnum(request.ReportType);
            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(TRequest request, byte[] data, out TReturn value)
        {
            var reader = new DataBufferReader(data);
            // Sub-id devices put an Output value ahead of the report id in the reply; skipping it
            // keeps the reader aligned for the id check and the fields.
            if (Supports.SubId)
                reader.ReadEnum<OutFeatureReport>();

            // A reply for any other report yields false and default(TReturn), which is null for a
            // reference type, and ParseFields is not called.
            if (reader.ReadEnum<InFeatureReport>() == request.ReportType)
            {
                value = ParseFields(ref reader);
                return true;
            }

            value = default(TReturn);
            return false;
        }

        /// <summary>
        /// Called only after the report id matched, with the reader at the first field;
        /// implementations must read in the device's field order, since each read advances the
        /// reader.
        /// </summary>
        protected abstract TReturn ParseFields(ref DataBufferReader reader);
    }

    /// <summary>
    /// Shared framing for the settings writes: the buffer is the Output report length on 64-byte
    /// HID devices, else the report's own length, and the Output prefix is sent on sub-id devices.
    /// </summary>
    abstract class WriteSettingsRequestHandler<TParameter, TRequest> : WriteFeatureReportWithAckRequestHandler<TParameter, TRequest> where TRequest : WriteFeatureReportWithAckRequest<TParameter>
    {
        /// <summary>
        /// No delays are given, so the base chain supplies zero delays before and after the write.
        /// </summary>
        protected WriteSettingsRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport)
            : base(q, getReportSupport)
        {
        }

        public override bool FormatWriteBuffer(TRequest request, out byte[] data)
        {
            var writer = new DataBufferWriter((int)(Supports.HIDBuffer64Bytes ?
                GetOutFeatureReportBufferLength(OutFeatureReport.Output) :
                GetOutFeatureReportBufferLength(request.ReportType)));

            // The prefix and the report id precede WriteFields, so on sub-id devices the field
            // bytes start one value later in the buffer.
            if (Supports.SubId)
                writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(request.ReportType);
            // If WriteFields throws, FormatWriteBufferInternal in the base catches it and the
            // request completes as MalformedInput.
            WriteFields(ref writer, request.Data);
            data = writer.Data;
            return true;
        }

        /// <summary>
        /// Receives request.Data as given and must emit the fields in the order the matching read
        /// parses them.
        /// </summary>
        protected abstract void WriteFields(ref DataBufferWriter writer, TParameter data);
    }

    // Power mode

    class ReadPowerModeDataRequest : ReadSubIdFeatureReportRequest<PowerModeData>
    {
        /// <summary>
        /// Only fixes the input report to ask for and the retry count, 10 unless the caller gives
        /// one.
        /// </summary>
        public ReadPowerModeDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.PowerMode, token, retryCount) { }
    }

    class ReadPowerModeDataRequestHandler : ReadSettingsRequestHandler<PowerModeData, ReadPowerModeDataRequest>
    {
        public ReadPowerModeDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.PowerModeData, InFeatureReport.PowerMode) { }

        protected override PowerModeData ParseFields(ref DataBufferReader reader)
        {
            // The whole reply body is a single DevicePowerMode value.
            return new PowerModeData() { PowerMode = reader.ReadEnum<DevicePowerMode>() };
        }
    }

    class WritePowerModeDataRequest : WriteFeatureReportWithAckRequest<PowerModeData>
    {
        /// <summary>
        /// The write goes out under SetPowerMode, a different id from the PowerMode report the read
        /// asks for, and that id is the one passed on for acknowledgement.
        /// </summary>
        public WritePowerModeDataRequest(PowerModeData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.SetPowerMode, data, token, retryCount) { }
    }

    class WritePowerModeDataRequestHandler : WriteSettingsRequestHandler<PowerModeData, WritePowerModeDataRequest>
    {
        public WritePowerModeDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.PowerModeData) { }

        protected override void WriteFields(ref DataBufferWriter writer, PowerModeData data)
        {
            writer.WriteEnum(data.PowerMode);
        }
    }

    // Screen mask

    class ReadScreenMaskDataRequest : ReadSubIdFeatureReportRequest<ScreenMaskData>
    {
        public ReadScreenMaskDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.ScreenMask, token, retryCount) { }
    }

    class ReadScreenMaskDataRequestHandler : ReadSettingsRequestHandler<ScreenMaskData, ReadScreenMaskDataRequest>
    {
        public ReadScreenMaskDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.ScreenMaskData, InFeatureReport.ScreenMask) { }

        protected override ScreenMaskData ParseFields(ref DataBufferReader reader)
        {
            var value = new ScreenMaskData();
            // An enable flag comes first, then the four mask edges;
            // WriteScreenMaskDataRequestHandler writes the same two parts in the same order.
            value.Enable = reader.ReadBoolean();
            value.Mask = SettingsLayout.ReadMask(ref reader);
            return value;
        }
    }

    class WriteScreenMaskDataRequest : WriteFeatureReportWithAckRequest<ScreenMaskData>
    {
        public WriteScreenMaskDataRequest(ScreenMaskData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.ScreenMask, data, token, retryCount) { }
    }

    class WriteScreenMaskDataRequestHandler : WriteSettingsRequestHandler<ScreenMaskData, WriteScreenMaskDataRequest>
    {
        public WriteScreenMaskDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.ScreenMaskData) { }

        protected override void WriteFields(ref DataBufferWriter writer, ScreenMaskData data)
        {
            writer.WriteBoolean(data.Enable);
            SettingsLayout.WriteMask(ref writer, data.Mask);
        }
    }

    // Regions mask

    class ReadRegionsMaskDataRequest : ReadSubIdFeatureReportRequest<RegionsMaskData>
    {
        public ReadRegionsMaskDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.RegionsMask, token, retryCount) { }
    }

    class ReadRegionsMaskDataRequestHandler : ReadSettingsRequestHandler<RegionsMaskData, ReadRegionsMaskDataRequest>
    {
        public ReadRegionsMaskDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.RegionsMaskData, InFeatureReport.RegionsMask) { }

        protected override RegionsMaskData ParseFields(ref DataBufferReader reader)
        {
            var value = new RegionsMaskData();
            // AllowTouchInRegion leads, then four blocks of enable flag plus mask for regions 1 to
            // 4; dropping or swapping one block would shift every later region.
            value.AllowTouchInRegion = reader.ReadBoolean();
            value.Region1Enable = reader.ReadBoolean();
            value.Region1 = SettingsLayout.ReadMask(ref reader);
            value.Region2Enable = reader.ReadBoolean();
            value.Region2 = SettingsLayout.ReadMask(ref reader);
            value.Region3Enable = reader.ReadBoolean();
            value.Region3 = SettingsLayout.ReadMask(ref reader);
            value.Region4Enable = reader.ReadBoolean();
            value.Region4 = SettingsLayout.ReadMask(ref reader);
            return value;
        }
    }

    class WriteRegionsMaskDataRequest : WriteFeatureReportWithAckRequest<RegionsMaskData>
    {
        public WriteRegionsMaskDataRequest(RegionsMaskData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.RegionsMask, data, token, retryCount) { }
    }

    class WriteRegionsMaskDataRequestHandler : WriteSettingsRequestHandler<RegionsMaskData, WriteRegionsMaskDataRequest>
    {
        public WriteRegionsMaskDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.RegionsMaskData) { }

        protected override void WriteFields(ref DataBufferWriter writer, RegionsMaskData data)
        {
            // Same order as ReadRegionsMaskDataRequestHandler: the global flag, then each region's
            // flag immediately before its mask.
            writer.WriteBoolean(data.AllowTouchInRegion);
            writer.WriteBoolean(data.Region1Enable);
            SettingsLayout.WriteMask(ref writer, data.Region1);
            writer.WriteBoolean(data.Region2Enable);
            SettingsLayout.WriteMask(ref writer, data.Region2);
            writer.WriteBoolean(data.Region3Enable);
            SettingsLayout.WriteMask(ref writer, data.Region3);
            writer.WriteBoolean(data.Region4Enable);
            SettingsLayout.WriteMask(ref writer, data.Region4);
        }
    }

    // Stylus

    class ReadStylusDataRequest : ReadSubIdFeatureReportRequest<StylusData>
    {
        public ReadStylusDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.Stylus, token, retryCount) { }
    }

    class ReadStylusDataRequestHandler : ReadSettingsRequestHandler<StylusData, ReadStylusDataRequest>
    {
        public ReadStylusDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.StylusData, InFeatureReport.Stylus) { }

        protected override StylusData ParseFields(ref DataBufferReader reader)
        {
            var value = new StylusData();
            value.StylusEnable = reader.ReadBoolean();
            // The four areas are UInt16 in stylus minimum, stylus maximum, eraser minimum, eraser
            // maximum order, and EraserEnable comes last rather than beside StylusEnable; the
            // write mirrors this split.
            value.StylusMinimumArea = reader.ReadUInt16();
            value.StylusMaximumArea = reader.ReadUInt16();
            value.EraserMinimumArea = reader.ReadUInt16();
            value.EraserMaximumArea = reader.ReadUInt16();
            value.EraserEnable = reader.ReadBoolean();
            return value;
        }
    }

    class WriteStylusDataRequest : WriteFeatureReportWithAckRequest<StylusData>
    {
        public WriteStylusDataRequest(StylusData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.Stylus, data, token, retryCount) { }
    }

    class WriteStylusDataRequestHandler : WriteSettingsRequestHandler<StylusData, WriteStylusDataRequest>
    {
        public WriteStylusDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.StylusData) { }

        protected override void WriteFields(ref DataBufferWriter writer, StylusData data)
        {
            writer.WriteBoolean(data.StylusEnable);
            writer.WriteUInt16(data.StylusMinimumArea);
            writer.WriteUInt16(data.StylusMaximumArea);
            writer.WriteUInt16(data.EraserMinimumArea);
            writer.WriteUInt16(data.EraserMaximumArea);
            writer.WriteBoolean(data.EraserEnable);
        }
    }

    // Stylus shadows

    class ReadStylusShadowsDataRequest : ReadSubIdFeatureReportRequest<StylusShadowsData>
    {
        public ReadStylusShadowsDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.StylusShadows, token, retryCount) { }
    }

    class ReadStylusShadowsDataRequestHandler : ReadSettingsRequestHandler<StylusShadowsData, ReadStylusShadowsDataRequest>
    {
        public ReadStylusShadowsDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.StylusShadowsData, InFeatureReport.StylusShadows) { }

        protected override StylusShadowsData ParseFields(ref DataBufferReader reader)
        {
            var value = new StylusShadowsData();
            // Five UInt16 values are followed by two single bytes, StylusUpThreshold then
            // IRFrequency, so the byte-wide fields sit at the end of the body.
            value.StylusShadowMinimumArea = reader.ReadUInt16();
            value.StylusShadowMaximumArea = reader.ReadUInt16();
            value.EraserShadowMinimumArea = reader.ReadUInt16();
            value.EraserShadowMaximumArea = reader.ReadUInt16();
            value.StylusPalmRejectionRadius = reader.ReadUInt16();
            value.StylusUpThreshold = reader.ReadByte();
            value.IRFrequency = reader.ReadByte();
            return value;
        }
    }

    class WriteStylusShadowsDataRequest : WriteFeatureReportWithAckRequest<StylusShadowsData>
    {
        public WriteStylusShadowsDataRequest(StylusShadowsData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.StylusShadows, data, token, retryCount) { }
    }

    class WriteStylusShadowsDataRequestHandler : WriteSettingsRequestHandler<StylusShadowsData, WriteStylusShadowsDataRequest>
    {
        public WriteStylusShadowsDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.StylusShadowsData) { }

        protected override void WriteFields(ref DataBufferWriter writer, StylusShadowsData data)
        {
            writer.WriteUInt16(data.StylusShadowMinimumArea);
            writer.WriteUInt16(data.StylusShadowMaximumArea);
            writer.WriteUInt16(data.EraserShadowMinimumArea);
            writer.WriteUInt16(data.EraserShadowMaximumArea);
            writer.WriteUInt16(data.StylusPalmRejectionRadius);
            // These two are written as single bytes to match the byte reads on the parse side.
            writer.WriteByte(data.StylusUpThreshold);
            writer.WriteByte(data.IRFrequency);
        }
    }

    // Touch modes

    class ReadTouchModesDataRequest : ReadSubIdFeatureReportRequest<TouchModesData>
    {
        public ReadTouchModesDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.TouchModes, token, retryCount) { }
    }

    class ReadTouchModesDataRequestHandler : ReadSettingsRequestHandler<TouchModesData, ReadTouchModesDataRequest>
    {
        public ReadTouchModesDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.TouchModesData, InFeatureReport.TouchModes) { }

        protected override TouchModesData ParseFields(ref DataBufferReader reader)
        {
            var value = new TouchModesData();
            // Twelve fields in a fixed order mixing bytes, flags and a MouseMode enum;
            // WriteTouchModesDataRequestHandler writes the same twelve in the same order, so any
            // change must be made to both.
            value.HoverThreshold = reader.ReadByte();
            value.MouseDataEnable = reader.ReadBoolean();
            value.MouseDeadband = reader.ReadByte();
            value.MouseMode = reader.ReadEnum<MouseMode>();
            value.MouseMoveTrackModeEnable = reader.ReadBoolean();
            value.MousePipeEnable = reader.ReadBoolean();
            value.MouseRightClickEnable = reader.ReadBoolean();
            value.MouseRightClickSensitivity = reader.ReadByte();
            value.SelbeVioTouchDataEnable = reader.ReadBoolean();
            value.SelbeVioTouchPipeEnable = reader.ReadBoolean();
            value.WindowsTouchDataEnable = reader.ReadBoolean();
            value.WindowsTouchPipeEnable = reader.ReadBoolean();
            return value;
        }
    }

    class WriteTouchModesDataRequest : WriteFeatureReportWithAckRequest<TouchModesData>
    {
        public WriteTouchModesDataRequest(TouchModesData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.TouchModes, data, token, retryCount) { }
    }

    class WriteTouchModesDataRequestHandler : WriteSettingsRequestHandler<TouchModesData, WriteTouchModesDataRequest>
    {
        public WriteTouchModesDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.TouchModesData) { }

        protected override void WriteFields(ref DataBufferWriter writer, TouchModesData data)
        {
            writer.WriteByte(data.HoverThreshold);
            writer.WriteBoolean(data.MouseDataEnable);
            writer.WriteByte(data.MouseDeadband);
            writer.WriteEnum(data.MouseMode);
            writer.WriteBoolean(data.MouseMoveTrackModeEnable);
            writer.WriteBoolean(data.MousePipeEnable);
            writer.WriteBoolean(data.MouseRightClickEnable);
            writer.WriteByte(data.MouseRightClickSensitivity);
            writer.WriteBoolean(data.SelbeVioTouchDataEnable);
            writer.WriteBoolean(data.SelbeVioTouchPipeEnable);
            writer.WriteBoolean(data.WindowsTouchDataEnable);
            writer.WriteBoolean(data.WindowsTouchPipeEnable);
        }
    }

    // Touch transform (the write is WriteTouchTransformDataRequestHandler)

    class ReadTouchTransformDataRequest : ReadSubIdFeatureReportRequest<TouchTransformData>
    {
        public ReadTouchTransformDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.TouchTransform, token, retryCount) { }
    }

    /// <summary>
    /// Reads the layout WriteTouchTransformDataRequestHandler writes: mode, Mac transform,
    /// orientation, then nine Int32 slots holding either gain and offset (gains scaled by 100,
    /// offsets by 10000, in slots 0, 2, 4 and 5) or the matrix scaled by 100000.
    /// </summary>
    class ReadTouchTransformDataRequestHandler : ReadSettingsRequestHandler<TouchTransformData, ReadTouchTransformDataRequest>
    {
        public ReadTouchTransformDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.TouchTransformData, InFeatureReport.TouchTransform) { }

        protected override TouchTransformData ParseFields(ref DataBufferReader reader)
        {
            var value = new TouchTransformData();
            value.TransformMode = reader.ReadBoolean();
            value.MacTransformEnable = reader.ReadBoolean();
            value.ScreenOrientation = reader.ReadEnum<ScreenOrientation>();

            // All nine slots are read before the mode is checked, so the reader moves past the
            // whole block in either mode.
            var slots = new int[9];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = reader.ReadInt32();
            }

            // In gain and offset mode only slots 0, 2, 4 and 5 are consulted and the M fields keep
            // their defaults; in matrix mode the gain and offset fields keep theirs.
            if (value.TransformMode)
            {
                value.TouchPositionGainX = slots[0] / SelbeVioDeviceShell.GAIN_MULTIPLIER;
                value.TouchPositionOffsetX = slots[2] / SelbeVioDeviceShell.OFFSET_MULTIPLIER;
                value.TouchPositionGainY = slots[4] / SelbeVioDeviceShell.GAIN_MULTIPLIER;
                value.TouchPositionOffsetY = slots[5] / SelbeVioDeviceShell.OFFSET_MULTIPLIER;
            }
            else
            {
                // Row-major mapping: slot index is 3 × (row − 1) + (column − 1), so for example
                // M23 comes from slot 3 × 1 + 2 = 5.
                value.M11 = slots[0] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M12 = slots[1] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M13 = slots[2] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M21 = slots[3] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M22 = slots[4] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M23 = slots[5] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M31 = slots[6] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M32 = slots[7] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
                value.M33 = slots[8] / SelbeVioDeviceShell.TRANSFORM_MATRIX_MULTIPLIER;
            }
            return value;
        }
    }

    // Extended calibration write (the read is ReadCalibrationDataExRequestHandler)

    /// <summary>
    /// Writes the fields in the order ReadCalibrationDataExRequestHandler parses them, with the
    /// two touch-reject switches packed into one flag byte (bit 0 enable, bit 1 full screen).
    /// </summary>
    class WriteCalibrationDataExRequestHandler : WriteSettingsRequestHandler<CalibrationDataEx, WriteCalibrationDataExRequest>
    {
        /// <summary>
        /// Support for this write is decided by the CalibrationDataEx capability flag.
        /// </summary>
        public WriteCalibrationDataExRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.CalibrationDataEx) { }

        protected override void WriteFields(ref DataBufferWriter writer, CalibrationDataEx data)
        {
            // Flag byte examples: enable true and full screen false gives 0x1, both true gives
            // 0x3, both false gives 0.
            writer.WriteByte((byte)((data.TouchRejectEnable ? 0x1 : 0) | (data.TouchRejectMaxAreaFullScreen ? 0x2 : 0)));
            writer.WriteUInt16(data.TouchRejectMinimumArea);
            writer.WriteUInt16(data.TouchRejectMaximumArea);
            // The LED brightness and active frame time are single bytes while
            // IdleModeTimeUntilIdle and IdleModeFrameTime are UInt16, so the parser must use the
            // same width for each field.
            writer.WriteByte(data.ActiveModeLedBrightness);
            writer.WriteByte(data.ActiveModeFrameTime);
            writer.WriteUInt16(data.IdleModeTimeUntilIdle);
            writer.WriteByte(data.IdleModeLedBrightness);
            writer.WriteUInt16(data.IdleModeFrameTime);
        }
    }
}
