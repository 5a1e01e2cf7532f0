/*
 * Maps each outgoing feature report type to the byte length used when building its buffer, with
 * separate tables for HID and UART connections. Each lookup is a switch that returns a constant
 * for a listed report and throws a general Exception from its default branch for anything else.
 * The tables list different reports. The one-byte request reports, such as RevisionNumberRequest,
 * MaxContactsRequest and VisionNumberRequest, exist only in the UART table, while DFU exists only
 * in the HID table. Callers must therefore pick the table that matches the connection, or an
 * otherwise valid report can throw.
 */
using System;

namespace SelbeVio
{
    internal static class OutFeatureReportExtensions
    {
        /// <summary>
        /// Most reports in the HID table are 64 long. The exceptions are Configuration (4), the two
        /// calibration reports and ScreenMask (13), SetPowerMode and SubID (3), Setup,
        /// ResetCalibration and Reboot (2), and TouchModes (15).
        /// </summary>
        public static byte GetLengthHID(this OutFeatureReport report)
        {
            switch (report)
            {
                // Always 3.0 specification.
                case OutFeatureReport.Configuration:
                    return (byte)4;
                case OutFeatureReport.CalibrationDataEx:
                    return (byte)13;
                case OutFeatureReport.CalibrationData:
                    return (byte)13;
                case OutFeatureReport.SetPowerMode:
                    return (byte)3;
                case OutFeatureReport.ScreenMask:
                    return (byte)13;
                case OutFeatureReport.Setup:
                    return (byte)2;
                case OutFeatureReport.ResetCalibration:
                    return (byte)2;

                // Always 3.0
                case OutFeatureReport.TouchModes:
                    return (byte)15;
                case OutFeatureReport.Output:
                    return (byte)64;
                case OutFeatureReport.AuxiliaryPort:
                    return (byte)64;
                case OutFeatureReport.UsbMirror:
                    return (byte)64;
                case OutFeatureReport.VirtualButton1:
                    return (byte)64;
                case OutFeatureReport.VirtualButton2:
                    return (byte)64;
                case OutFeatureReport.VirtualButton3:
                    return (byte)64;
                case OutFeatureReport.VirtualButton4:
                    return (byte)64;
                case OutFeatureReport.VirtualButton5:
                    return (byte)64;
                case OutFeatureReport.VirtualButton6:
                    return (byte)64;
                case OutFeatureReport.VirtualButton7:
                    return (byte)64;
                case OutFeatureReport.VirtualButton8:
                    return (byte)64;
                case OutFeatureReport.PeekMemory:
                    return (byte)64;
                case OutFeatureReport.PokeMemory:
                    return (byte)64;
                // DFU appears only in this table; GetLengthUART has no case for it and throws.
                case OutFeatureReport.DFU:
                    return (byte)64;
                case OutFeatureReport.Stylus:
                    return (byte)64;
                case OutFeatureReport.RegionsMask:
                    return (byte)64;
                case OutFeatureReport.StylusShadows:
                    return (byte)64;
                case OutFeatureReport.Water:
                    return (byte)64;

                // Specification 3.0
                case OutFeatureReport.SubID:
                    return (byte)3;
                case OutFeatureReport.Serial:
                    return (byte)64;

                // Specification is for 4 and greater.
                case OutFeatureReport.ComPassThrough:
                    // A plain int constant, implicitly converted to byte because 64 fits.
                    return 64;

                // Specification is for 3.0 and greater.
                case OutFeatureReport.TouchTransform:
                    return (byte)64;

                // Specification is for 3.0 and greater.
                case OutFeatureReport.Reboot:
                    return (byte)2;

                case OutFeatureReport.ToggleDebugLED:
                    return (byte)64;
                default:
                    // Any request-style report, for example RevisionNumberRequest or
                    // DataInjectionSetupRequest, ends here and throws, because only the UART table
                    // lists them.
                    throw new Exception("Illegal state");
            }
        }

        /// <summary>
        /// This is the UART counterpart. Several lengths are shorter than their HID ones, such as
        /// AuxiliaryPort 28, Stylus 12, RegionsMask 39, Water 8 and TouchTransform 41.
        /// </summary>
        public static byte GetLengthUART(this OutFeatureReport report, double version)
        {
            switch (report)
            {
                // Always the same.
                case OutFeatureReport.RevisionNumberRequest:
                    // Each ...Request report in this table has length 1.
                    return (byte)1;

                // Version 2.0
                case OutFeatureReport.Configuration:
                    return (byte)4;

                // Version 20.00 HardSoft
                case OutFeatureReport.CalibrationDataEx:
                    // The two calibration reports and ScreenMask are 14 here but 13 in the HID
                    // table.
                    return (byte)14;

                // Version 15.00
                case OutFeatureReport.CalibrationData:
                    return (byte)14;
                case OutFeatureReport.SetPowerMode:
                    return (byte)3;

                // 20.76
                case OutFeatureReport.ScreenMask:
                    return (byte)14;

                // Version 20.0
                case OutFeatureReport.MaxContactsRequest:
                    return (byte)1;
                case OutFeatureReport.MaxContactsLegacyRequest:
                    return (byte)1;

                // Version 10.0
                case OutFeatureReport.Setup:
                    return (byte)2;
                case OutFeatureReport.ResetCalibration:
                    return (byte)2;

                // Always 3.0
                // Prior to 17.93
                case OutFeatureReport.TouchModes:
                    return (byte)15;
                // Prior to 17.93
                case OutFeatureReport.Output:
                    return (byte)64;
                // Prior to 20.76
                case OutFeatureReport.AuxiliaryPort:
                    return (byte)28;
                // version 20.25
                case OutFeatureReport.VisionNumberRequest:
                    return (byte)1;
                // Prior to 18.92
                case OutFeatureReport.UsbMirror:
                    // UsbMirror, Output and the eight virtual buttons keep the length 64 on UART
                    // too.
                    return (byte)64;
                // Prior to 9.79,
                case OutFeatureReport.VirtualButton1:
                    return (byte)64;
                case OutFeatureReport.VirtualButton2:
                    return (byte)64;
                case OutFeatureReport.VirtualButton3:
                    return (byte)64;
                case OutFeatureReport.VirtualButton4:
                    return (byte)64;
                case OutFeatureReport.VirtualButton5:
                    return (byte)64;
                case OutFeatureReport.VirtualButton6:
                    return (byte)64;
                case OutFeatureReport.VirtualButton7:
                    return (byte)64;
                case OutFeatureReport.VirtualButton8:
                    return (byte)64;
                // Prior to version 1.00;
                case OutFeatureReport.DataInjectionSetupRequest:
                    return (byte)1;
                // Version 1.00
                case OutFeatureReport.PeekMemory:
                    return (byte)6;
                // Version 1.00
                case OutFeatureReport.PokeMemory:
                    // PokeMemory (38) and PeekMemory (6) differ on UART, while the HID table gives
                    // both 64.
                    return (byte)38;
                // Prior to version 9.79
                case OutFeatureReport.Stylus:
                    return (byte)12;
                // Prior to version 10.0
                case OutFeatureReport.RegionsMask:
                    return (byte)39;
                // Version 1.00
                case OutFeatureReport.StylusShadows:
                    return (byte)14;
                // Version 20.25
                case OutFeatureReport.Water:
                    return (byte)8;
                // Version 1.00
                case OutFeatureReport.SubID:
                    return (byte)3;
                // Version 20.44
                case OutFeatureReport.Serial:
                    // Serial is 32 here, while the incoming Serial feature report is 33 in
                    // InFeatureReportExtensions.GetLengthUART.
                    return (byte)32;

                // Specification is for 4 and greater.
                case OutFeatureReport.ComPassThrough:
                    return 64;

                // Specification is for 3.0 and greater.
                case OutFeatureReport.TouchTransform:
                    return (byte)41;

                // Specification is for 3.0 and greater.
                case OutFeatureReport.Reboot:
                    return (byte)2;

                case OutFeatureReport.ToggleDebugLED:
                    // ToggleDebugLED is 62 here against 64 in the HID table.
                    return (byte)62;
                default:
                    // Throws for DFU and for any other report without a case.
                    throw new Exception("Illegal state");
            }
        }
    }
}
