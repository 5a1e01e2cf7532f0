/*
 * Asks the device to reset its calibration through an acknowledged feature-report write whose body
 * is only the report id and one zero byte.
 */
using System.Threading;

namespace SelbeVio
{
    class ResetCalibrationRequest : WriteFeatureReportWithAckRequest<int>
    {
        /// <summary>
        /// FormatWriteBuffer never writes the int payload 0.
        /// </summary>
        public ResetCalibrationRequest(CancellationToken token, int retryCount = 10) : base(OutFeatureReport.ResetCalibration, 0, token, retryCount)
        {
        }
    }

    class ResetCalibrationRequestHandler : WriteFeatureReportWithAckRequestHandler<int, ResetCalibrationRequest>
    {
        public ResetCalibrationRequestHandler(SelbeVioApiRequestQueue q) : base(q) { }

        public override bool FormatWriteBuffer(ResetCalibrationRequest request, out byte[] data)
        {
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.ResetCalibration));

            writer.WriteEnum(OutFeatureReport.ResetCalibration);
            writer.WriteByte(0); // dummy pad out
            
            data = writer.Data;
            return true;
        }
    }
}
