/*
 * Requests the device's setup configuration by sending the Setup output report and reading back an
 * input report. GetConfiguration from the base class turns the reply body into a
 * DeviceConfiguration.
 */
using System.Threading;
using SelbeVio.Parsers;

namespace SelbeVio
{
    class ReadSetupDataRequest : ReadInputReportRequest<DeviceConfiguration>
    {
        public ReadSetupDataRequest(CancellationToken token, int retryCount = 10) : base(OutFeatureReport.Setup, token, retryCount)
        {
        }
    }

    class ReadSetupDataRequestHandler : ReadInputReportRequestHandler<DeviceConfiguration, ReadSetupDataRequest>
    {
        public ReadSetupDataRequestHandler(SelbeVioApiRequestQueue q) : base(q) { }

        public override bool FormatWriteBuffer(ReadSetupDataRequest request, out byte[] data)
        {
            // The request is two bytes: the Setup report id and a zero pad byte.
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Setup));

            writer.WriteEnum(OutFeatureReport.Setup);
            writer.WriteByte(0); // dummy pad out
            
            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadSetupDataRequest request, byte[] data, out DeviceConfiguration value)
        {
            var reader = new DataBufferReader(data);
            var reportTypeBuf = reader.ReadEnum<InputReport>();
            var headerType = reader.ReadEnum<HeaderType>(); // don't rewind - used in GetConfiguration()

            // Both the input report id and the header type must match; otherwise the value is null
            // and the parse fails.
            if (reportTypeBuf == InputReport.SetupData && headerType == HeaderType.Setup) {
                value = GetConfiguration();
                return true;
            }

            value = null;
            return false;
        }
    }
}
