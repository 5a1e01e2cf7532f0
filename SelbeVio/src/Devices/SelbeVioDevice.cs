using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HidLibrary;
using SelbeVio.Events;
using SelbeVio.Parsers;

namespace SelbeVio
{
    /// <summary>
    /// A SelbeVio frame on USB HID. Settings travel as feature reports, debug data as output
    /// reports; a reader thread takes every input report the device sends and hands it to the
    /// shell's parsers, and to the requests waiting for an acknowledgement or answer.
    /// </summary>
    internal class SelbeVioDevice : SelbeVioDeviceCommon
    {
        /// <summary>
        /// How long one input report read waits before the reader checks whether to stop.
        /// </summary>
        private const int ReadTimeout = 100;

        private readonly HidFastReadDevice device;
        private CancellationTokenSource readerStop;
        private Task reader;

        public SelbeVioDevice(HidFastReadDevice device, string applicationPath)
            : base(applicationPath)
        {
            this.device = device;
            this.ConnectionType = ConnectionType.HID;
            this.DevicePath = device.DevicePath;
            // The release number is BCD-like: the high byte is the major and the low byte the
            // minor version, as SelbeVioDetect reads it.
            var version = device.Attributes.Version;
            this.Version = new SelbeVioVersion((version & 0xFF00) >> 8, version & 0x00FF);
            this.Name = ReadString(device.ReadProduct, SelbeVioUtil.GetMediaName);
            this.Serial = ReadString(device.ReadSerialNumber, s => s);
        }

        /// <summary>
        /// Open once the reader runs: the service's cache opens the HID handle before it wraps it
        /// and calls OpenDevice only while this is false, and OpenDevice starts the reader.
        /// </summary>
        public override bool IsOpen => device.IsOpen && reader != null;

        public override bool IsConnected => device.IsConnected;

        public bool IsDeviceOpen()
        {
            return !IsDisposed && device.IsOpen;
        }

        private static string ReadString(ReadBytes read, Func<string, string> convert)
        {
            try
            {
                if (read(out var bytes) && bytes != null)
                {
                    return convert(Encoding.Unicode.GetString(bytes).Split('\0')[0]);
                }
            }
            catch (Exception)
            {
                // Not every device answers its string descriptors.
            }
            return string.Empty;
        }

        private delegate bool ReadBytes(out byte[] data);

        #region Open and close

        public override Task<bool> OpenDeviceAsync()
        {
            return Task.Run(() =>
            {
                if (IsDisposed)
                {
                    return false;
                }

                if (!device.IsOpen)
                {
                    device.OpenDevice();
                }

                if (!device.IsOpen)
                {
                    return false;
                }

                StartReader();
                return true;
            });
        }

        public override async Task CloseDeviceAsync()
        {
            await StopReaderAsync();
            CancelInputReportWaits();
            device.CloseDevice();
        }

        private void StartReader()
        {
            if (reader != null)
            {
                return;
            }

            readerStop = new CancellationTokenSource();
            var stop = readerStop.Token;
            reader = Task.Factory.StartNew(() => ReadInputReports(stop), stop, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private async Task StopReaderAsync()
        {
            var task = reader;
            if (task == null)
            {
                return;
            }

            readerStop.Cancel();
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            readerStop.Dispose();
            readerStop = null;
            reader = null;
        }

        private void ReadInputReports(CancellationToken stop)
        {
            while (!stop.IsCancellationRequested && device.IsOpen)
            {
                var report = device.FastRead(ReadTimeout);
                switch (report.Status)
                {
                    case ReadStatus.Success:
                        ProcessInputReport(report.Data);
                        break;
                    case ReadStatus.WaitTimedOut:
                        break;
                    default:
                        // Not connected or a read error: the device is gone; stop reading.
                        return;
                }
            }
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Reports are sent at the device's full report length, zero-padded.
        /// </summary>
        private static byte[] Pad(byte[] buffer, int length)
        {
            if (buffer.Length >= length)
            {
                return buffer;
            }
            var padded = new byte[length];
            Array.Copy(buffer, padded, buffer.Length);
            return padded;
        }

        private async Task<bool> WriteFeatureAsync(byte[] buffer, int delayBeforeWrite, int delayAfterWrite, CancellationToken token)
        {
            if (delayBeforeWrite > 0)
            {
                await Task.Delay(delayBeforeWrite, token);
            }
            bool written = device.WriteFeatureData(Pad(buffer, device.Capabilities.FeatureReportByteLength));
            if (written && delayAfterWrite > 0)
            {
                await Task.Delay(delayAfterWrite, token);
            }
            return written;
        }

        /// <summary>
        /// Runs attempt up to retryCount times (at least once), passing the attempt number, until
        /// it gives a status; when no try gives one the call fails after all tries. Cancellation
        /// gives Canceled, any other exception Fail with that exception.
        /// </summary>
        private static async Task<DeviceAsyncCallStatus> WithRetriesAsync(int retryCount, CancellationToken token, Func<int, Task<DeviceAsyncCallStatus?>> attempt)
        {
            int tries = Math.Max(1, retryCount);
            try
            {
                for (int tried = 1; tried <= tries; tried++)
                {
                    token.ThrowIfCancellationRequested();
                    var status = await attempt(tried);
                    if (status.HasValue)
                    {
                        return status.Value;
                    }
                }
                return new DeviceAsyncCallStatus(AcknowledgeState.Fail, tries);
            }
            catch (OperationCanceledException)
            {
                return new DeviceAsyncCallStatus(AcknowledgeState.Canceled);
            }
            catch (Exception e)
            {
                return new DeviceAsyncCallStatus(AcknowledgeState.Fail, e);
            }
        }

        /// <summary>
        /// Writes a feature report, trying up to retryCount times (at least once).
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidWriteFeatureDataWithRetries(byte[] buffer, CancellationToken token, int retryCount, int delayBeforeWrite = 0, int delayAfterWrite = 0)
        {
            return WithRetriesAsync(retryCount, token, async attempt =>
            {
                if (await WriteFeatureAsync(buffer, delayBeforeWrite, delayAfterWrite, token))
                {
                    return new DeviceAsyncCallStatus(AcknowledgeState.Ok, attempt);
                }
                return null;
            });
        }

        /// <summary>
        /// Writes a feature report and waits for the device's WriteAck setup report for it. A
        /// write the device refuses is tried again, up to retryCount times.
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidWriteFeatureDataWithRetriesAndAckAsync(byte[] buffer, byte reportType, CancellationToken token, int retryCount, int delayBeforeWrite = 0, int delayAfterWrite = 0)
        {
            return WithRetriesAsync(retryCount, token, async attempt =>
            {
                var acknowledgement = ExpectInputReport(AcknowledgeFor(HeaderType.WriteAck, reportType), token);
                if (await WriteFeatureAsync(buffer, delayBeforeWrite, delayAfterWrite, token))
                {
                    return AcknowledgeStatus(await acknowledgement, attempt);
                }
                return null;
            });
        }

        /// <summary>
        /// Reads a feature report, trying up to retryCount times.
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidReadFeatureDataWithRetries(byte reportId, CancellationToken token, int retryCount, int delayBeforeRead, int delayAfterRead)
        {
            return WithRetriesAsync(retryCount, token, async attempt =>
            {
                if (delayBeforeRead > 0)
                {
                    await Task.Delay(delayBeforeRead, token);
                }
                if (device.ReadFeatureData(out var data, reportId))
                {
                    if (delayAfterRead > 0)
                    {
                        await Task.Delay(delayAfterRead, token);
                    }
                    return new DeviceAsyncCallStatus(AcknowledgeState.Ok, data, attempt);
                }
                return null;
            });
        }

        /// <summary>
        /// Asks for a report by sub-id (the request buffer names it), then reads the answer from
        /// the reportId feature report.
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidReadFeatureDataWithSubIdRetriesAsync(byte reportId, byte[] buffer, byte reportType, CancellationToken token, int retryCount, int delayBeforeWrite, int delayAfterWrite)
        {
            return WithRetriesAsync(retryCount, token, async attempt =>
            {
                if (await WriteFeatureAsync(buffer, delayBeforeWrite, delayAfterWrite, token) && device.ReadFeatureData(out var data, reportId))
                {
                    return new DeviceAsyncCallStatus(AcknowledgeState.Ok, data, attempt);
                }
                return null;
            });
        }

        /// <summary>
        /// As HidReadFeatureDataWithSubIdRetriesAsync, but the device first acknowledges the
        /// request with a ReadAck setup report; the answer is read only once that says Success.
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidReadFeatureDataWithSubIdRetriesAndAckAsync(byte reportId, byte[] buffer, byte reportType, CancellationToken token, int retryCount)
        {
            return WithRetriesAsync(retryCount, token, async attempt =>
            {
                var acknowledgement = ExpectInputReport(AcknowledgeFor(HeaderType.ReadAck, reportType), token);
                if (!await WriteFeatureAsync(buffer, 0, 0, token))
                {
                    return null;
                }

                var status = AcknowledgeStatus(await acknowledgement, attempt);
                if (status.State != AcknowledgeState.Ok)
                {
                    return status;
                }

                if (device.ReadFeatureData(out var data, reportId))
                {
                    return new DeviceAsyncCallStatus(AcknowledgeState.Ok, data, attempt);
                }
                return null;
            });
        }

        /// <summary>
        /// Sends a request feature report (e.g. Setup) and waits for the setup input report that
        /// answers it; the answer's bytes are the result.
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidReadInputReportWithRetriesAndAckAsync(byte[] buffer, byte reportType, CancellationToken token, int retryCount)
        {
            return WithRetriesAsync(retryCount, token, async attempt =>
            {
                var answer = ExpectInputReport(data => data.Length >= 2 && data[0] == (byte)InputReport.SetupData && data[1] == (byte)HeaderType.Setup, token);
                if (await WriteFeatureAsync(buffer, 0, 0, token))
                {
                    return new DeviceAsyncCallStatus(AcknowledgeState.Ok, await answer, attempt);
                }
                return null;
            });
        }

        /// <summary>
        /// Writes an output report, trying up to retryCount times.
        /// </summary>
        internal Task<DeviceAsyncCallStatus> HidWriteOutputDataWithRetries(byte[] buffer, CancellationToken token, int retryCount)
        {
            return Task.Run(() => WithRetriesAsync(retryCount, token, attempt =>
                Task.FromResult(device.Write(Pad(buffer, device.Capabilities.OutputReportByteLength)) ?
                    new DeviceAsyncCallStatus(AcknowledgeState.Ok, attempt) : (DeviceAsyncCallStatus?)null)));
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                StopReaderAsync().GetAwaiter().GetResult();
                device.CloseDevice();
            }
            base.Dispose(disposing);
        }
    }
}
