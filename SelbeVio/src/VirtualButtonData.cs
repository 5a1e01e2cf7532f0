/*
 * Reads and writes one virtual button's configuration: its id, type, screen rectangle and a
 * control byte sequence kept in the model as a hex string. On both paths the id picks one of eight
 * report ids, and every id above 6 shares the eighth. Writing turns the hex string into bytes
 * capped at 50, and reading turns received bytes back into uppercase hex. A value such as "0a1b"
 * is written as 0x0A 0x1B and read back as "0A1B".
 */
using SelbeVio.Models;
using SelbeVio.Utils;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace SelbeVio
{
    public class VirtualButtonData
    {
        public byte Id { get; set; }
        public VirtualButtonType Type { get; set; }
        /// <summary>
        /// Defaults to an all-zero rectangle, so a new instance has a Button to format.
        /// </summary>
        public ScreenMask Button { get; set; } = new ScreenMask() { Top = 0, Left = 0, Bottom = 0, Right = 0 };
        /// <summary>
        /// Hex digits, two per byte. Empty or whitespace means the write sends no control length or
        /// bytes.
        /// </summary>
        public string Control { get; set; } = String.Empty;
    }

    internal class ReadVirtualButtonDataRequest : ReadSubIdFeatureReportRequest<VirtualButtonData>
    {
        public ReadVirtualButtonDataRequest(byte id, CancellationToken token, int retryCount = 10) : base(GetVirtualButtonInputFeatureReport(id), token, retryCount) { Id = id; }

        public byte Id { get; private set; }

        /// <summary>
        /// Ids 0 to 6 map to the first seven reports; every other value, for example 7 or 200,
        /// falls to VirtualButton8.
        /// </summary>
        private static InFeatureReport GetVirtualButtonInputFeatureReport(byte id)
        {
            switch (id)
            {
                case 0x00: return InFeatureReport.VirtualButton1;
                case 0x01: return InFeatureReport.VirtualButton2;
                case 0x02: return InFeatureReport.VirtualButton3;
                case 0x03: return InFeatureReport.VirtualButton4;
                case 0x04: return InFeatureReport.VirtualButton5;
                case 0x05: return InFeatureReport.VirtualButton6;
                case 0x06: return InFeatureReport.VirtualButton7;
                default: return InFeatureReport.VirtualButton8;
            }
        }
    }

    internal class ReadVirtualButtonDataRequestHandler : ReadSubIdFeatureReportRequestHandler<VirtualButtonData, ReadVirtualButtonDataRequest>
    {
        public ReadVirtualButtonDataRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, supports => supports.VirtualButtonData, InFeatureReport.SubIdGeneralDataRequestResponse) { }

        public override bool FormatWriteBuffer(ReadVirtualButtonDataRequest request, out byte[] data)
        {
            // When the device does not use a single sub id, the request grows by one byte to carry
            // the button id after the report type.
            var output = new DataBufferWriter(GetOutFeatureReportBufferLength(OutFeatureReport.SubID) + (Supports.VirtualButtonSingleSubId ? 0 : 1));
            output.WriteEnum(OutFeatureReport.Output);
            output.WriteEnum(OutFeatureReport.SubID);
            output.WriteEnum(request.ReportType);

            if (!Supports.VirtualButtonSingleSubId)
            {
                output.WriteByte(request.Id);
            }

            data = output.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadVirtualButtonDataRequest request, byte[] data, out VirtualButtonData value)
        {
            var buffer = new DataBufferReader(data);
            // Consumes the leading OutFeatureReport field unchecked, so the report type comparison
            // reads the next field.
            buffer.ReadEnum<OutFeatureReport>();

            if (buffer.ReadEnum<InFeatureReport>() == request.ReportType)
            {
                value = new VirtualButtonData();
                value.Id = buffer.ReadByte();
                value.Type = buffer.ReadEnum<VirtualButtonType>();
                buffer.SkipBytes(1); // skip position key
                // Edges come in the order Left, Top, Right, Bottom, each a little-endian UInt16
                // converted by MaskUtils. The write handler emits them in the same order.
                value.Button = new ScreenMask()
                {
                    Left = MaskUtils.DataToScreenMask(buffer.ReadUInt16()),
                    Top = MaskUtils.DataToScreenMask(buffer.ReadUInt16()),
                    Right = MaskUtils.DataToScreenMask(buffer.ReadUInt16()),
                    Bottom = MaskUtils.DataToScreenMask(buffer.ReadUInt16()),
                };

                // The length byte is taken as is, with no 50-byte cap; ReadData only shortens it
                // when the reply ends first.
                var dataLength = buffer.ReadByte();
                var dataBytes = buffer.ReadData(dataLength);
                // BitConverter.ToString gives "0A-1B" for bytes 0x0A 0x1B. Dropping the dashes
                // yields "0A1B", the same form GetControl parses on write.
                value.Control = BitConverter.ToString(dataBytes).Replace("-", string.Empty);
                return true;
            }

            value = null;
            return false;
        }
    }

    internal class WriteVirtualButtonDataRequest : WriteFeatureReportWithAckRequest<VirtualButtonData>
    {
        public WriteVirtualButtonDataRequest(VirtualButtonData data, CancellationToken token, int retryCount = 10) :
            base(GetVirtualButtonOutputFeatureReport(data.Id), data, token, retryCount) { }

        /// <summary>
        /// Same mapping as the read request, so ids 7 and above all write VirtualButton8.
        /// </summary>
        private static OutFeatureReport GetVirtualButtonOutputFeatureReport(byte id)
        {
            switch (id)
            {
                case 0x00: return OutFeatureReport.VirtualButton1;
                case 0x01: return OutFeatureReport.VirtualButton2;
                case 0x02: return OutFeatureReport.VirtualButton3;
                case 0x03: return OutFeatureReport.VirtualButton4;
                case 0x04: return OutFeatureReport.VirtualButton5;
                case 0x05: return OutFeatureReport.VirtualButton6;
                case 0x06: return OutFeatureReport.VirtualButton7;
                default: return OutFeatureReport.VirtualButton8;
            }
        }
    }

    internal class WriteVirtualButtonDataRequestHandler : WriteFeatureReportWithAckRequestHandler<VirtualButtonData, WriteVirtualButtonDataRequest>
    {
        public WriteVirtualButtonDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.VirtualButtonData) { }

        public override bool FormatWriteBuffer(WriteVirtualButtonDataRequest request, out byte[] data)
        {
            var output = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.Output));
            output.WriteEnum(OutFeatureReport.Output);
            output.WriteEnum(request.ReportType);
            output.WriteByte(request.Data.Id);
            output.WriteEnum(request.Data.Type);
            // The position key byte is passed over rather than written, matching the byte
            // ParseReadBuffer skips.
            output.SkipBytes(1); // skip position key
            output.WriteUInt16(MaskUtils.ScreenMaskToData(request.Data.Button.Left));
            output.WriteUInt16(MaskUtils.ScreenMaskToData(request.Data.Button.Top));
            output.WriteUInt16(MaskUtils.ScreenMaskToData(request.Data.Button.Right));
            output.WriteUInt16(MaskUtils.ScreenMaskToData(request.Data.Button.Bottom));

            const int maxControlLength = 50;
            // A null, empty or whitespace Control writes neither a length byte nor data, so the
            // report ends after the four edges.
            if (!string.IsNullOrWhiteSpace(request.Data.Control))
            {
                byte[] controlData = GetControl(request.Data.Control);
                // Longer sequences are cut to their first 50 bytes with a length of 50: 60 parsed
                // bytes send length 50 followed by bytes 0 to 49.
                if (controlData.Length > maxControlLength)
                {
                    output.WriteByte(maxControlLength);
                    byte[] maxLengthControlData = new byte[maxControlLength];
                    Array.Copy(controlData, maxLengthControlData, maxControlLength);
                    output.WriteData(maxLengthControlData);
                }
                else
                {
                    // A string that failed to parse arrives here as an empty array and sends a
                    // length of 0.
                    output.WriteByte((byte)controlData.Length);
                    output.WriteData(controlData);
                }
            }

            data = output.Data;
            return true;
        }

        private static byte[] GetControl(string s)
        {
            byte[] stream = new byte[0];
            try
            {
                // The regex adds a comma after each full pair only, so an odd trailing character
                // stands alone. "ABC" becomes "AB,C", giving bytes 0xAB and 0x0C.
                stream = Regex.Replace(s, ".{2}", "$0,") // two digits, add comma (AABBCC -> AA,BB,CC,)
                         .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) // split string into multiple parts (AA,BB,CC)
                         .Where(x => !string.IsNullOrWhiteSpace(x)) // prevent any string that's empty
                         .Select(x => Convert.ToByte(x, 16)) // converted hexadecimal in string to byte (AA,BB,CC -> AA)
                         .ToArray();
            }
            catch (Exception) {
                // A pair that is not valid hex, such as "ZZ", throws inside the chain before
                // stream is assigned. The result is then an empty array rather than the bytes
                // parsed so far.
                return stream;
            }
            return stream;
        }
    }
}
