/*
 * Reads the water rejection settings by sending a SubID query for the Water feature report and
 * parsing the reply into a WaterReportData. The base class is given the WaterReportData support
 * flag and the Water report id.
 */
namespace SelbeVio
{
    internal class ReadWaterReportDataRequestHandler : ReadSubIdFeatureReportRequestHandler<WaterReportData, ReadWaterReportDataRequest>
    {
        public ReadWaterReportDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q, supports => supports.WaterReportData, InFeatureReport.Water)
        {

        }

        public override bool FormatWriteBuffer(ReadWaterReportDataRequest request, out byte[] data)
        {
            // The query is sized by the SubID output report and carries Output, SubID and the
            // requested report id, in that order.
            DataBufferWriter writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.SubID));
            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.SubID);
            writer.WriteEnum(request.ReportType);
            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadWaterReportDataRequest request, byte[] data, out WaterReportData value)
        {
            var reader = new DataBufferReader(data);

            // The first enum of the reply is read only to move past it; the second must match the
            // requested report id.
            reader.ReadEnum<OutFeatureReport>();
            InFeatureReport enumValue = reader.ReadEnum<InFeatureReport>();
            if (enumValue == request.ReportType)
            {
                value = new WaterReportData();
                value.WaterRejectMode = reader.ReadEnum<WaterRejectMode>();
                value.WaterRejectAmount = reader.ReadByte();
                value.WaterShadowMinimumArea = reader.ReadUInt16();
                value.WaterShadowMaximumArea = reader.ReadUInt16();
                return true;
            }
            // A reply for some other report yields null and false.
            value = null;
            return false;
        }
    }
}
