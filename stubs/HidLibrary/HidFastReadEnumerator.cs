// Stand-in for the HidLibrary library (HidLibrary namespace): only the members the SelbeVio code calls.
// Real HID devices are handed on to the HidSharp package; StandInHidDevice is a plain stand-in
// SelbeVio device for tests (no firmware emulation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HidLibrary
{
    /// <summary>
    /// Lists the HID interfaces with the given vendor id and one of the product ids: the devices
    /// HidSharp finds, then the stand-in devices added to StandInHidDevices. Each call gives new,
    /// unopened objects for real devices and the registered objects for stand-ins.
    /// </summary>
    public class HidFastReadEnumerator
    {
        public IEnumerable<HidFastReadDevice> Enumerate(int vendorId, params int[] productIds)
        {
            var devices = new List<HidFastReadDevice>();

            try
            {
                foreach (var device in HidSharp.DeviceList.Local.GetHidDevices(vendorId))
                {
                    if (productIds.Contains(device.ProductID))
                    {
                        devices.Add(new HidFastReadDevice(device));
                    }
                }
            }
            catch (Exception)
            {
                // No HID support on this machine (e.g. no hidraw or udev): only stand-ins are listed.
            }

            devices.AddRange(StandInHidDevices.List.Where(d => d.Attributes.VendorId == vendorId && productIds.Contains(d.Attributes.ProductId)));

            return devices;
        }
    }
}
