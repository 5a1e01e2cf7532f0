// Stand-in for the HidLibrary library (HidLibrary namespace): only the members the SelbeVio code calls.
// Real HID devices are handed on to the HidSharp package; StandInHidDevice is a plain stand-in
// SelbeVio device for tests (no firmware emulation).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HidLibrary
{
    public delegate void InsertedEventHandler();

    public delegate void RemovedEventHandler();

    /// <summary>
    /// One HID interface (one device path). Reports are byte arrays with the report id in byte 0.
    /// Reads and writes return false (or a non-Success status) while the device is not open or
    /// the transfer fails. The I/O members are virtual so that StandInHidDevice can answer them.
    /// </summary>
    public class HidFastReadDevice : IDisposable
    {
        private readonly HidSharp.HidDevice device;
        private HidSharp.HidStream stream;
        private bool monitorDeviceEvents;
        private bool connected;

        internal HidFastReadDevice(HidSharp.HidDevice device)
            : this(device.DevicePath, new HidDeviceAttributes(device.VendorID, device.ProductID, device.ReleaseNumberBcd), ReadCapabilities(device))
        {
            this.device = device;
        }

        protected HidFastReadDevice(string devicePath, HidDeviceAttributes attributes, HidDeviceCapabilities capabilities)
        {
            DevicePath = devicePath;
            Attributes = attributes;
            Capabilities = capabilities;
        }

        /// <summary>Raised, while MonitorDeviceEvents is on, when the device comes back.</summary>
        public event InsertedEventHandler Inserted;

        /// <summary>Raised, while MonitorDeviceEvents is on, when the device goes away.</summary>
        public event RemovedEventHandler Removed;

        public string DevicePath { get; private set; }

        public HidDeviceAttributes Attributes { get; private set; }

        public HidDeviceCapabilities Capabilities { get; private set; }

        public virtual bool IsOpen
        {
            get { return stream != null; }
        }

        public virtual bool IsConnected
        {
            get
            {
                try
                {
                    return HidSharp.DeviceList.Local.GetHidDevices(Attributes.VendorId, Attributes.ProductId)
                        .Any(d => string.Equals(d.DevicePath, DevicePath, StringComparison.OrdinalIgnoreCase));
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool MonitorDeviceEvents
        {
            get { return monitorDeviceEvents; }
            set
            {
                if (value == monitorDeviceEvents)
                {
                    return;
                }
                monitorDeviceEvents = value;
                if (device != null)
                {
                    if (value)
                    {
                        connected = IsConnected;
                        HidSharp.DeviceList.Local.Changed += DeviceListChanged;
                    }
                    else
                    {
                        HidSharp.DeviceList.Local.Changed -= DeviceListChanged;
                    }
                }
            }
        }

        public virtual void OpenDevice()
        {
            if (IsOpen)
            {
                return;
            }
            if (device.TryOpen(out HidSharp.HidStream opened))
            {
                stream = opened;
            }
        }

        public virtual void CloseDevice()
        {
            var s = stream;
            stream = null;
            s?.Dispose();
        }

        /// <summary>
        /// Reads feature report reportId into a buffer of FeatureReportByteLength bytes.
        /// </summary>
        public virtual bool ReadFeatureData(out byte[] data, byte reportId = 0)
        {
            data = new byte[Math.Max(Capabilities.FeatureReportByteLength, 1)];
            data[0] = reportId;
            var s = stream;
            if (s == null)
            {
                return false;
            }
            try
            {
                s.GetFeature(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends data (report id in byte 0) as a feature report, padded with zeros to
        /// FeatureReportByteLength.
        /// </summary>
        public virtual bool WriteFeatureData(byte[] data)
        {
            var s = stream;
            if (s == null)
            {
                return false;
            }
            try
            {
                s.SetFeature(Pad(data, Capabilities.FeatureReportByteLength));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for the next input report. A timeout of 0 waits until a report comes or the
        /// device goes away.
        /// </summary>
        public virtual HidDeviceData FastRead(int timeout = 0)
        {
            var s = stream;
            if (s == null)
            {
                return new HidDeviceData(ReadStatus.NotConnected);
            }
            try
            {
                s.ReadTimeout = timeout > 0 ? timeout : Timeout.Infinite;
                var buffer = new byte[Math.Max(Capabilities.InputReportByteLength, 1)];
                int count = s.Read(buffer, 0, buffer.Length);
                if (count < buffer.Length)
                {
                    Array.Resize(ref buffer, count);
                }
                return new HidDeviceData(buffer, ReadStatus.Success);
            }
            catch (TimeoutException)
            {
                return new HidDeviceData(ReadStatus.WaitTimedOut);
            }
            catch (ObjectDisposedException)
            {
                return new HidDeviceData(ReadStatus.NotConnected);
            }
            catch (IOException)
            {
                return new HidDeviceData(ReadStatus.ReadError);
            }
        }

        /// <summary>
        /// Sends data (report id in byte 0) as an output report, padded with zeros to
        /// OutputReportByteLength. A timeout of 0 waits until the write is done.
        /// </summary>
        public virtual bool Write(byte[] data, int timeout = 0)
        {
            var s = stream;
            if (s == null)
            {
                return false;
            }
            try
            {
                s.WriteTimeout = timeout > 0 ? timeout : Timeout.Infinite;
                s.Write(Pad(data, Capabilities.OutputReportByteLength));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The product string as the device's string descriptor carries it (UTF-16LE bytes).
        /// </summary>
        public virtual bool ReadProduct(out byte[] data)
        {
            return ReadString(() => device.GetProductName(), out data);
        }

        /// <summary>
        /// The serial number string (UTF-16LE bytes).
        /// </summary>
        public virtual bool ReadSerialNumber(out byte[] data)
        {
            return ReadString(() => device.GetSerialNumber(), out data);
        }

        private bool ReadString(Func<string> read, out byte[] data)
        {
            data = new byte[0];
            if (device == null)
            {
                return false;
            }
            try
            {
                data = Encoding.Unicode.GetBytes(read() ?? string.Empty);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<HidDeviceData> FastReadAsync(int timeout = 0)
        {
            return Task.Run(() => FastRead(timeout));
        }

        public Task<bool> WriteAsync(byte[] data, int timeout = 0)
        {
            return Task.Run(() => Write(data, timeout));
        }

        public void Dispose()
        {
            MonitorDeviceEvents = false;
            CloseDevice();
        }

        protected void OnInserted()
        {
            if (MonitorDeviceEvents)
            {
                Inserted?.Invoke();
            }
        }

        protected void OnRemoved()
        {
            if (MonitorDeviceEvents)
            {
                Removed?.Invoke();
            }
        }

        private void DeviceListChanged(object sender, HidSharp.DeviceListChangedEventArgs e)
        {
            bool now = IsConnected;
            if (now == connected)
            {
                return;
            }
            connected = now;
            if (now)
            {
                OnInserted();
            }
            else
            {
                OnRemoved();
            }
        }

        private static byte[] Pad(byte[] data, int length)
        {
            if (data.Length >= length)
            {
                return data;
            }
            var buffer = new byte[length];
            Array.Copy(data, buffer, data.Length);
            return buffer;
        }

        /// <summary>
        /// The usage page and usage of the first top-level collection in the report descriptor.
        /// HidSharp packs them as page &lt;&lt; 16 | usage. A descriptor that cannot be read
        /// gives page 0, which no caller accepts.
        /// </summary>
        private static HidDeviceCapabilities ReadCapabilities(HidSharp.HidDevice device)
        {
            uint usage = 0;
            try
            {
                var item = device.GetReportDescriptor().DeviceItems.FirstOrDefault();
                if (item != null)
                {
                    usage = item.Usages.GetAllValues().FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }
            return new HidDeviceCapabilities(unchecked((short)(usage >> 16)), unchecked((short)usage),
                device.GetMaxInputReportLength(), device.GetMaxOutputReportLength(), device.GetMaxFeatureReportLength());
        }
    }
}
