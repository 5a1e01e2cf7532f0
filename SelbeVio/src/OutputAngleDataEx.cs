/*
 * Has the same shape as OutputAngleData, holding thirty extended angle values instead.
 */
namespace SelbeVio
{
    public class OutputAngleDataEx
    {
        public short[] AngleDataEx = new short[30];
        public byte PacketNum, TotalPacketNum, PacketIndex;        
    }
}
