using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// Data is a slave id, or -1 for the default device.
    /// </summary>
    class WriteHidDetachRequest : WriteFeatureReportRequest<short>
    {
        public WriteHidDetachRequest(short slaveId, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.DFU, slaveId, token, retryCount)
        {
        }
    }

    class WriteHidDetachRequestHandler : WriteFeatureReportRequestHandler<short, WriteHidDetachRequest>
    {
        public WriteHidDetachRequestHandler(SelbeVioApiRequestQueue q) : base(q, (supports) => supports.HidDetach) { }

        public override bool FormatWriteBuffer(WriteHidDetachRequest request, out byte[] data)
        {
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.DFU));

            writer.WriteEnum(OutFeatureReport.DFU);
            // A value of -1 writes marker 0xAA and a zero byte. Any other value writes 0xBB
            // followed by the low byte of the id, so only 0-255 address distinct devices. For
            // example, 0x0102 is sent as 0x02.
            if (request.Data == -1)//non-serial version will get the first device -- the allocated device
            {
                writer.WriteByte(0xAA); // dummy pad out -- needed by non-serial fw -  this is the way it detects if you are requesting with a slaveId
                writer.WriteByte(0); // dummy pad out
            }
            else//serial version will get the device according to the slaveId provided
            {
                writer.WriteByte(0xBB); // marker -- the fw detects from this that a slaveId follows
                writer.WriteByte((byte)request.Data); // slave id
            }
            
            data = writer.Data;
            return true;
        }
    }
}
