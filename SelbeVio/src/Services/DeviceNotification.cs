/*
 * Tracks device interfaces and serial ports by polling, and publishes what appeared and what
 * disappeared on four Rx subjects. Register stores a snapshot of a class's current interface
 * paths, and the constructor does the same for serial ports, so anything already present is never
 * reported as new. A thread-pool timer runs Poll every second. Poll lists each registered class
 * outside the lock, swaps the new set in under the lock, then publishes removals before arrivals.
 * Path and port names are compared case-insensitively. An interlocked flag keeps polls from
 * overlapping, which also keeps the serial port snapshot to one writer at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace SelbeVio.Services
{
    /// <summary>
    /// Watches for device arrival and removal by listing the interfaces of every registered class
    /// (HID and DFU through SelbeVioDetect) and the serial port names once a second, and
    /// publishing the differences. A listing that fails (for instance where SetupAPI is missing)
    /// counts as no change.
    /// </summary>
    public class DeviceNotification : IDeviceNotification
    {
        /// <summary>
        /// Both the first delay and the period, so the first poll runs one second after
        /// construction.
        /// </summary>
        private const int PollInterval = 1000;

        private readonly Subject<DeviceNotificationEventArgs> deviceAttached = new Subject<DeviceNotificationEventArgs>();
        private readonly Subject<DeviceNotificationEventArgs> deviceRemoved = new Subject<DeviceNotificationEventArgs>();
        private readonly Subject<string> serialPortAttached = new Subject<string>();
        private readonly Subject<string> serialPortRemoved = new Subject<string>();
        /// <summary>
        /// Maps each registered class GUID to the paths seen at the last poll; the dictionary is
        /// also the lock shared by Register, Unregister and Poll.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<string>> registered = new Dictionary<Guid, HashSet<string>>();
        /// <summary>
        /// Written only by the constructor and by Poll; the polling flag keeps two polls from
        /// swapping it at once.
        /// </summary>
        private HashSet<string> serialPorts;
        private readonly Timer timer;
        /// <summary>
        /// 0 when idle and 1 while a poll runs; changed only through Interlocked.
        /// </summary>
        private int polling;
        private bool disposed;

        public DeviceNotification()
        {
            // Taking this snapshot now means ports that exist at startup are not published as
            // attached on the first tick.
            serialPorts = new HashSet<string>(ListSerialPorts(), StringComparer.InvariantCultureIgnoreCase);
            timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
        }

        public IObservable<DeviceNotificationEventArgs> DeviceAttachedObservable => deviceAttached;
        public IObservable<DeviceNotificationEventArgs> DeviceRemovedObservable => deviceRemoved;
        public IObservable<string> SerialPortAttachedObservable => serialPortAttached;
        public IObservable<string> SerialPortRemovedObservable => serialPortRemoved;

        public void Register(Guid classGuid)
        {
            lock (registered)
            {
                if (!registered.ContainsKey(classGuid))
                {
                    // The first snapshot is kept when a class is registered twice, so a repeat
                    // call does not hide changes made since then.
                    registered.Add(classGuid, new HashSet<string>(ListInterfaces(classGuid), StringComparer.InvariantCultureIgnoreCase));
                }
            }
        }

        public void Unregister(Guid classGuid)
        {
            lock (registered)
            {
                // A poll already listing this class sees it missing in TryGetValue and publishes
                // nothing for it.
                registered.Remove(classGuid);
            }
        }

        private void Poll()
        {
            // A slow listing must not overlap the next tick.
            if (Interlocked.Exchange(ref polling, 1) == 1)
            {
                // A tick that finds a poll still running is dropped, not queued; the next check
                // happens one period later.
                return;
            }

            try
            {
                List<Guid> guids;
                lock (registered)
                {
                    // The keys are copied so the slow listing below runs without holding the lock.
                    guids = registered.Keys.ToList();
                }

                foreach (var guid in guids)
                {
                    // Listed before the lock is taken, so Register and Unregister are not blocked
                    // by enumeration.
                    var now = new HashSet<string>(ListInterfaces(guid), StringComparer.InvariantCultureIgnoreCase);
                    HashSet<string> before;
                    lock (registered)
                    {
                        if (!registered.TryGetValue(guid, out before))
                        {
                            // The class was unregistered during the listing.
                            continue;
                        }
                        // The new set replaces the old one before anything is published, so a
                        // subscriber that reads state sees the new listing.
                        registered[guid] = now;
                    }

                    // Set difference in both directions: for example, before {A, B} and now {B, C}
                    // gives one removal for A, then one arrival for C.
                    foreach (var path in before.Where(p => !now.Contains(p)))
                    {
                        deviceRemoved.OnNext(new DeviceNotificationEventArgs(path, guid));
                    }
                    foreach (var path in now.Where(p => !before.Contains(p)))
                    {
                        deviceAttached.OnNext(new DeviceNotificationEventArgs(path, guid));
                    }
                }

                var ports = new HashSet<string>(ListSerialPorts(), StringComparer.InvariantCultureIgnoreCase);
                var previousPorts = serialPorts;
                serialPorts = ports;
                // Ports use the same comparison as interfaces, with removals published before
                // arrivals.
                foreach (var port in previousPorts.Where(p => !ports.Contains(p)))
                {
                    serialPortRemoved.OnNext(port);
                }
                foreach (var port in ports.Where(p => !previousPorts.Contains(p)))
                {
                    serialPortAttached.OnNext(port);
                }
            }
            finally
            {
                // Released in finally, so the flag is cleared however Poll exits.
                Interlocked.Exchange(ref polling, 0);
            }
        }

        private static IEnumerable<string> ListInterfaces(Guid classGuid)
        {
            try
            {
                // Only the DFU and HID class GUIDs are listed; any other registered GUID always
                // lists as empty, so it never reports a change.
                if (classGuid == SelbeVioDetect.DfuGuid)
                {
                    return SelbeVioDetect.EnumerateDfuDevicePaths().ToList();
                }
                if (classGuid == SelbeVioDetect.HidGuid)
                {
                    return SelbeVioDetect.EnumerateHidDevicePaths().ToList();
                }
            }
            catch (Exception)
            {
                // Listing is not possible here: report nothing.
            }
            // Reached for unknown GUIDs and after a failed listing. Both read as "no interfaces",
            // which would report every known path as removed if a listing that worked before
            // starts failing.
            return Enumerable.Empty<string>();
        }

        private static IEnumerable<string> ListSerialPorts()
        {
            try
            {
                return System.IO.Ports.SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            // A second Dispose returns at once instead of completing the subjects again.
            disposed = true;
            timer.Dispose();
            // Completes each stream so subscribers learn no more notifications will come.
            deviceAttached.OnCompleted();
            deviceRemoved.OnCompleted();
            serialPortAttached.OnCompleted();
            serialPortRemoved.OnCompleted();
        }
    }
}
