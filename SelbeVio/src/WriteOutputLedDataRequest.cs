using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// Data to send from debugLedData command
    /// </summary>
    public class OutputLedData
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public OutputLedData()
        {
        }
        /// <summary>
        /// LED steps and repeats
        /// </summary>
        public ushort[] LedData = new ushort[29];
        /// <summary>
        /// LED data mode: percent delta, delta or raw ADC
        /// </summary>
        public DebugLedMode LedMode;
        /// <summary>
        /// Current sensor ID
        /// </summary>
        public byte SensorId;
        /// <summary>
        /// Current packet number
        /// </summary>
        public byte PacketNum;
        /// <summary>
        /// Total packet number
        /// </summary>
        public byte TotalPacketNum;
        /// <summary>
        /// Current packet index
        /// </summary>
        public byte PacketIndex;
    }

    /// <summary>
    /// VM request corresponding to debugLedData command
    /// </summary>
    class WriteOutputLedDataRequest : WriteOutputReportRequest<OutputLedData>
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="data">The LedData to write</param>
        /// <param name="token">The cancellation token </param>
        /// <param name="retryCount">The number of times to retry the request (default is 10)</param>
        public WriteOutputLedDataRequest(OutputLedData data, CancellationToken token, int retryCount = 10)
            : base(OutputReport.DebugLedData, data, token, retryCount)
        {
        }
    }

    /// <summary>
    /// VM request corresponding to debugLedData command
    /// </summary>
    class WriteOutputLedDataRequestHandler : WriteOutputReportRequestHandler<OutputLedData, WriteOutputLedDataRequest>
    {
        #region Constructor
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="q">The request queue</param>
        public WriteOutputLedDataRequestHandler(SelbeVioApiRequestQueue q)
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
        public override bool FormatWriteBuffer(WriteOutputLedDataRequest request, out byte[] data)
        {
            // After the report id the layout is 29 LED words, one skipped byte, the sensor and
            // mode byte, then the 16-bit flow-control word.
            DataBufferWriter writer = new DataBufferWriter(OutReportExtensions.GetLength(OutputReport.DebugLedData));
            writer.WriteEnum(OutputReport.DebugLedData);
            // LedData must hold at least 29 entries, and only the first 29 are sent.
            for (byte i = 0; i < 29; ++i)
            {
                // LED steps and repeats
                writer.WriteUInt16(request.Data.LedData[i]);
            }
            // This leaves one byte unwritten so the sensor byte lands at its fixed offset.
            // Dropping it would shift every later field.
            writer.SkipBytes(1);

            // Percent and Delta are both sent as 0. Only Raw sets the flag, and any other mode
            // also falls back to 0.
            byte dataTypeFlag = 0;
            if (request.Data.LedMode == DebugLedMode.Percent || request.Data.LedMode == DebugLedMode.Delta) dataTypeFlag = 0; //percent delta
            else if (request.Data.LedMode == DebugLedMode.Raw) dataTypeFlag = 1;

            // SensorId is ORed in without a mask, so it must stay below 128 to keep clear of the
            // mode bit.
            byte currentSensorAndFlags = (byte)((dataTypeFlag << 7) | (request.Data.SensorId)); // top bit: 1 = raw ADC, 0 = percent delta
            writer.WriteByte(currentSensorAndFlags);

            // packet index (bits 10-15), packet number (bits 5-9), total packet number (bits 0-4)
            short packetFlowControlInfo = (short)(((request.Data.PacketIndex) << 10)
                                                | ((request.Data.PacketNum + 1) << 5)
                                                | (request.Data.TotalPacketNum));
            // With PacketIndex 2, PacketNum 0 and TotalPacketNum 3 the word is (2 << 10) | (1 <<
            // 5) | 3 = 0x0823. The index must stay below 64, and the one-based number and the
            // total below 32. An index of 32 or more sets the sign bit of the short.
            writer.WriteInt16(packetFlowControlInfo);
            data = writer.Data;
            return true;
        }
        #endregion
    }
}
