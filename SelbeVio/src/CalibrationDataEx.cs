/*
 * Defines the extended calibration settings for touch rejection and for active and idle modes. A
 * request and handler read these settings from the device, and a separate request type writes them
 * back with acknowledgement. The read handler passes a predicate on Supports.CalibrationDataEx to
 * its base. It frames the request and checks the reply type the same way as the basic calibration
 * read.
 */
using System;
using System.Threading;
// ReSharper disable CheckNamespace

namespace SelbeVio
{
    /// <summary>
    /// Fields mirror the reply layout: one flags byte holding both booleans, then the two areas,
    /// the active-mode values and the idle-mode values.
    /// </summary>
    public class CalibrationDataEx
    {
        public bool TouchRejectMaxAreaFullScreen;
        public bool TouchRejectEnable;
        public UInt16 TouchRejectMinimumArea;
        public UInt16 TouchRejectMaximumArea;
        public byte ActiveModeLedBrightness;
        public byte ActiveModeFrameTime;
        public UInt16 IdleModeTimeUntilIdle;
        public byte IdleModeLedBrightness;
        public UInt16 IdleModeFrameTime;
    }
    class ReadCalibrationExRequest : ReadSubIdFeatureReportRequest<CalibrationDataEx>
    {
        public ReadCalibrationExRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.CalibrationDataEx, token, retryCount)
        {
        }
    }

    class ReadCalibrationDataExRequestHandler : ReadSubIdFeatureReportRequestHandler<CalibrationDataEx, ReadCalibrationExRequest>
    {
        public ReadCalibrationDataExRequestHandler(SelbeVioApiRequestQueue q)
            : base(q, (supports) => supports.CalibrationDataEx, (InFeatureReport)GlobalValues.SUB_ID_REQUEST){}

        public override bool FormatWriteBuffer(ReadCalibrationExRequest request, out byte[] data)
        {
            var bufferSize = Supports.HIDBuffer64Bytes ?
                GetOutFeatureReportBufferLength(OutFeatureReport.Output) :
                GetOutFeatureReportBufferLength(OutFeatureReport.SubID);
            var writer = new DataBufferWriter((int)bufferSize);

            writer.WriteEnum(OutFeatureReport.Output);
            if (Supports.SubId)
                writer.WriteEnum(OutFeatureReport.SubID);
            writer.WriteEnum(request.ReportType);

            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadCalibrationExRequest request, byte[] data, out CalibrationDataEx value)
        {
            var reader = new DataBufferReader(data);
            if (Supports.SubId)
                reader.ReadEnum<OutFeatureReport>(); // ignore, we only look at the cmd aspect

            var reportType = reader.ReadEnum<InFeatureReport>();

            if (reportType == request.ReportType)
            {
                value = new CalibrationDataEx();
                // Bit 0 is TouchRejectEnable and bit 1 is TouchRejectMaxAreaFullScreen; other bits
                // are ignored. Example: 0x02 gives full-screen true with rejection disabled.
                var enabledFlags = reader.ReadByte();
                value.TouchRejectMaxAreaFullScreen = (enabledFlags & 0x2) == 0x2 ? true : false;
                value.TouchRejectEnable = (enabledFlags & 0x1) == 0x1 ? true : false;
                // The two areas, the idle timeout and the idle frame time are two bytes each, read
                // in DataBufferReader's byte order; the other values are single bytes.
                value.TouchRejectMinimumArea = reader.ReadUInt16();
                value.TouchRejectMaximumArea = reader.ReadUInt16();

                value.ActiveModeLedBrightness = reader.ReadByte();
                value.ActiveModeFrameTime = reader.ReadByte();

                value.IdleModeTimeUntilIdle = reader.ReadUInt16();
                value.IdleModeLedBrightness = reader.ReadByte();
                value.IdleModeFrameTime = reader.ReadUInt16();
                return true;
            }

            value = null;
            return false;
        }
    }


    /// <summary>
    /// Carries a CalibrationDataEx to the CalibrationDataEx output report through the
    /// acknowledged-write base class.
    /// </summary>
    class WriteCalibrationDataExRequest : WriteFeatureReportWithAckRequest<CalibrationDataEx>
    {
        public WriteCalibrationDataExRequest(CalibrationDataEx data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.CalibrationDataEx, data, token, retryCount)
        {
        }
    }
}
