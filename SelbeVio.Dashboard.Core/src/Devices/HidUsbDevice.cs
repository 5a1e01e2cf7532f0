using System;

namespace SelbeVio.Devices.HidUsb
{
    /// <summary>
    /// Devices connected as USB HID devices, which have a driver that can be uninstalled and
    /// rescanned (a serial device has none).
    /// </summary>
    public static class HidUsbDevice
    {
        /// <summary>
        /// True for a HID device path, e.g. \\?\hid#vid_2453&amp;pid_0100#...
        /// </summary>
        public static bool IsHidUsbPath(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
                return false;

            var path = devicePath.StartsWith(@"\\?\", StringComparison.Ordinal) ? devicePath.Substring(4) : devicePath;
            return path.StartsWith("hid#", StringComparison.OrdinalIgnoreCase);
        }
    }
}
