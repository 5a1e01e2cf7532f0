/*
 * Encodes WaterReportData into the Water feature report, writing its fields in the same order that
 * ReadWaterReportDataRequestHandler parses them back.
 */
namespace SelbeVio
{
    internal class WriteWaterReportDataRequestHandler : WriteFeatureReportWithAckRequestHandler<WaterReportData, WriteWaterReportDataRequest>
    {
        public WriteWaterReportDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q, supports => supports.WaterReportData)
        {

        }

        public override bool FormatWriteBuffer(WriteWaterReportDataRequest request, out byte[] data)
        {
            DataBufferWriter writer;
            // With 64-byte HID buffers the report is sized like the Output report; otherwise it is
            // sized by Water's own length.
            if (Supports.HIDBuffer64Bytes)
            {
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Output));
            }
            else
            {
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Water));
            }

            // Unlike the touch transform writer, this writes the Output prefix whether or not sub
            // ids are supported.
            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.Water);
            writer.WriteEnum(request.Data.WaterRejectMode);
            writer.WriteByte(request.Data.WaterRejectAmount);
            writer.WriteUInt16(request.Data.WaterShadowMinimumArea);
            writer.WriteUInt16(request.Data.WaterShadowMaximumArea);
            data = writer.Data;
            return true;
        }
    }
}
