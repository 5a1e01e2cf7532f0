/*
 * Defines the water rejection settings that are read from or written to the device. Also defines
 * the request that reads them through the Water feature report, with ten retries by default.
 */
using System;
using System.Threading;

namespace SelbeVio
{
    public class WaterReportData
    {
        public WaterRejectMode WaterRejectMode;
        public byte WaterRejectAmount;
        public UInt16 WaterShadowMinimumArea;
        public UInt16 WaterShadowMaximumArea;
    }

    internal class ReadWaterReportDataRequest : ReadSubIdFeatureReportRequest<WaterReportData>
    {
        public ReadWaterReportDataRequest(CancellationToken token, int retryCount = 10)
            : base(InFeatureReport.Water, token, retryCount)
        {

        }
    }
}
