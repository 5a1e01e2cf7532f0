/*
 * Wraps WaterReportData in an acknowledged write of the Water feature report, defaulting to ten
 * retries.
 */
using System.Threading;

namespace SelbeVio
{
    internal class WriteWaterReportDataRequest : WriteFeatureReportWithAckRequest<WaterReportData>
    {
        public WriteWaterReportDataRequest(WaterReportData data, CancellationToken token, int retryCount = 10)
            : base(OutFeatureReport.Water, data, token, retryCount)
        {

        }
    }
}
