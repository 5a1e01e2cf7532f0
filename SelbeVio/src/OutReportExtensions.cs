/*
 * Gives the buffer length of each output report. One table serves every connection type, and
 * reports without a case throw.
 */
using System;

namespace SelbeVio
{
    internal static class OutReportExtensions
    {
        public static byte GetLength(this OutputReport report)
        {
            switch (report)
            {
                case OutputReport.DebugAngleData:
                    // WriteOutputAngleDataRequestHandler sizes its buffer with this 63 for
                    // DebugAngleData.
                    return (byte)63;
                case OutputReport.DebugAngleDataEx:
                    return (byte)63;
                case OutputReport.DebugLedData:
                    return (byte)63;
                case OutputReport.DebugPlayBackData:
                    return (byte)3;
                case OutputReport.DebugClearData:
                    return (byte)3;
                case OutputReport.SpiLoopbackTest:
                    return (byte)63;
                case OutputReport.PBITTest:
                    // The PBIT and IBIT test reports are one byte long.
                    return (byte)1;
                case OutputReport.IBITTest:
                    return (byte)1;
                default:
                    throw new Exception("Illegal state");
            }
        }
    }
}
