/*
 * Wraps TouchTransformData in an acknowledged write of the TouchTransform feature report,
 * defaulting to ten retries.
 */
using System.Threading;

namespace SelbeVio
{
    internal class WriteTouchTransformDataRequest : WriteFeatureReportWithAckRequest<TouchTransformData>
    {
        public WriteTouchTransformDataRequest(TouchTransformData data, CancellationToken token, int retryCount = 10)
            : base(OutFeatureReport.TouchTransform, data, token, retryCount)
        {

        }
    }
}
