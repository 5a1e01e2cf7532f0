/*
 * Carries one feature-report write: the report to send, its payload, the cancellation token and a
 * retry count. It is answered by an AcknowledgeEvent with no value.
 */
using System.Threading;
using SelbeVio.Events;

namespace SelbeVio
{
    class WriteFeatureReportRequest<TParameter> : SelbeVioApiRequest<AcknowledgeEvent>
    {
        public WriteFeatureReportRequest(OutFeatureReport t, TParameter data, System.Threading.CancellationToken token, int retryCount = 10) :
            base()
        {
            this.ReportType = t;
            // Data is stored as given; turning it into bytes is left to the handler's
            // FormatWriteBuffer.
            this.Data = data;
            this.Token = token;
            this.RetryCount = retryCount;
        }
        public OutFeatureReport ReportType { get; private set; }
        public TParameter Data { get; private set; }
        public System.Threading.CancellationToken Token { get; private set; }
        public int RetryCount { get; private set; }
    }
}
