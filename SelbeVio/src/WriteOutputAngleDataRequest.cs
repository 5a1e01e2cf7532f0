/*
 * Wraps an OutputAngleData packet in a write request for the DebugAngleData output report,
 * defaulting to ten retries.
 */
using System.Threading;

namespace SelbeVio
{
    internal class WriteOutputAngleDataRequest : WriteOutputReportRequest<OutputAngleData>
    {
        public WriteOutputAngleDataRequest(OutputAngleData data, CancellationToken token, int retryCount = 10)
            : base(OutputReport.DebugAngleData, data, token, retryCount)
        {

        }
    }
}
