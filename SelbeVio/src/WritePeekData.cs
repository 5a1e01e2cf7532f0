/*
 * Writes up to eight 4-byte words into device memory through the PokeMemory feature report, gated
 * on the PeekPokeData supports flag. The handler checks the target range and size. It then lays
 * out the report type, the address, the size and a fixed block of eight word slots for the base
 * handler to send.
 */
using SelbeVio.Events;

namespace SelbeVio
{
    class WritePokeDataRequest : WriteFeatureReportWithAckRequest<Models.PeekPokeMemoryData>
    {
        public WritePokeDataRequest(Models.PeekPokeMemoryData data, System.Threading.CancellationToken token, int retryCount = 10) :
            base(OutFeatureReport.PokeMemory, data, token, retryCount)
        { }
    }

    class WritePokeDataRequestHandler : WriteFeatureReportWithAckRequestHandler<Models.PeekPokeMemoryData, WritePokeDataRequest>
    {
        public WritePokeDataRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, supports => supports.PeekPokeData)
        { }

        public override bool FormatWriteBuffer(WritePokeDataRequest request, out byte[] data)
        {
            // Only the second of the two peek windows is accepted, and the last word written must
            // end at or below 0x20020000. With size 3 (4 words, 16 bytes) the highest address
            // allowed is 0x20020000 - 16 = 0x2001FFF0.
            if (request.Data.Address >= 0x20000020 && request.Data.Address <= 0x20020000 - ((request.Data.MemoryByteListSize + 1) * 4) &&
                request.Data.MemoryByteListSize < 8)
            {
                var buffer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(request.ReportType));
                buffer.WriteEnum(request.ReportType);
                buffer.WriteUInt32(request.Data.Address, false);
                buffer.WriteByte(request.Data.MemoryByteListSize);
                // All eight slots are always written, so the data length does not depend on the
                // size. Slots 0 through MemoryByteListSize come from the list and the rest are
                // zero; with size 1, slots 0 and 1 carry data and slots 2 to 7 are zeros. The list
                // must hold at least MemoryByteListSize + 1 entries for the indexing to succeed.
                for (int i = 0; i < 8; i++)
                {
                    if (i < request.Data.MemoryByteListSize + 1)
                    {
                        if (request.Data.MemoryByteList[i].Length == 4)
                        {
                            buffer.WriteByte(request.Data.MemoryByteList[i][0]);
                            buffer.WriteByte(request.Data.MemoryByteList[i][1]);
                            buffer.WriteByte(request.Data.MemoryByteList[i][2]);
                            buffer.WriteByte(request.Data.MemoryByteList[i][3]);
                        }
                        else
                        {
                            // If a list item doesn't contain 4 bytes, its slot is written as zeros
                            buffer.WriteByte(0);
                            buffer.WriteByte(0);
                            buffer.WriteByte(0);
                            buffer.WriteByte(0);
                        }
                    }
                    else
                    {
                        buffer.WriteByte(0);
                        buffer.WriteByte(0);
                        buffer.WriteByte(0);
                        buffer.WriteByte(0);
                    }
                }

                data = buffer.Data;
                return true;
            }

            // A rejected address or size returns false with no buffer.
            data = null;
            return false;
        }
    }
}
