/*
 * Sends the reboot command as a feature report through the plain write base class, not the
 * acknowledged variant that the calibration writes use.
 */
using System.Threading;

namespace SelbeVio
{
    class RebootRequest : WriteFeatureReportRequest<int>
    {
        /// <summary>
        /// The int payload is 0 and never reaches the buffer.
        /// </summary>
        public RebootRequest(CancellationToken token, int retryCount = 10) : base(OutFeatureReport.Reboot, 0, token, retryCount)
        {
        }
    }

    class RebootRequestHandler : WriteFeatureReportRequestHandler<int, RebootRequest>
    {
        public RebootRequestHandler(SelbeVioApiRequestQueue q) : base(q) { }

        public override bool FormatWriteBuffer(RebootRequest request, out byte[] data)
        {
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Reboot));
            writer.WriteEnum(OutFeatureReport.Reboot);
            writer.WriteByte(0); // don't care
            
            data = writer.Data;
            return true;
        }
    }
}
