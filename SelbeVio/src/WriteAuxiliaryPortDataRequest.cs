/*
 * Writes AuxiliaryPortData to the device as an acknowledged feature report, in the same byte
 * layout the read handler parses. The handler passes a predicate on Supports.AuxiliaryPortData to
 * its base. The packed mirror byte, parameter word and GPIO bytes are computed from each object's
 * separate fields at the moment they are written.
 */
using System.Threading;

namespace SelbeVio
{
    class WriteAuxiliaryPortDataRequest : WriteFeatureReportWithAckRequest<AuxiliaryPortData>
    {
        public WriteAuxiliaryPortDataRequest(AuxiliaryPortData data, CancellationToken token, int retryCount = 10) 
            : base(OutFeatureReport.AuxiliaryPort, data, token, retryCount)
        {
        }
    }

    class WriteAuxiliaryPortDataRequestHandler : WriteFeatureReportWithAckRequestHandler<AuxiliaryPortData, WriteAuxiliaryPortDataRequest>
    {
        public WriteAuxiliaryPortDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, (supports) => supports.AuxiliaryPortData) { }


        public override bool FormatWriteBuffer(WriteAuxiliaryPortDataRequest request, out byte[] data)
        {
            var value = request.Data;
            // Only the two UART ports are checked: missing data or a missing port yields false and
            // a null buffer. The caller must set all three GPIO ports.
            if (value?.Port1 == null || value?.Port2 == null)
            {
                data = null;
                return false;
            }

            DataBufferWriter writer;
            if (Supports.HIDBuffer64Bytes)
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Output));
            else
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.AuxiliaryPort));

            // Both header bytes are written whatever Supports.SubId says, matching the fixed
            // sub-id framing of the read.
            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.AuxiliaryPort);


            //port 1
            writer.WriteBoolean(value.Port1.Enable);
            writer.WriteEnum(value.Port1.Function);
            writer.WriteByte(value.Port1.MirrorFlag);
            writer.WriteByte(value.Port1.CustomField); //custom field not used
            writer.WriteUInt32(value.Port1.Parameters);

            //port 2
            writer.WriteBoolean(value.Port2.Enable);
            writer.WriteEnum(value.Port2.Function);
            writer.WriteByte(value.Port2.MirrorFlag);
            writer.WriteByte(value.Port2.CustomField); //custom field not used
            writer.WriteUInt32(value.Port2.Parameters);

            //GPIO
            writer.WriteBoolean(value.GpioEnable);
            // The GPIO order is Tx, Rx, Sel, each followed by two skipped bytes, to match the read
            // layout.
            writer.WriteByte(value.GpioTx.UartGpio);
            writer.SkipBytes(2);
            writer.WriteByte(value.GpioRx.UartGpio);
            writer.SkipBytes(2);
            writer.WriteByte(value.GpioSel.UartGpio);
            writer.SkipBytes(2);

            data = writer.Data;
            return true;
        }
    }
}
