/*
 * Encodes TouchTransformData into the TouchTransform feature report in one of two forms. In
 * transform mode it writes gains and offsets laid out in a fixed nine-value grid; otherwise it
 * writes a full nine-value matrix.
 */
using System;

namespace SelbeVio
{
    internal class WriteTouchTransformDataRequestHandler : WriteFeatureReportWithAckRequestHandler<TouchTransformData, WriteTouchTransformDataRequest>
    {
        public WriteTouchTransformDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q, supports => supports.TouchTransformData, 50, 50)
        {

        }

        public override bool FormatWriteBuffer(WriteTouchTransformDataRequest request, out byte[] data)
        {
            DataBufferWriter writer;
            // With 64-byte HID buffers the report is sized like Output; otherwise it is sized by
            // TouchTransform's own length.
            if (Supports.HIDBuffer64Bytes)
            {
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Output));                
            }
            else
            {
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.TouchTransform));
            }

            // The Output prefix is written only when the device supports sub ids; without it, the
            // report id comes first.
            if (Supports.SubId)
            {
                writer.WriteEnum(OutFeatureReport.Output);
            }

            writer.WriteEnum(OutFeatureReport.TouchTransform);
            writer.WriteBoolean(request.Data.TransformMode);
            writer.WriteBoolean(request.Data.MacTransformEnable);
            writer.WriteEnum(request.Data.ScreenOrientation);

            if (request.Data.TransformMode)
            {
                // The value is scaled, then truncated to Int32. A gain of 1.2345 becomes 123.45,
                // stays 123.45 after rounding to two places, and the cast drops the fraction to
                // give 123.
                writer.WriteInt32((Int32)Math.Round(request.Data.TouchPositionGainX * 100f, 2));
                writer.WriteInt32(0);
                // Offsets are scaled by 10000, so 0.0125 is sent as 125.
                writer.WriteInt32((Int32)Math.Round(request.Data.TouchPositionOffsetX * 10000f, 2));
                writer.WriteInt32(0);
                writer.WriteInt32((Int32)Math.Round(request.Data.TouchPositionGainY * 100f, 2));
                writer.WriteInt32((Int32)Math.Round(request.Data.TouchPositionOffsetY * 10000f, 2));
                writer.WriteInt32(0);
                writer.WriteInt32(0);
                // The grid is written in this order: gain X, 0, offset X, 0, gain Y, offset Y, 0,
                // 0, 1.
                writer.WriteInt32(1);
            }
            else
            {
                // Matrix entries use a 100000 scale with no rounding, so the cast truncates toward
                // zero.
                writer.WriteInt32((Int32)(request.Data.M11 * 100000));
                writer.WriteInt32((Int32)(request.Data.M12 * 100000));
                writer.WriteInt32((Int32)(request.Data.M13 * 100000));
                writer.WriteInt32((Int32)(request.Data.M21 * 100000));
                writer.WriteInt32((Int32)(request.Data.M22 * 100000));
                writer.WriteInt32((Int32)(request.Data.M23 * 100000));
                writer.WriteInt32((Int32)(request.Data.M31 * 100000));
                writer.WriteInt32((Int32)(request.Data.M32 * 100000));
                writer.WriteInt32((Int32)(request.Data.M33 * 100000));
            }

            data = writer.Data;
            return true;
        }
    }
}
