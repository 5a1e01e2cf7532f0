/*
 * Serializes an OutputAngleData packet into the DebugAngleData output report, gated on the
 * DataInjection support flag.
 */
namespace SelbeVio
{
    internal class WriteOutputAngleDataRequestHandler : WriteOutputReportRequestHandler<OutputAngleData, WriteOutputAngleDataRequest>
    {
        public WriteOutputAngleDataRequestHandler(SelbeVioApiRequestQueue q)
            : base(q, supports => supports.DataInjection)
        {

        }

        public override bool FormatWriteBuffer(WriteOutputAngleDataRequest request, out byte[] data)
        {
            DataBufferWriter writer = new DataBufferWriter((int)OutReportExtensions.GetLength(OutputReport.DebugAngleData));
            writer.WriteEnum(OutputReport.DebugAngleData);
            // Reads exactly 30 entries. A shorter AngleData array throws, which the base handler
            // turns into a FormattingWriteError.
            for (byte i = 0; i < 30; i++)
            {
                writer.WriteInt16(request.Data.AngleData[i]);
            }
            // Packs PacketNum + 1 into the high four bits and TotalPacketNum into the low four.
            // For example, 0 and 2 give 0x12. Each part must fit in four bits.
            byte totalPackets = (byte)(((request.Data.PacketNum + 1) << 4) | (request.Data.TotalPacketNum));
            writer.WriteByte(totalPackets);
            writer.WriteByte(request.Data.PacketIndex);
            data = writer.Data;
            return true;
        }
    }
}
