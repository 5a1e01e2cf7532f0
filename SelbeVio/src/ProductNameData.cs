/*
 * Asks the device for its product name through a sub-id feature read and turns the UTF-16 reply
 * into a string. The handler writes the Output and SubID report codes followed by the requested
 * report type. The base class sends this and passes the reply to ParseReadBuffer.
 */
using System;
using System.Text;
using SelbeVio.Models;

namespace SelbeVio
{
    public class ProductNameData
    {
        public string ProductName;
    }

    class ReadProductNameDataRequest : ReadSubIdFeatureReportRequest<ProductNameData>
    {
        public ReadProductNameDataRequest(System.Threading.CancellationToken token, int retryCount = 10) :
            base(InFeatureReport.ProductName, token, retryCount)
        {}
    }

    class ReadProductNameDataRequestHandler : ReadSubIdFeatureReportRequestHandler<ProductNameData, ReadProductNameDataRequest>
    {
        public ReadProductNameDataRequestHandler(SelbeVioApiRequestQueue q) :
            base(q, InFeatureReport.ProductName)
        { }

        public override bool FormatWriteBuffer(ReadProductNameDataRequest request, out byte[] data)
        {
            // The buffer is sized for the SubID report, not for the ProductName report that is
            // requested.
            var buffer = new DataBufferWriter((int)GetOutFeatureReportBufferLength(OutFeatureReport.SubID));
            buffer.WriteEnum(OutFeatureReport.Output);
            buffer.WriteEnum(OutFeatureReport.SubID);
            buffer.WriteEnum(request.ReportType);
            data = buffer.Data;
            return true;
        }

        public override bool ParseReadBuffer(ReadProductNameDataRequest request, byte[] data, out ProductNameData value)
        {
            var buffer = new DataBufferReader(data);
            // This leading code is read only to step past it; its value is never checked.
            var output = buffer.ReadEnum<OutFeatureReport>();
            var type = buffer.ReadEnum<InFeatureReport>();
            if (type == request.ReportType)
            {
                // The 54 bytes decode as 27 UTF-16 little-endian characters. The text is cut at
                // the first NUL, so "AB" followed by zeros becomes "AB", and the result is then
                // passed through GetMediaName.
                var pnb = buffer.ReadData(54);
                var result = new ProductNameData();
                result.ProductName = SelbeVioUtil.GetMediaName(Encoding.Unicode.GetString(pnb).Split('\0')[0]);
                value = result;
                return true;
            }

            value = null;
            return false;
        }
    }
}
