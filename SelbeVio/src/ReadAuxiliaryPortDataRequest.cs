/*
 * Reads the auxiliary port configuration from the device and rebuilds an AuxiliaryPortData from
 * the reply. The handler passes a predicate on Supports.AuxiliaryPortData to its base. Unlike the
 * calibration reads, it uses sub-id framing whatever the Supports flags say. The reply is first
 * read field by field into locals. The packed mirror byte, parameter word and GPIO bytes are then
 * handed to the setters that expand them.
 */
using System.Threading;
using SelbeVio.Parsers;

namespace SelbeVio
{
    class ReadAuxiliaryPortDataRequest : ReadSubIdFeatureReportRequest<AuxiliaryPortData>
    {
        public ReadAuxiliaryPortDataRequest(CancellationToken token, int retryCount = 10) 
            : base(InFeatureReport.AuxiliaryPort, token, retryCount)
        {
        }
    }

    class ReadAuxiliaryPortDataRequestHandler : ReadSubIdFeatureReportRequestHandler<AuxiliaryPortData, ReadAuxiliaryPortDataRequest>
    {
        public ReadAuxiliaryPortDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, (supports)=>supports.AuxiliaryPortData, (InFeatureReport)GlobalValues.SUB_ID_REQUEST){}

        public override bool FormatWriteBuffer(ReadAuxiliaryPortDataRequest request, out byte[] data)
        {
            // The buffer always takes the SubID report's length and holds three header bytes:
            // Output, SubID, then the requested report.
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.SubID));
            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.SubID);
            writer.WriteEnum(request.ReportType);

            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadAuxiliaryPortDataRequest request, byte[] data, out AuxiliaryPortData value)
        {
            var reader = new DataBufferReader(data);
            reader.ReadEnum<OutFeatureReport>();// ignore, we only look at the cmd aspect
            var reportType = reader.ReadEnum<InFeatureReport>();

            // A reply for another report yields false with a null value.
            if (reportType == request.ReportType)
            {
                // Each UART block holds enable, function, mirror flags, the custom byte and the
                // 32-bit parameter word, in the same order the write handler emits them.
                var p1Enable = reader.ReadBoolean();
                var p1Function = reader.ReadEnum<AuxPortFunction>();
                var p1Flags = reader.ReadByte();
                var p1CustomField = reader.ReadByte();
                var p1Params = reader.ReadUInt32();

                var p2Enable = reader.ReadBoolean();
                var p2Function = reader.ReadEnum<AuxPortFunction>();
                var p2Flags = reader.ReadByte();
                var p2CustomField = reader.ReadByte();
                var p2Params = reader.ReadUInt32();

                var gpioEnable = reader.ReadBoolean();

                // GPIO pins arrive as Tx, Rx, Sel, in that order, each followed by two padding
                // bytes; Tx comes first on the wire even though the object lists Rx first.
                var gpioTx = reader.ReadByte();
                reader.SkipBytes(2); // skip two padding bytes
                var gpioRx = reader.ReadByte();
                reader.SkipBytes(2); // skip two padding bytes
                var gpioSel = reader.ReadByte();
                reader.SkipBytes(2); // skip two padding bytes


                // Setting MirrorFlag, Parameters and UartGpio splits each packed value into its
                // separate fields, so bits outside those layouts are lost at this point.
                value = new AuxiliaryPortData
                {
                    Port1 = new AuxiliaryPort
                    {
                        Enable = p1Enable,
                        Function = p1Function,
                        MirrorFlag = p1Flags,
                        CustomField = p1CustomField,
                        Parameters = p1Params,
                    },
                    Port2 = new AuxiliaryPort
                    {
                        Enable = p2Enable,
                        Function = p2Function,
                        MirrorFlag = p2Flags,
                        CustomField = p2CustomField,
                        Parameters = p2Params,
                    },
                    GpioEnable = gpioEnable,
                    GpioRx = new GpioPort { UartGpio = gpioRx },
                    GpioTx = new GpioPort { UartGpio = gpioTx },
                    GpioSel = new GpioPort { UartGpio = gpioSel },
                };
                return true;
            }

            value = null;
            return false;
        }
    }
}
