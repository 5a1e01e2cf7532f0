/*
 * Maps each incoming feature report type to the byte length used for it, with one table for HID
 * connections and one for UART. Both are extension methods on InFeatureReport, so callers write
 * report.GetLengthHID() or report.GetLengthUART(version). Each table is a plain switch: a listed
 * report returns a constant, and an unlisted value reaches the default branch and throws a general
 * Exception instead of returning a length. The two tables differ in several lengths and in which
 * reports they list, so a length must be taken from the table that matches the connection.
 */
using System;

namespace SelbeVio
{
    internal static class InFeatureReportExtensions
    {
        /// <summary>
        /// Gets the length in bytes for window hid devices.
        /// </summary>
        /// <param name="report">The report type.</param>
        /// <returns>byte.</returns>
        public static byte GetLengthHID(this InFeatureReport report)
        {
            // Most reports are 64 long here. The shorter ones are Revision_Number (9), the two
            // calibration reports and ScreenMask (13), PowerMode, both MaxContacts reports and
            // SubID (3), TouchModes (15) and VisionNumber (5).
            switch (report)
            {
                // Always 3.0 specification.
                case InFeatureReport.Revision_Number:
                    return (byte)9;
                case InFeatureReport.CalibrationData:
                    return (byte)13;
                case InFeatureReport.CalibrationDataEx:
                    return (byte)13;
                case InFeatureReport.PowerMode:
                    return (byte)3;
                case InFeatureReport.ScreenMask:
                    return (byte)13;
                case InFeatureReport.MaxContacts:
                    return (byte)3;
                case InFeatureReport.MaxContactsLegacy:
                    return (byte)3;
                case InFeatureReport.TouchModes:
                    return (byte)15;
                case InFeatureReport.Stylus:
                    return (byte)64;
                case InFeatureReport.TouchTransform:
                    return (byte)64;
                case InFeatureReport.RegionsMask:
                    return (byte)64;
                case InFeatureReport.Water:
                    return (byte)64;
                case InFeatureReport.StylusShadows:
                    return (byte)64;

                // Specification 3.0
                case InFeatureReport.Input:
                    return (byte)64;
                case InFeatureReport.AuxiliaryPort:
                    return (byte)64;
                case InFeatureReport.VisionNumber:
                    return (byte)5;
                case InFeatureReport.VirtualButton1:
                    return (byte)64;
                case InFeatureReport.VirtualButton2:
                    return (byte)64;
                case InFeatureReport.VirtualButton3:
                    return (byte)64;
                case InFeatureReport.VirtualButton4:
                    return (byte)64;
                case InFeatureReport.VirtualButton5:
                    return (byte)64;
                case InFeatureReport.VirtualButton6:
                    return (byte)64;
                case InFeatureReport.VirtualButton7:
                    return (byte)64;
                case InFeatureReport.VirtualButton8:
                    return (byte)64;
                case InFeatureReport.DataInjectionSetup:
                    return (byte)64;
                case InFeatureReport.PeekMemory:
                    return (byte)64;
                case InFeatureReport.PokeMemory:
                    return (byte)64;
                case InFeatureReport.Serial:
                    return (byte)64;
                case InFeatureReport.ToggleDebugLED:
                    return (byte)64;
                case InFeatureReport.ComPassThrough:
                    // The constant 64 needs no cast because C# implicitly converts an int constant
                    // that fits into byte, so this returns the same value as the cast cases.
                    return 64;
                case InFeatureReport.SubID:
                    return (byte)3;
                default:
                    // ProductName has no case in this table, so asking for its HID length throws
                    // here, while GetLengthUART returns 56 for it.
                    throw new Exception("Illegal state");
            }
        }

        /// <summary>
        /// Does the same report-to-length lookup for UART connections. Lengths often differ from
        /// the HID table: for example, Revision_Number is 3 here against 9, and TouchTransform is
        /// 41 against 64.
        /// </summary>
        public static byte GetLengthUART(this InFeatureReport report, double version)
        {
            switch (report)
            {
                case InFeatureReport.Revision_Number:
                    return 3;
                case InFeatureReport.CalibrationData:
                    return 14;
                case InFeatureReport.CalibrationDataEx:
                    return 14;
                case InFeatureReport.PowerMode:
                    return 3;
                case InFeatureReport.ScreenMask:
                    return 11;
                case InFeatureReport.MaxContacts:
                    return 2;
                case InFeatureReport.MaxContactsLegacy:
                    return 2;
                case InFeatureReport.TouchModes:
                    return 15;
                case InFeatureReport.Stylus:
                    return 12;
                case InFeatureReport.TouchTransform:
                    return 41;
                case InFeatureReport.RegionsMask:
                    return 39;
                case InFeatureReport.Water:
                    return 8;
                case InFeatureReport.StylusShadows:
                    return 14;
                case InFeatureReport.Input:
                    // Input, ComPassThrough and the eight virtual-button reports keep the length
                    // 64 on both transports.
                    return 64;
                case InFeatureReport.AuxiliaryPort:
                    return 28;
                case InFeatureReport.VisionNumber:
                    return 9;
                case InFeatureReport.VirtualButton1:
                    return 64;
                case InFeatureReport.VirtualButton2:
                    return 64;
                case InFeatureReport.VirtualButton3:
                    return 64;
                case InFeatureReport.VirtualButton4:
                    return 64;
                case InFeatureReport.VirtualButton5:
                    return 64;
                case InFeatureReport.VirtualButton6:
                    return 64;
                case InFeatureReport.VirtualButton7:
                    return 64;
                case InFeatureReport.VirtualButton8:
                    return 64;
                case InFeatureReport.DataInjectionSetup:
                    return 11;
                case InFeatureReport.PeekMemory:
                    return 33;
                case InFeatureReport.PokeMemory:
                    return 3;
                case InFeatureReport.Serial:
                    return 33;
                case InFeatureReport.ToggleDebugLED:
                    return 62;
                case InFeatureReport.ProductName:
                    // ProductName is listed only in this table.
                    return 56;
                case InFeatureReport.ComPassThrough:
                    return 64;
                case InFeatureReport.SubID:
                    return 3;
                default:
                    // Unlisted values throw the same general Exception as the HID table.
                    throw new Exception("Illegal state");
            }
        }
    }
}
