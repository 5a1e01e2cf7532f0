using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// VM request corresponding to debugAngleDataEx command
    /// </summary>
    class WriteOutputAngleDataExRequest : WriteOutputReportRequest<OutputAngleDataEx>
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="data">The AngleData to write</param>
        /// <param name="token">The cancellation token </param>
        /// <param name="retryCount">The number of times to retry the request (default is 10)</param>
        public WriteOutputAngleDataExRequest(OutputAngleDataEx data, CancellationToken token, int retryCount = 10)
            : base(OutputReport.DebugAngleDataEx, data, token, retryCount)
        {
        }
    }

    /// <summary>
    /// VM request corresponding to debugAngleDataEx command
    /// </summary>
    class WriteOutputAngleDataExRequestHandler : WriteOutputReportRequestHandler<OutputAngleDataEx, WriteOutputAngleDataExRequest>
    {
        #region Constructor
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="q">The request queue</param>
        public WriteOutputAngleDataExRequestHandler(SelbeVioApiRequestQueue q)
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
        public override bool FormatWriteBuffer(WriteOutputAngleDataExRequest request, out byte[] data)
        {
            // The buffer is sized from the report's declared length. Fields are written in the
            // order the frame expects, so moving any write shifts every field after it.
            DataBufferWriter writer = new DataBufferWriter(OutReportExtensions.GetLength(OutputReport.DebugAngleDataEx));
            writer.WriteEnum(OutputReport.DebugAngleDataEx);
            // Exactly 30 signed angle values are sent, so AngleDataEx must hold at least 30
            // entries.
            for (byte i = 0; i < 30; ++i)
            {
                // Angle data
                writer.WriteInt16(request.Data.AngleDataEx[i]);
            }

            // increment packet number
            byte packetInfo = (byte)(((request.Data.PacketNum + 1) << 4) | request.Data.TotalPacketNum);
            // The high nibble carries the one-based packet number and the low nibble the total.
            // PacketNum 0 of 3 gives (1 << 4) | 3 = 0x13. Both must fit in four bits, so PacketNum
            // stays below 15 and TotalPacketNum below 16.
            writer.WriteByte(packetInfo);
            writer.WriteByte(request.Data.PacketIndex);
            data = writer.Data;
            return true;
        }
        #endregion
    }
}
