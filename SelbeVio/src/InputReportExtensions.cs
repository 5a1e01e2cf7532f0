/*
 * Gives the length of each input report for HID and UART connections. Unlike the feature-report
 * tables, both methods fall back to 64 for any report they do not list instead of throwing.
 */
namespace SelbeVio
{
    internal static class InputReportExtensions
    {
        /// <summary>
        /// Every path, including the default, returns 64, so the HID length is the same for every
        /// input report.
        /// </summary>
        public static byte GetLengthHID(this InputReport report)
        {
            switch (report)
            {
                case InputReport.SetupData:
                    return 64;
                case InputReport.CameraData:
                    return 64;
                case InputReport.TouchData:
                    return 64;
                default:
                    return (byte)64;
            }
        }

        /// <summary>
        /// Only TouchDataAlt and some BIT and summary reports differ from 64 here, for example
        /// BITException at 3 and PBITSummary at 16.
        /// </summary>
        public static byte GetLengthUART(this InputReport report)
        {
            switch (report)
            {
                case InputReport.SetupData:
                    return 64;
                case InputReport.CameraData:
                    return 64;
                case InputReport.TouchData:
                    return 64;
                case InputReport.TouchDataAlt:
                    return 33;
                case InputReport.BITOpticalRange:
                    return 64;
                case InputReport.BITLEDScore:
                    return 64;
                case InputReport.BITSensorScore:
                    return 15;
                case InputReport.BITSensorLinearity:
                    return 9;
                case InputReport.BITLEDStuckOn:
                    return 17;
                case InputReport.BITSensorNoise:
                    return 64;
                case InputReport.BITException:
                    return 3;
                case InputReport.BITCRC:
                    return 9;
                case InputReport.CBITSummary:
                    return 14;
                case InputReport.PBITSummary:
                    return 16;
                case InputReport.IBITSummary:
                    return 15;
                default:
                    return (byte)64;
            }
        }
    }
}
