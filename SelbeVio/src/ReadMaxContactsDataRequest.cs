/*
 * Reads the maximum touch-contact count from a device feature report, with one request/handler
 * pair for the current report and one for a legacy report. Each request passes its InFeatureReport
 * kind, a cancellation token and a retry count (default 10) to the base request. Each handler
 * sizes an outgoing buffer by the matching OutFeatureReport and writes the request's ReportType
 * into it. It then parses a reply, checking that the leading enum matches that ReportType before
 * reading one byte as MaxTouches.
 */
using System.Threading;

namespace SelbeVio
{
    class ReadMaxContactsDataRequest : ReadFeatureReportRequest<MaxContactsData>
    {
        public ReadMaxContactsDataRequest(CancellationToken token, int retryCount = 10)
            : base(InFeatureReport.MaxContacts, token, retryCount)
        {

        }
    }

    class ReadMaxContactsDataRequestHandler : ReadFeatureReportRequestHandler<MaxContactsData, ReadMaxContactsDataRequest>
    {
        public ReadMaxContactsDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q)
        {

        }

        public override bool FormatDataRequestBuffer(ReadMaxContactsDataRequest request, out byte[] data)
        {
            // The buffer length comes from the MaxContactsRequest out-report, while the value
            // written is the in-report kind held by the request.
            DataBufferWriter stream = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.MaxContactsRequest));
            stream.WriteEnum(request.ReportType);
            data = stream.Data;

            return true;
        }

        public override bool ParseReadBuffer(ReadMaxContactsDataRequest request, byte[] data, out MaxContactsData value)
        {
            // Setup a reader.
            DataBufferReader reader = new DataBufferReader(data);

            // Check that the report type is the correct one.
            if (reader.ReadEnum<InFeatureReport>() == request.ReportType)
            {
                // Reached only when the reply's leading enum equals the requested report, so a
                // reply for another report is rejected rather than misread as a touch count.
                value = new MaxContactsData();

                // Read the max touches
                value.MaxTouches = reader.ReadByte();

                // Success!
                return true;
            }

            // Failure
            value = null;
            // On mismatch the out value is null, so callers must check the return value before
            // using it.
            return false;
        }
    }
    class ReadMaxContactsLegacyDataRequest : ReadFeatureReportRequest<MaxContactsData>
    {
        public ReadMaxContactsLegacyDataRequest(CancellationToken token, int retryCount = 10)
            : base(InFeatureReport.MaxContactsLegacy, token, retryCount)
        {

        }
    }

    class ReadMaxContactsLegacyDataRequestHandler : ReadFeatureReportRequestHandler<MaxContactsData, ReadMaxContactsLegacyDataRequest>
    {
        public ReadMaxContactsLegacyDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q)
        {

        }

        public override bool FormatDataRequestBuffer(ReadMaxContactsLegacyDataRequest request, out byte[] data)
        {
            // Same layout as the current handler, but sized by the legacy out-report.
            DataBufferWriter stream = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.MaxContactsLegacyRequest));
            stream.WriteEnum(request.ReportType);
            data = stream.Data;

            return true;
        }

        public override bool ParseReadBuffer(ReadMaxContactsLegacyDataRequest request, byte[] data, out MaxContactsData value)
        {
            // Setup a reader.
            DataBufferReader reader = new DataBufferReader(data);

            // Check that the report type is the correct one.
            if (reader.ReadEnum<InFeatureReport>() == request.ReportType)
            {
                // The legacy reply has the same layout as the current one: a report-type enum
                // followed by a single count byte.
                value = new MaxContactsData();

                // Read the max touches
                value.MaxTouches = reader.ReadByte();

                // Success!
                return true;
            }

            // Failure
            value = null;
            // Any other report type yields false with a null value, matching the current handler.
            return false;
        }
    }

}
