/*
 * Defines two output-report writes, IBITTest and PBITTest. Each pairs a request with no payload
 * and a handler gated on the BITData supports flag. Each handler writes only the report type into
 * a buffer sized to that report's length, and the base write handler sends it.
 */
using SelbeVio.Events;

namespace SelbeVio
{
    class WriteIBITTestRequest : WriteOutputReportRequest<int>
    {
        /// <summary>
        /// The 0 fills the int parameter the base request requires; the formatter never reads it.
        /// </summary>
        public WriteIBITTestRequest(System.Threading.CancellationToken token, int retryCount = 10) :
                    base(OutputReport.IBITTest, 0, token, retryCount)
        { }
    }

    class WriteIBITTestRequestHandler : WriteOutputReportRequestHandler<int, WriteIBITTestRequest>
    {
        public WriteIBITTestRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, supports => supports.BITData)
        { }

        public override bool FormatWriteBuffer(WriteIBITTestRequest request, out byte[] data)
        {
            // GetLength gives the buffer size for this report, and only the report type is written
            // into it.
            var buffer = new DataBufferWriter((int)request.ReportType.GetLength());
            buffer.WriteEnum(request.ReportType);
            data = buffer.Data;
            return true;
        }
    }

    class WritePBITTestRequest : WriteOutputReportRequest<int>
    {
        public WritePBITTestRequest(System.Threading.CancellationToken token, int retryCount = 10) :
                    base(OutputReport.PBITTest, 0, token, retryCount)
        { }
    }

    class WritePBITTestRequestHandler : WriteOutputReportRequestHandler<int, WritePBITTestRequest>
    {
        public WritePBITTestRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, supports => supports.BITData)
        { }

        public override bool FormatWriteBuffer(WritePBITTestRequest request, out byte[] data)
        {
            // Built the same way as the IBITTest buffer, sized from PBITTest's own length.
            var buffer = new DataBufferWriter((int)request.ReportType.GetLength());
            buffer.WriteEnum(request.ReportType);
            data = buffer.Data;
            return true;
        }
    }
}
