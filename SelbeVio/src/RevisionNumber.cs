/*
 * Reads two two-part version numbers into RevisionNumberData, one from the Revision_Number report
 * and one from the VisionNumber report. Both handlers send a request holding just the report type
 * and then check the first byte of the reply. The revision reply has its major and minor bytes
 * back to back, while the vision reply has one skipped byte before each.
 */
using System;
using System.Threading;

namespace SelbeVio
{
    public class RevisionNumberData
    {
        public byte MajorRevision;
        public byte MinorRevision;

        /// <summary>
        /// Minor is padded to at least two digits: major 2 and minor 5 give "2.05", and minor 123
        /// gives "2.123".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}.{1:D2}", MajorRevision, MinorRevision);
        }
    }

    class ReadRevisionNumberDataRequest : ReadFeatureReportRequest<RevisionNumberData>
    {
        public ReadRevisionNumberDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.Revision_Number, token, retryCount)
        { }
    }

    class ReadVisionNumberDataRequest : ReadFeatureReportRequest<RevisionNumberData>
    {
        public ReadVisionNumberDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.VisionNumber, token, retryCount)
        { }
    }

    class ReadRevisionNumberDataRequestHandler : ReadFeatureReportRequestHandler<RevisionNumberData, ReadRevisionNumberDataRequest>
    {
        public ReadRevisionNumberDataRequestHandler(SelbeVioApiRequestQueue q) : base(q)
        {
        }

        public override bool FormatDataRequestBuffer(ReadRevisionNumberDataRequest request, out byte[] data)
        {
            // Devices with 64-byte HID buffers use the Output report's length; other devices use
            // the revision request's length.
            var reportLength = Supports.HIDBuffer64Bytes ?
                GetOutFeatureReportBufferLength(OutFeatureReport.Output) :
                GetOutFeatureReportBufferLength(OutFeatureReport.RevisionNumberRequest);
            var writer = new DataBufferWriter((int)reportLength);

            // Only one byte, the report type, is written.
            writer.WriteEnum(request.ReportType);

            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadRevisionNumberDataRequest request, byte[] data, out RevisionNumberData value)
        {
            var reader = new DataBufferReader(data);
            var reportType = reader.ReadEnum<InFeatureReport>();

            // Checks against the fixed Revision_Number report rather than the request, whose
            // constructor always sets that type.
            if (reportType == InFeatureReport.Revision_Number)
            {
                value = new RevisionNumberData
                {
                    MajorRevision = reader.ReadByte(),
                    MinorRevision = reader.ReadByte(),
                };
                return true;
            }

            value = null;
            return false;
        }
    }

    class ReadUartRevisionNumberDataRequestHandler : ReadFeatureReportRequestHandler<RevisionNumberData, ReadVisionNumberDataRequest>
    {
        public ReadUartRevisionNumberDataRequestHandler(SelbeVioApiRequestQueue q) : base(q)
        {
        }

        public override bool FormatDataRequestBuffer(ReadVisionNumberDataRequest request, out byte[] data)
        {
            // This request always uses the VisionNumberRequest report's length, with no 64-byte
            // case.
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.VisionNumberRequest));

            writer.WriteEnum(request.ReportType);

            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadVisionNumberDataRequest request, byte[] data, out RevisionNumberData value)
        {
            var reader = new DataBufferReader(data);
            var reportType = reader.ReadEnum<InFeatureReport>();

            if (reportType == InFeatureReport.VisionNumber)
            {
                value = new RevisionNumberData();
                // A byte precedes each of major and minor and is skipped. Example: a reply of
                // VisionNumber, x, 3, y, 7 gives "3.07".
                reader.SkipBytes(1);
                value.MajorRevision = reader.ReadByte();
                reader.SkipBytes(1);
                value.MinorRevision = reader.ReadByte();
                return true;
            }

            value = null;
            return false;
        }
    }

}
