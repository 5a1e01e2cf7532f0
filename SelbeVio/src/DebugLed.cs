/*
 * Writes and reads the debug LED setting as a mode followed by a 60-byte per-sensor toggle block.
 * Writes go through the acknowledged write handler and reads through the plain feature report read
 * handler, both gated by the ToggleDebugLED support flag.
 */
using System.Threading;

namespace SelbeVio
{
    public class DebugLedData
    {
        public DebugLedMode Mode { get; set; }
        /// <summary>
        /// Sixty bytes by default, the same count ParseReadBuffer reads back.
        /// </summary>
        public byte[] SensorToggle = new byte[60];
    }

    internal class WriteToggleDebugLEDRequest : WriteFeatureReportWithAckRequest<DebugLedData>
    {
        public WriteToggleDebugLEDRequest(DebugLedData data, CancellationToken token, int retryCount = 10) :
            base(OutFeatureReport.ToggleDebugLED, data, token, retryCount) { }
    }

    internal class WriteToggleDebugLEDRequestHandler : WriteFeatureReportWithAckRequestHandler<DebugLedData, WriteToggleDebugLEDRequest>
    {
        public WriteToggleDebugLEDRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.ToggleDebugLED) { }

        public override bool FormatWriteBuffer(WriteToggleDebugLEDRequest request, out byte[] data)
        {
            var info = request.Data;

            // A null Data produces no buffer and returns false rather than throwing.
            if (info == null)
            {
                data = null;
                return false;
            }

            var output = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.ToggleDebugLED));
            // Layout: report id, mode, then the SensorToggle bytes as given; the array length is
            // not checked here.
            output.WriteEnum(OutFeatureReport.ToggleDebugLED);
            output.WriteEnum(info.Mode);
            output.WriteData(info.SensorToggle);
            data = output.Data;
            return true;
        }
    }

    internal class ReadToggleDebugLEDRequest : ReadFeatureReportRequest<DebugLedData>
    {
        public ReadToggleDebugLEDRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.ToggleDebugLED, token, retryCount) { }
    }

    internal class ReadToggleDebugLEDRequestHandler : ReadFeatureReportRequestHandler<DebugLedData, ReadToggleDebugLEDRequest>
    {
        public ReadToggleDebugLEDRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.ToggleDebugLED) { }

        public override bool FormatDataRequestBuffer(ReadToggleDebugLEDRequest request, out byte[] data)
        {
            // This buffer is sized by the input report's length rather than an output report's,
            // and it carries only the report type.
            var output = new DataBufferWriter((int)GetInFeatureReportBufferLength(InFeatureReport.ToggleDebugLED));
            output.WriteEnum(request.ReportType);
            data = output.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadToggleDebugLEDRequest request, byte[] data, out DebugLedData value)
        {
            var buffer = new DataBufferReader(data);

            if (buffer.ReadEnum<InFeatureReport>() == request.ReportType)
            {
                var mode = buffer.ReadEnum<DebugLedMode>();
                // Takes 60 bytes, or fewer when the reply is shorter, since ReadData clamps to the
                // remaining buffer.
                var sensorToggle = buffer.ReadData(60);
                value = new DebugLedData() { Mode = mode, SensorToggle = sensorToggle };
                return true;
            }

            // A reply for another report type gives null and false.
            value = null;
            return false;
        }
    }
}
