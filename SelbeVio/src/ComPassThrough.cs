/*
 * Moves pass-through input packets to and from the device as feature reports. The write path
 * checks a ComPassThroughData and lays it out as report header, packet type, length byte and
 * payload, then sends it through the acknowledged write base handler. The read path sends a SubID
 * request naming the ComPassThrough report and decodes the reply into a new ComPassThroughData.
 * Both handlers register against the ComPassThroughData support flag. MaxPayloadSize is enforced
 * on write and clamped on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SelbeVio
{
    /// <summary>
    /// For sending Gesture, Mouse, Keyboard packets to emulate the same input on the Windows e.g. touch or keyboard input.
    /// All Keyboard control will be represented using HID Usage Table standards.
    /// </summary>
    public class ComPassThroughData
    {
        /// <summary>
        /// Shared limit: Validate rejects larger payloads on write, and ParseReadBuffer clamps the
        /// received length to it on read.
        /// </summary>
        public const int MaxPayloadSize = 50;
        public ComPassThroughPacketType PacketType;
        public ComPassThroughKeyboardModifier KeyboardModifier;
        /// <summary>
        /// Starts empty. The capacity only preallocates and does not cap how many bytes can be
        /// added, which is why Validate checks Count.
        /// </summary>
        public List<byte> Payload = new List<byte>(MaxPayloadSize);
    }

    internal class WriteComPassThroughDataRequest : WriteFeatureReportWithAckRequest<ComPassThroughData>
    {
        public WriteComPassThroughDataRequest(ComPassThroughData data, CancellationToken token, int retryCount = 10) :
            base(OutFeatureReport.ComPassThrough, data, token, retryCount) { }
    }

    internal class WriteComPassThroughDataRequestHandler : WriteFeatureReportWithAckRequestHandler<ComPassThroughData, WriteComPassThroughDataRequest>
    {
        public WriteComPassThroughDataRequestHandler(SelbeVioApiRequestQueue q) : base(q, supports => supports.ComPassThroughData) {}

        public override void Validate(ISelbeVioDevice device, WriteComPassThroughDataRequest request)
        {
            // A null Data is rejected here before FormatWriteBuffer dereferences it; an empty
            // Payload passes.
            if (request.Data == null) { throw new ArgumentNullException("request"); }
            // Exactly 50 bytes is allowed; 51 or more throws.
            if (request.Data.Payload.Count > ComPassThroughData.MaxPayloadSize) { throw new ArgumentException(string.Format("Maximum payload size for {0} is {1}", "request", ComPassThroughData.MaxPayloadSize)); }
        }

        public override bool FormatWriteBuffer(WriteComPassThroughDataRequest request, out byte[] data)
        {
            var output = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.ComPassThrough));
            output.WriteEnum(OutFeatureReport.Output);
            output.WriteEnum(OutFeatureReport.ComPassThrough);
            output.WriteEnum(request.Data.PacketType);

            // For keyboard packets the modifier byte sits between the length byte and the payload
            // and is counted in the length: three key bytes give length 4, then the modifier, then
            // the three bytes.
            if (request.Data.PacketType == ComPassThroughPacketType.Keyboard)
            {
                output.WriteByte((byte)(request.Data.Payload.Count + 1));
                output.WriteEnum(request.Data.KeyboardModifier);
            }
            else
            {
                output.WriteByte((byte)(request.Data.Payload.Count));
            }

            output.WriteData(request.Data.Payload);
            data = output.Data;
            return true;
        }
    }


    internal class ReadComPassThroughDataRequest : ReadSubIdFeatureReportRequest<ComPassThroughData>
    {
        public ReadComPassThroughDataRequest(CancellationToken token, int retryCount = 10) : base(InFeatureReport.ComPassThrough, token, retryCount) {}
    }

    internal class ReadComPassThroughDataRequestHandler : ReadSubIdFeatureReportRequestHandler<ComPassThroughData, ReadComPassThroughDataRequest>
    {
        public ReadComPassThroughDataRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, supports => supports.ComPassThroughData, InFeatureReport.SubIdGeneralDataRequestResponse) { }

        public override bool FormatWriteBuffer(ReadComPassThroughDataRequest request, out byte[] data)
        {
            // The request carries no payload, only the header and the report type being asked for.
            var output = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.SubID));
            output.WriteEnum(OutFeatureReport.Output);
            output.WriteEnum(OutFeatureReport.SubID);
            output.WriteEnum(request.ReportType);

            data = output.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadComPassThroughDataRequest request, byte[] data, out ComPassThroughData value)
        {
            var buffer = new DataBufferReader(data);
            // Consumes the leading OutFeatureReport value without checking it, so the comparison
            // below reads the next field.
            buffer.ReadEnum<OutFeatureReport>();

            if (buffer.ReadEnum<InFeatureReport>() == request.ReportType)
            {
                var packetType = buffer.ReadEnum<ComPassThroughPacketType>();

                var length = buffer.ReadByte();
                // The byte after the length is passed over and not stored, and the returned
                // KeyboardModifier is always None.
                buffer.SkipBytes(1);

                // A device-reported length above 50 is cut to 50; ReadData shortens it further if
                // the buffer ends first.
                if (length > ComPassThroughData.MaxPayloadSize)
                {
                    length = ComPassThroughData.MaxPayloadSize;
                }

                var payloadData = buffer.ReadData(length);
                value = new ComPassThroughData() {
                    PacketType = packetType,
                    Payload = payloadData.ToList(),
                    KeyboardModifier = ComPassThroughKeyboardModifier.None,
                };
                return true;
            }

            // A reply for another report type gives null and false.
            value = null;
            return false;
        }
    }
}
