/*
 * Declares the User32 EnumDisplayDevices import along with the structure and the state flags it
 * fills in, for listing display devices one index at a time.
 */
namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        /// <summary>
        /// Returns false once iDevNum is past the last device; the Ansi character set must match
        /// the fixed-size string fields below.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern bool EnumDisplayDevices([MarshalAs(UnmanagedType.LPStr)] string lpDevice, uint iDevNum, ref DisplayDevice lpDisplayDevice, uint dwFlags);

        public struct DisplayDevice
        {
            /// <summary>
            /// Must be set to the marshaled size of this structure before the call, or the call
            /// fails.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public int cb;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;

            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        };

        /// <summary>
        /// Flags can combine; two values are declared here.
        /// </summary>
        [Flags]
        public enum DisplayDeviceStateFlags : int
        {
            AttachedToDesktop = 0x1,
            PrimaryDevice = 0x4
        }
    }
}
