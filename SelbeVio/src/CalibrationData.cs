/*
 * Defines the basic calibration settings and the request and handler types that read them from the
 * device and write them back as feature reports. A read sends a short request naming the
 * calibration report, then builds a CalibrationData only when the reply's report type matches. A
 * write sends the values in a fixed order through the acknowledged-write base class.
 * SeparationThreshold is divided by ten on read and multiplied by ten on write, so the object
 * holds one tenth of the device's value.
 */
using System.Threading;
using SelbeVio.Parsers;
// ReSharper disable CheckNamespace

namespace SelbeVio
{
    /// <summary>
    /// Fields follow the order of their bytes in the reply; CompilerOptions is read but never
    /// written.
    /// </summary>
    public class CalibrationData
    {
        public byte UsbBootDelay;
        public byte NewTouchDelay;
        public byte SeparationThreshold;
        public byte MaximumShadow;
        public byte MinimumShadow;
        public byte FilterSize;
        public byte CalibrationPeriod;
        public byte RecoverySpeed;
        public byte FilterDepth;
        public CompilerState CompilerOptions;
    }
    class ReadCalibrationDataRequest : ReadSubIdFeatureReportRequest<CalibrationData>
    {
        public ReadCalibrationDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.CalibrationData, token, retryCount)
        {
        }
    }

    class ReadCalibrationDataRequestHandler : ReadSubIdFeatureReportRequestHandler<CalibrationData, ReadCalibrationDataRequest>
    {
        /// <summary>
        /// The read is issued through the sub-id request report rather than through the calibration
        /// report itself.
        /// </summary>
        public ReadCalibrationDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, (InFeatureReport)GlobalValues.SUB_ID_REQUEST){}

        public override bool FormatWriteBuffer(ReadCalibrationDataRequest request, out byte[] data)
        {
            // Devices with 64-byte HID buffers use the Output report's length; other devices use
            // the SubID report's length.
            var bufferSize = Supports.HIDBuffer64Bytes ?
                GetOutFeatureReportBufferLength(OutFeatureReport.Output) :
                GetOutFeatureReportBufferLength(OutFeatureReport.SubID);
            var writer = new DataBufferWriter((int)bufferSize);

            // The Output byte is always written, the SubID byte only on sub-id devices, and the
            // requested report type last, giving two or three header bytes.
            writer.WriteEnum(OutFeatureReport.Output);
            if (Supports.SubId)
                writer.WriteEnum(OutFeatureReport.SubID);
            writer.WriteEnum(request.ReportType);

            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadCalibrationDataRequest request, byte[] data, out CalibrationData value)
        {
            var reader = new DataBufferReader(data);
            // The reply carries this extra leading byte only on sub-id devices, so it must be
            // consumed before the report type can be read.
            if (Supports.SubId)
                reader.ReadEnum<OutFeatureReport>(); // ignore, we only look at the cmd aspect

            var reportType = reader.ReadEnum<InFeatureReport>();

            // A reply for a different report yields false with a null value.
            if (reportType == request.ReportType)
            {
                // Integer division drops the remainder: a device value of 85 reads as 8, which
                // writes back as 80.
                value = new CalibrationData
                {
                    UsbBootDelay = reader.ReadByte(), // int to byte
                    NewTouchDelay = reader.ReadByte(), // int to byte
                    SeparationThreshold = (byte)(reader.ReadByte() / 10),
                    MaximumShadow = reader.ReadByte(), // int to byte
                    MinimumShadow = reader.ReadByte(), // int to byte
                    FilterSize = reader.ReadByte(),
                    CalibrationPeriod = reader.ReadByte(),
                    RecoverySpeed = reader.ReadByte(),
                    FilterDepth = reader.ReadByte(),
                };
                // The two bytes between FilterDepth and the compiler state are not mapped to any
                // field.
                reader.SkipBytes(2);
                value.CompilerOptions = reader.ReadEnum<CompilerState>();
                return true;
            }

            value = null;
            return false;
        }
    }

    class WriteCalibrationDataRequest : WriteFeatureReportWithAckRequest<CalibrationData>
    {
        public WriteCalibrationDataRequest(CalibrationData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.CalibrationData, data, token, retryCount)
        {
        }
    }

    class WriteCalibrationDataRequestHandler : WriteFeatureReportWithAckRequestHandler<CalibrationData, WriteCalibrationDataRequest>
    {
        public WriteCalibrationDataRequestHandler(SelbeVioApiRequestQueue q) : base(q) { }

        public override bool FormatWriteBuffer(WriteCalibrationDataRequest request, out byte[] data)
        {
            // Uses the same length rule as the read request, except that devices without 64-byte
            // buffers use the calibration report's own length.
            var reportLength = Supports.HIDBuffer64Bytes ?
                GetOutFeatureReportBufferLength(OutFeatureReport.Output) :
                GetOutFeatureReportBufferLength(OutFeatureReport.CalibrationData);
            var writer = new DataBufferWriter((int)reportLength);

            // Unlike the read request, the Output byte is written only on sub-id devices, and
            // CompilerOptions is not sent.
            if (Supports.SubId)
                writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.CalibrationData);
            writer.WriteByte(request.Data.UsbBootDelay); // int converted to byte
            writer.WriteByte(request.Data.NewTouchDelay); // int converted to byte
            // The cast keeps only the low byte, so values above 25 do not round-trip: 26 gives
            // 260, which is written as 4.
            writer.WriteByte((byte)(request.Data.SeparationThreshold * 10));
            writer.WriteByte(request.Data.MaximumShadow); // int converted to byte
            writer.WriteByte(request.Data.MinimumShadow); // int converted to byte
            writer.WriteByte(request.Data.FilterSize); 
            writer.WriteByte(request.Data.CalibrationPeriod); 
            writer.WriteByte(request.Data.RecoverySpeed);
            writer.WriteByte(request.Data.FilterDepth);

            data = writer.Data;
            return true;
        }
    }
}
