/*
 * Reads a block of device memory through the PeekMemory sub-id feature report. The request carries
 * a PeekPokeMemoryData whose Address and MemoryByteListSize pick the block. The handler checks
 * that the block is in range and builds the outgoing buffer. The Process of
 * ReadSubIdFeatureReportRequestHandler sends that buffer and hands the reply bytes to
 * ParseReadBuffer, which fills a new PeekPokeMemoryData.
 */
using SelbeVio.Models;

namespace SelbeVio
{
    class ReadPeekDataRequest : ReadSubIdFeatureReportRequest<PeekPokeMemoryData>
    {
        public ReadPeekDataRequest(PeekPokeMemoryData data, System.Threading.CancellationToken token, int retryCount = 10) :
            base(InFeatureReport.PeekMemory, token, retryCount)
        {
            this.Data = data;
        }
        public PeekPokeMemoryData Data { get; private set; }
    }

    class ReadPeekDataRequestHandler : ReadSubIdFeatureReportRequestHandler<PeekPokeMemoryData, ReadPeekDataRequest>
    {
        /// <summary>
        /// Reads are gated on the PeekPokeData supports flag. The report id passed here is the
        /// handler's ReportId for the sub-id HID reads.
        /// </summary>
        public ReadPeekDataRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, supports => supports.PeekPokeData, InFeatureReport.PeekMemory)
        { }

        public override bool FormatWriteBuffer(ReadPeekDataRequest request, out byte[] data)
        {
            // The whole block must fit inside one of two address windows, counted up to the end of
            // its last word. MemoryByteListSize is the word count minus one. With size 7 that is 8
            // words (32 bytes), so the highest address allowed in the first window is 0x08100000 -
            // 32 = 0x080FFFE0.
            if (request.Data.Address >= 0x08020000 && request.Data.Address <= 0x08100000 - ((request.Data.MemoryByteListSize + 1) * 4) ||
                request.Data.Address >= 0x20000020 && request.Data.Address <= 0x20020000 - ((request.Data.MemoryByteListSize + 1) * 4))
            {
                // Sizes above 7 are refused. Returning false here makes Process answer
                // MalformedInput without sending anything.
                if (request.Data.MemoryByteListSize < 8)
                {
                    var buffer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.PeekMemory));
                    buffer.WriteEnum(request.ReportType);
                    buffer.WriteUInt32(request.Data.Address, false);
                    buffer.WriteByte(request.Data.MemoryByteListSize);
                    data = buffer.Data;
                    return true;
                }
            }

            data = null;
            return false;
        }

        public override bool ParseReadBuffer(ReadPeekDataRequest request, byte[] data, out PeekPokeMemoryData value)
        {
            var buffer = new DataBufferReader(data);
            var type = buffer.ReadEnum<InFeatureReport>();
            if (type == request.ReportType)
            {

                value = new PeekPokeMemoryData();
                // The reply is always read as eight 4-byte words, whatever size was requested.
                // Only MemoryByteList is filled; every other field keeps the value a new
                // PeekPokeMemoryData starts with. A reply too short for these reads throws, and
                // the base wrapper turns that into MalformedInput.
                for (int i = 0; i < 8; i++)
                {
                    value.MemoryByteList.Add(new byte[] { buffer.ReadByte(), buffer.ReadByte(), buffer.ReadByte(), buffer.ReadByte() });
                }
                return true;
            }

            value = null;
            return false;
        }
    }
}
