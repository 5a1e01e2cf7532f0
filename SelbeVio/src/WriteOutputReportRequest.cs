using SelbeVio.Events;
using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// A generic output-report write. It completes with an AcknowledgeEvent that carries the report
    /// ID and the outcome.
    /// </summary>
    internal class WriteOutputReportRequest<TParameter> : SelbeVioApiRequest<AcknowledgeEvent>
    {
        public WriteOutputReportRequest(OutputReport t, TParameter data, CancellationToken token, int retryCount = 10)
        {
            this.ReportType = t;
            this.Data = data;
            this.Token = token;
            // Only the HID path in WriteOutputReportRequestHandler passes RetryCount on. UART
            // writes do not receive it.
            this.RetryCount = retryCount;
        }

        /// <summary>
        /// Gets the Output Report type.
        /// </summary>
        public OutputReport ReportType { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public TParameter Data { get; private set; }

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        public CancellationToken Token { get; private set; }

        /// <summary>
        /// Gets the number of retries.
        /// </summary>
        public int RetryCount { get; private set; }
    }
}
