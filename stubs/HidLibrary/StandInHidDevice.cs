// Stand-in for the HidLibrary library (HidLibrary namespace). StandInHidDevice is a plain stand-in
// SelbeVio device for tests: it does not emulate the firmware. A feature-report read answers with
// what was last written to that report id, input reports come from a queue the test fills, and
// every write is recorded for the test to read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace HidLibrary
{
    /// <summary>
    /// A HID interface with the SelbeVio vendor id, product id and vendor usage page (0xFF00, read
    /// as the short -256), listed by HidFastReadEnumerator while it is added to StandInHidDevices.
    /// It can be opened only while added; removing it ends a waiting FastRead with NotConnected
    /// and makes reads and writes fail until it is added again.
    /// </summary>
    public class StandInHidDevice : HidFastReadDevice
    {
        public const int SelbeVioVendorId = 0x2453;
        public const int SelbeVioProductId = 0x0100;
        public const short SelbeVioUsagePage = unchecked((short)0xFF00);

        private static int pathCount;

        private readonly object sync = new object();
        private readonly Dictionary<byte, byte[]> featureReports = new Dictionary<byte, byte[]>();
        private readonly BlockingCollection<byte[]> inputReports = new BlockingCollection<byte[]>();
        private readonly List<byte[]> featureReportsWritten = new List<byte[]>();
        private readonly List<byte[]> outputReportsWritten = new List<byte[]>();
        private CancellationTokenSource readCancel = new CancellationTokenSource();
        private bool open;

        /// <summary>
        /// A new device with its own path, e.g. hid#vid_2453&amp;pid_0100#standin1, which passes
        /// SelbeVioDetect's HID path check.
        /// </summary>
        public StandInHidDevice()
            : this(string.Format("hid#vid_{0:x4}&pid_{1:x4}#standin{2}", SelbeVioVendorId, SelbeVioProductId, Interlocked.Increment(ref pathCount)))
        {
        }

        /// <param name="version">The release number in BCD, e.g. 0x0102 for 1.2.</param>
        /// <param name="reportLength">Input, output and feature report length, report id included.</param>
        public StandInHidDevice(string devicePath, int version = 0x0100, int reportLength = 64)
            : base(devicePath, new HidDeviceAttributes(SelbeVioVendorId, SelbeVioProductId, version),
                  new HidDeviceCapabilities(SelbeVioUsagePage, 0, reportLength, reportLength, reportLength))
        {
        }

        /// <summary>Raised on the writing thread after a feature report is recorded.</summary>
        public event Action<byte[]> FeatureReportWritten;

        /// <summary>Raised on the writing thread after an output report is recorded.</summary>
        public event Action<byte[]> OutputReportWritten;

        public override bool IsOpen
        {
            get { return open; }
        }

        public override bool IsConnected
        {
            get { return StandInHidDevices.Contains(this); }
        }

        /// <summary>The product string the device reports (empty unless a test sets it).</summary>
        public string ProductName { get; set; } = string.Empty;

        /// <summary>The serial number string the device reports (empty unless a test sets it).</summary>
        public string SerialNumber { get; set; } = string.Empty;

        public override bool ReadProduct(out byte[] data)
        {
            data = System.Text.Encoding.Unicode.GetBytes(ProductName ?? string.Empty);
            return true;
        }

        public override bool ReadSerialNumber(out byte[] data)
        {
            data = System.Text.Encoding.Unicode.GetBytes(SerialNumber ?? string.Empty);
            return true;
        }

        /// <summary>Copies of the feature reports written so far, oldest first.</summary>
        public IReadOnlyList<byte[]> FeatureReportsWritten
        {
            get { lock (sync) { return featureReportsWritten.ToArray(); } }
        }

        /// <summary>Copies of the output reports written so far, oldest first.</summary>
        public IReadOnlyList<byte[]> OutputReportsWritten
        {
            get { lock (sync) { return outputReportsWritten.ToArray(); } }
        }

        /// <summary>Queues an input report (report id in byte 0) for the next FastRead.</summary>
        public void EnqueueInputReport(byte[] report)
        {
            inputReports.Add((byte[])report.Clone());
        }

        /// <summary>
        /// Sets what a read of feature report report[0] answers, as if the device held it,
        /// without recording a write.
        /// </summary>
        public void SetFeatureReport(byte[] report)
        {
            lock (sync)
            {
                featureReports[report[0]] = (byte[])report.Clone();
            }
        }

        public override void OpenDevice()
        {
            open = IsConnected;
        }

        public override void CloseDevice()
        {
            open = false;
            CancelReads();
        }

        /// <summary>
        /// Answers with the last report written (or set) for reportId, padded with zeros to
        /// FeatureReportByteLength; a report id never written answers zeros after the id.
        /// </summary>
        public override bool ReadFeatureData(out byte[] data, byte reportId = 0)
        {
            data = new byte[Math.Max(Capabilities.FeatureReportByteLength, 1)];
            data[0] = reportId;
            if (!open || !IsConnected)
            {
                return false;
            }
            lock (sync)
            {
                if (featureReports.TryGetValue(reportId, out var report))
                {
                    if (report.Length > data.Length)
                    {
                        data = new byte[report.Length];
                    }
                    Array.Copy(report, data, report.Length);
                }
            }
            return true;
        }

        public override bool WriteFeatureData(byte[] data)
        {
            if (!open || !IsConnected || data.Length == 0)
            {
                return false;
            }
            var copy = (byte[])data.Clone();
            lock (sync)
            {
                featureReports[copy[0]] = copy;
                featureReportsWritten.Add(copy);
            }
            FeatureReportWritten?.Invoke((byte[])copy.Clone());
            return true;
        }

        /// <summary>
        /// Takes the next queued input report, waiting up to timeout milliseconds (0 waits until
        /// one is queued, or the device is closed or removed).
        /// </summary>
        public override HidDeviceData FastRead(int timeout = 0)
        {
            if (!open || !IsConnected)
            {
                return new HidDeviceData(ReadStatus.NotConnected);
            }
            CancellationToken token;
            lock (sync)
            {
                token = readCancel.Token;
            }
            try
            {
                if (inputReports.TryTake(out var report, timeout > 0 ? timeout : Timeout.Infinite, token))
                {
                    return new HidDeviceData(report, ReadStatus.Success);
                }
                return new HidDeviceData(ReadStatus.WaitTimedOut);
            }
            catch (OperationCanceledException)
            {
                return new HidDeviceData(ReadStatus.NotConnected);
            }
        }

        public override bool Write(byte[] data, int timeout = 0)
        {
            if (!open || !IsConnected)
            {
                return false;
            }
            var copy = (byte[])data.Clone();
            lock (sync)
            {
                outputReportsWritten.Add(copy);
            }
            OutputReportWritten?.Invoke((byte[])copy.Clone());
            return true;
        }

        internal void Plugged()
        {
            OnInserted();
        }

        internal void Unplugged()
        {
            CancelReads();
            OnRemoved();
        }

        private void CancelReads()
        {
            lock (sync)
            {
                readCancel.Cancel();
                readCancel = new CancellationTokenSource();
            }
        }
    }
}
