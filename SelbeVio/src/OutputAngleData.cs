/*
 * Carries thirty angle values and the packet numbering for one DebugAngleData write.
 */
namespace SelbeVio
{
    public class OutputAngleData
    {
        public short[] AngleData = new short[30];
        public byte PacketNum, TotalPacketNum, PacketIndex;
    }
}
