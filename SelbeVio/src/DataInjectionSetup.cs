/*
 * Reads the device's data injection setup. A request holding only the report type is sent, and the
 * reply is decoded into six byte fields in the order they appear in the report.
 */
using System;
using System.Threading;

namespace SelbeVio
{
    public class DataInjectionSetupData
    {
        public Byte AngleInjectionFrameLimit;
        public Byte LEDInjectionFrameLimit;
        public Byte AnglePlaybackDataState;
        public Byte LEDPlaybackDataState;
        public Byte PlaybackDataState;
        public Byte PlaybackDataIndex;
    }

    internal class ReadDataInjectionSetupDataRequest : ReadFeatureReportRequest<DataInjectionSetupData>
    {
        public ReadDataInjectionSetupDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.DataInjectionSetup, token, retryCount) { }
    }

    internal class ReadDataInjectionSetupDataRequestHandler : ReadFeatureReportRequestHandler<DataInjectionSetupData, ReadDataInjectionSetupDataRequest>
    {
        public ReadDataInjectionSetupDataRequestHandler(SelbeVioApiRequestQueue q) : base(q) { }

        public override bool FormatDataRequestBuffer(ReadDataInjectionSetupDataRequest request, out byte[] data)
        {
            // The buffer is sized by the DataInjectionSetupRequest output report, but only its
            // first field is filled, with the request's report type.
            var output = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.DataInjectionSetupRequest));
            output.WriteEnum(request.ReportType);
            data = output.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadDataInjectionSetupDataRequest request, byte[] data, out DataInjectionSetupData value)
        {
            var buffer = new DataBufferReader(data);

            // The reply's first field is compared with the fixed DataInjectionSetup value rather
            // than request.ReportType; the request constructor sets both to the same report, so
            // they agree.
            if (buffer.ReadEnum<InFeatureReport>() == InFeatureReport.DataInjectionSetup)
            {
                value = new DataInjectionSetupData();
                // Six consecutive bytes, one per field. A reply shorter than seven bytes throws
                // from the array access instead of returning false.
                value.AngleInjectionFrameLimit = buffer.ReadByte();
                value.LEDInjectionFrameLimit = buffer.ReadByte();
                value.AnglePlaybackDataState = buffer.ReadByte();
                value.LEDPlaybackDataState = buffer.ReadByte();
                value.PlaybackDataState = buffer.ReadByte();
                value.PlaybackDataIndex = buffer.ReadByte();
                return true;
            }

            value = null;
            return false;
        }
    }
}
