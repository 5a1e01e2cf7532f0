/*
 * Reads and writes the device serial number as UTF-16 little-endian text over sub-id feature
 * reports; both handlers pass a predicate on Supports.SerialNumberData to their bases. The read
 * takes a fixed 30-byte field and cuts it at the first NUL. The write truncates the string to 15
 * characters, which is also 30 bytes, so a written number fits the field the read takes.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using SelbeVio.Parsers;

namespace SelbeVio
{
    public class SerialNumberData
    {
        public string SerialNumber;
    }
    class ReadSerialNumberDataRequest : ReadSubIdFeatureReportRequest<SerialNumberData>
    {
        public ReadSerialNumberDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.Serial, token, retryCount)
        {
        }
    }

    class ReadSerialNumberDataRequestHandler : ReadSubIdFeatureReportRequestHandler<SerialNumberData, ReadSerialNumberDataRequest>
    {
        public ReadSerialNumberDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, (supports) => supports.SerialNumberData, (InFeatureReport)GlobalValues.SUB_ID_REQUEST) { }

        public override bool FormatWriteBuffer(ReadSerialNumberDataRequest request, out byte[] data)
        {
            // Always uses sub-id framing: Output, SubID, then the requested report type.
            var writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.SubID));

            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.SubID);
            writer.WriteEnum(request.ReportType);

            data = writer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadSerialNumberDataRequest request, byte[] data, out SerialNumberData value)
        {
            var reader = new DataBufferReader(data);
            reader.ReadEnum<OutFeatureReport>();// ignore, we only look at the cmd aspect
            var reportType = reader.ReadEnum<InFeatureReport>();

            if (reportType == request.ReportType)
            {
                reader.ReadByte(); //IsProgramMode
                // The 30 bytes hold 15 UTF-16 code units, and only the text before the first NUL
                // is kept. Example: the bytes for "AB" followed by zeros give "AB", and a field
                // with no NUL gives all 15 characters.
                var serialNumber = reader.ReadData(30);

                value = new SerialNumberData()
                {
                    SerialNumber = Encoding.Unicode.GetString(serialNumber).Split('\0').First()
                };
                return true;
            }

            value = null;
            return false;
        }
    }

    class WriteSerialNumberDataRequest : WriteFeatureReportWithAckRequest<SerialNumberData>
    {
        public WriteSerialNumberDataRequest(SerialNumberData data, CancellationToken token, int retryCount = 10) : base(OutFeatureReport.Serial, data, token, retryCount)
        {
        }
    }

    class WriteSerialNumberDataRequestHandler : WriteFeatureReportWithAckRequestHandler<SerialNumberData, WriteSerialNumberDataRequest>
    {
        public WriteSerialNumberDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, (supports) => supports.SerialNumberData) { }

        public override bool FormatWriteBuffer(WriteSerialNumberDataRequest request, out byte[] data)
        {
            DataBufferWriter writer;
            // Devices with 64-byte buffers use the Output report's length; other devices use the
            // Serial report's length.
            if (Supports.HIDBuffer64Bytes)
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Output));
            else
                writer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Serial));

            // Both header bytes are written whatever Supports.SubId says.
            writer.WriteEnum(OutFeatureReport.Output);
            writer.WriteEnum(OutFeatureReport.Serial);

            var serialString = request.Data.SerialNumber;
            // SerialNumber must not be null. Truncation counts UTF-16 code units, so the 15 units
            // kept encode to at most 30 bytes.
            if (serialString.Length > 15)
                serialString = serialString.Substring(0, 15);
            var serialData = Encoding.Unicode.GetBytes(serialString);
            writer.WriteData(serialData);

            data = writer.Data;
            return true;
        }
    }
}
