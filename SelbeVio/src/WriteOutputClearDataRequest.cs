using System;
using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// Data to send from debugClearData command
    /// </summary>
    public class OutputClearData
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public OutputClearData()
        {
        }
        /// <summary>
        /// Type of data to clear
        /// </summary>
        public byte ClearType;
    }

    /// <summary>
    /// VM request corresponding to debugClearData command
    /// </summary>
    class WriteOutputClearDataRequest : WriteOutputReportRequest<OutputClearData>
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="data">The ClearData to write</param>
        /// <param name="token">The cancellation token </param>
        /// <param name="retryCount">The number of times to retry the request (default is 10)</param>
        public WriteOutputClearDataRequest(OutputClearData data, CancellationToken token, int retryCount = 10)
            : base(OutputReport.DebugPlayBackData, data, token, retryCount)
        {
        }
    }

    /// <summary>
    /// VM request corresponding to debugClearData command
    /// </summary>
    class WriteOutputClearDataRequestHandler : WriteOutputReportRequestHandler<OutputClearData, WriteOutputClearDataRequest>
    {
        #region Constructor
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="q">The request queue</param>
        public WriteOutputClearDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q, supports => supports.DataInjection)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Format the supplied request into a buffer
        /// </summary>
        /// <param name="request">The request to use</param>
        /// <param name="data">The buffer to be written</param>
        /// <returns>true if the buffer was formatted correctly, false if a problem was detected</returns>
        public override bool FormatWriteBuffer(WriteOutputClearDataRequest request, out byte[] data)
        {
            // The buffer length and the report id both come from DebugClearData. The payload is a
            // single clear-type byte after the id.
            DataBufferWriter writer = new DataBufferWriter(OutReportExtensions.GetLength(OutputReport.DebugClearData));
            writer.WriteEnum(OutputReport.DebugClearData);
            // Only Delta and Raw pass through unchanged. Any other ClearType is sent as 0 instead
            // of failing the request, so this method always returns true.
            if ((request.Data.ClearType == (byte)SensorControlMode.Delta) || (request.Data.ClearType == (byte)SensorControlMode.Raw))
                writer.WriteByte(request.Data.ClearType);
            else
                writer.WriteByte((byte)0);

            data = writer.Data;
            return true;
        }
        #endregion
    }

}
