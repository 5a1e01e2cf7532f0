// Stand-in for the HidLibrary library (HidLibrary namespace). StandInHidDevices is the registry of
// the plain stand-in SelbeVio devices (StandInHidDevice, no firmware emulation) that
// HidFastReadEnumerator lists next to the real HID devices; tests add and remove devices here to
// make them appear and disappear.
using System;
using System.Collections.Generic;

namespace HidLibrary
{
    public static class StandInHidDevices
    {
        private static readonly List<StandInHidDevice> devices = new List<StandInHidDevice>();

        /// <summary>Raised after a device is added, as a device arrival.</summary>
        public static event Action<StandInHidDevice> Added;

        /// <summary>Raised after a device is removed, as a device removal.</summary>
        public static event Action<StandInHidDevice> Removed;

        /// <summary>The devices now plugged in, in the order they were added.</summary>
        public static IReadOnlyList<StandInHidDevice> List
        {
            get { lock (devices) { return devices.ToArray(); } }
        }

        public static bool Contains(StandInHidDevice device)
        {
            lock (devices)
            {
                return devices.Contains(device);
            }
        }

        /// <summary>Plugs the device in; adding it twice does nothing.</summary>
        public static void Add(StandInHidDevice device)
        {
            lock (devices)
            {
                if (devices.Contains(device))
                {
                    return;
                }
                devices.Add(device);
            }
            device.Plugged();
            Added?.Invoke(device);
        }

        /// <summary>Pulls the device out; a FastRead waiting on it returns NotConnected.</summary>
        public static void Remove(StandInHidDevice device)
        {
            lock (devices)
            {
                if (!devices.Remove(device))
                {
                    return;
                }
            }
            device.Unplugged();
            Removed?.Invoke(device);
        }

        /// <summary>Pulls out every device, e.g. at the end of a test.</summary>
        public static void Clear()
        {
            foreach (var device in List)
            {
                Remove(device);
            }
        }
    }
}
