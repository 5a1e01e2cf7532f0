using System;
using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// Data to send from debugPlayback command
    /// </summary>
    public class OutputPlaybackData
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public OutputPlaybackData()
        {
        }
        /// <summary>
        /// Type of data to play back
        /// </summary>
        public byte PlaybackType;
        /// <summary>
        /// Index of the data to play back
        /// </summary>
        public byte PlayIndex;
    }

    /// <summary>
    /// VM request corresponding to debugPlayback command
    /// </summary>
    class WriteOutputPlaybackDataRequest : WriteOutputReportRequest<OutputPlaybackData>
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="data">The PlaybackData to write</param>
        /// <param name="token">The cancellation token </param>
        /// <param name="retryCount">The number of times to retry the request (default is 10)</param>
        public WriteOutputPlaybackDataRequest(OutputPlaybackData data, CancellationToken token, int retryCount = 10)
            : base(OutputReport.DebugPlayBackData, data, token, retryCount)
        {
        }
    }

    /// <summary>
    /// VM request corresponding to debugPlayback command
    /// </summary>
    class WriteOutputPlaybackDataRequestHandler : WriteOutputReportRequestHandler<OutputPlaybackData, WriteOutputPlaybackDataRequest>
    {
        #region Constructor
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="q">The request queue</param>
        public WriteOutputPlaybackDataRequestHandler(SelbeVioApiRequestQueue q)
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
        public override bool FormatWriteBuffer(WriteOutputPlaybackDataRequest request, out byte[] data)
        {
            // The payload is the playback-type byte followed by the play index, right after the
            // report id.
            DataBufferWriter writer = new DataBufferWriter(OutReportExtensions.GetLength(OutputReport.DebugPlayBackData));
            writer.WriteEnum(OutputReport.DebugPlayBackData);
            // Delta, Raw and DataTypeMix pass through. Any other PlaybackType is sent as 0 and the
            // request still succeeds. Unlike the clear command, playback also accepts the mixed
            // type.
            if ((request.Data.PlaybackType == (byte)SensorControlMode.Delta) ||
                (request.Data.PlaybackType == (byte)SensorControlMode.Raw) ||
                (request.Data.PlaybackType == (byte)SensorControlMode.DataTypeMix))
                writer.WriteByte(request.Data.PlaybackType);
            else
                writer.WriteByte((byte)0);

            // PlayIndex is sent as given, over its full byte range.
            writer.WriteByte(request.Data.PlayIndex);

            data = writer.Data;
            return true;
        }
        #endregion
    }
}
