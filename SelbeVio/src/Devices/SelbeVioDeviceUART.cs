/*
 * Carries a device's reports over a serial port by wrapping them in checksummed frames. Outgoing
 * writes and read requests are framed and written directly to the port. Incoming bytes arrive on
 * the port's DataReceived event and are reassembled into frames under a lock. Input reports go to
 * ProcessInputReport, and feature answers complete the waiters that ExpectFeatureAnswer
 * registered. Each transfer registers its waiter before sending and retries only when a corrupted
 * frame ends its wait. The port exists only between OpenDeviceAsync and close, so transfers made
 * outside that span fail when Send throws and the exception is caught.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;
using SelbeVio.Parsers;

namespace SelbeVio
{
    /// <summary>
    /// A SelbeVio frame on a serial port. Reports travel in frames:
    /// 0x7E, kind, payload length, payload, CRC-8 (polynomial 0x07) over kind, length and payload.
    /// The host sends writes (kind 0x10, feature or output report) and read requests (0x11); the
    /// device sends input reports (0x01) and feature report answers (0x02). Writes are
    /// acknowledged with a WriteAck setup input report, as over HID. A frame whose CRC does not
    /// match fails the transfer waiting for it with CRCFail.
    /// </summary>
    internal class SelbeVioDeviceUART : SelbeVioDeviceCommon
    {
        /// <summary>
        /// Receive resynchronises on this byte, dropping anything that arrives before it.
        /// </summary>
        internal const byte FrameStart = 0x7E;
        internal const byte KindInputReport = 0x01;
        internal const byte KindFeatureAnswer = 0x02;
        internal const byte KindWrite = 0x10;
        internal const byte KindReadRequest = 0x11;

        /// <summary>
        /// How long the identity reads made on open may take each.
        /// </summary>
        private const int IdentityTimeout = 1000;

        /// <summary>
        /// Bytes received but not yet parsed into a whole frame; it is only touched under
        /// lock(received).
        /// </summary>
        private readonly SerialPortConfiguration configuration;
        private readonly List<byte> received = new List<byte>();
        /// <summary>
        /// Pending feature-answer reads, guarded by lock(featureWaiters); more than one may wait
        /// for the same report type.
        /// </summary>
        private readonly List<FeatureWaiter> featureWaiters = new List<FeatureWaiter>();
        /// <summary>
        /// Replaced with a fresh source each time a frame fails its CRC, and the old one is
        /// completed, so every wait that captured the old task ends with CRCFail.
        /// </summary>
        private TaskCompletionSource<bool> crcFailure = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Null while closed; ClosePort sets it back to null.
        /// </summary>
        private SerialPort port;

        /// <summary>
        /// Name starts as the port name and Serial as empty; OpenDeviceAsync replaces both with
        /// what the device reports when those reads succeed.
        /// </summary>
        public SelbeVioDeviceUART(SerialPortConfiguration configuration, string applicationPath)
            : base(applicationPath)
        {
            this.configuration = configuration;
            this.ConnectionType = ConnectionType.UART;
            this.DevicePath = configuration.Name;
            this.Name = configuration.Name;
            this.Serial = string.Empty;
        }

        public override bool IsOpen => port != null && port.IsOpen;

        public override bool IsConnected => IsOpen;

        public bool IsDeviceOpen()
        {
            return !IsDisposed && IsOpen;
        }

        /// <summary>
        /// One outstanding read; it is completed with the whole payload of the first matching
        /// feature answer.
        /// </summary>
        private class FeatureWaiter
        {
            public byte ReportType;
            public TaskCompletionSource<byte[]> Completion = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        #region Open and close

        /// <summary>
        /// Opens the port with the configured settings (115200 baud, 8N1 when none are set), then
        /// reads the firmware version, product name and serial number the device reports.
        /// </summary>
        public override async Task<bool> OpenDeviceAsync()
        {
            if (IsDisposed)
            {
                return false;
            }

            // When the port is already open it is reused, but the identity reads below still run
            // again.
            if (!IsOpen)
            {
                var settings = configuration.PortConfiguration ?? new PortConfiguration() { BaudRate = BaudRates.Baud115200, Parity = System.IO.Ports.Parity.None, DataBits = 8, StopBits = System.IO.Ports.StopBits.One };
                port = new SerialPort(configuration.Name)
                {
                    BaudRate = (int)settings.BaudRate,
                    Parity = settings.Parity,
                    DataBits = settings.DataBits,
                    StopBits = settings.StopBits,
                    Handshake = settings.Handshake,
                    ReadTimeout = settings.ReadTimeout,
                    WriteTimeout = settings.WriteTimeout,
                };
                // The handler is attached before Open so that it is in place for the first bytes
                // the device sends.
                port.DataReceived += OnDataReceived;
                port.Open();
            }

            // Failed identity reads do not fail the open. The product name and serial are read
            // only after the revision read succeeds, and the result depends only on whether the
            // port is open.
            var revision = await ReadRevisionNumberDataAsync(IdentityTimeout, CancellationToken.None);
            if (revision.Successful)
            {
                Version = new SelbeVioVersion(revision.Data.MajorRevision, revision.Data.MinorRevision);

                var product = await ReadProductNameDataAsync(IdentityTimeout, CancellationToken.None);
                if (product.Successful && !string.IsNullOrEmpty(product.Data.ProductName))
                {
                    Name = product.Data.ProductName;
                }

                var serial = await ReadSerialNumberDataAsync(IdentityTimeout, CancellationToken.None);
                if (serial.Successful && serial.Data.SerialNumber != null)
                {
                    Serial = serial.Data.SerialNumber;
                }
            }

            return IsOpen;
        }

        public override Task CloseDeviceAsync()
        {
            return Task.Run(() =>
            {
                // Input-report waits are cancelled before the port goes away, so callers waiting
                // on them finish as cancelled.
                CancelInputReportWaits();
                ClosePort();
            });
        }

        private void ClosePort()
        {
            // The field is cleared before closing, so an OnDataReceived call that is already
            // running sees null and returns without reading.
            var p = port;
            port = null;
            if (p != null)
            {
                p.DataReceived -= OnDataReceived;
                if (p.IsOpen)
                {
                    p.Close();
                }
                p.Dispose();
            }
        }

        #endregion

        #region Framing

        /// <summary>
        /// MSB-first CRC-8 with initial value 0 and no final XOR. For example, the single byte 0x01
        /// shifts left seven times to 0x80, and the eighth shift gives 0x100 ^ 0x07, which
        /// truncates to 0x07.
        /// </summary>
        internal static byte Crc8(IEnumerable<byte> bytes)
        {
            byte crc = 0;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Produces start, kind, length, payload and CRC, with the CRC covering everything after
        /// the start byte. For example, kind 0x11 with payload {0x05} becomes 7E 11 01 05 followed
        /// by the CRC of 11 01 05. The length is written as one byte, so only payloads of up to 255
        /// bytes are described correctly.
        /// </summary>
        internal static byte[] BuildFrame(byte kind, byte[] payload)
        {
            var frame = new List<byte>(payload.Length + 4) { FrameStart, kind, (byte)payload.Length };
            frame.AddRange(payload);
            frame.Add(Crc8(frame.Skip(1)));
            return frame.ToArray();
        }

        /// <summary>
        /// Writes synchronously and throws when the port is null or closed; the transfer methods
        /// turn that exception into a Fail status.
        /// </summary>
        private void Send(byte kind, byte[] payload)
        {
            var frame = BuildFrame(kind, payload);
            port.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Runs on the serial port's event thread and hands over whatever bytes are available at
        /// that moment.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var p = port;
            if (p == null || !p.IsOpen)
            {
                return;
            }

            var bytes = new byte[p.BytesToRead];
            int count = p.Read(bytes, 0, bytes.Length);
            Receive(bytes.Take(count));
        }

        /// <summary>
        /// Collects received bytes and handles every complete frame in them; bytes before a frame
        /// start are dropped.
        /// </summary>
        internal void Receive(IEnumerable<byte> bytes)
        {
            lock (received)
            {
                received.AddRange(bytes);

                while (true)
                {
                    // After each extracted frame the search restarts at the head of the buffer, so
                    // several frames that arrive in one read are all handled.
                    int start = received.IndexOf(FrameStart);
                    if (start < 0)
                    {
                        // Without a start byte none of the buffered bytes can belong to a frame,
                        // so they are discarded.
                        received.Clear();
                        return;
                    }
                    if (start > 0)
                    {
                        received.RemoveRange(0, start);
                    }
                    // A frame needs 4 + length bytes in total, made of start, kind, length,
                    // payload and CRC. The length byte at index 2 must arrive first; for example,
                    // a length of 2 waits until 6 bytes are buffered.
                    if (received.Count < 3 || received.Count < 4 + received[2])
                    {
                        return;
                    }

                    int length = received[2];
                    var frame = received.GetRange(0, 4 + length).ToArray();
                    received.RemoveRange(0, 4 + length);

                    // The CRC is computed over kind, length and payload, which are bytes 1 to 2 +
                    // length, and compared with the byte that follows them.
                    if (Crc8(frame.Skip(1).Take(2 + length)) != frame[3 + length])
                    {
                        // The source is swapped before it is completed, so waits started from now
                        // on use the fresh one. The corrupted frame is dropped without being
                        // logged or dispatched.
                        var failed = Interlocked.Exchange(ref crcFailure, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
                        failed.TrySetResult(true);
                        continue;
                    }

                    var payload = frame.Skip(3).Take(length).ToArray();
                    // Only frames that pass the CRC check are logged. Frames of any other kind are
                    // logged and then ignored.
                    LogFrame(frame);
                    if (frame[1] == KindInputReport)
                    {
                        // Input reports are handled while lock(received) is still held, so parsing
                        // waits until the handler returns.
                        ProcessInputReport(payload);
                    }
                    else if (frame[1] == KindFeatureAnswer)
                    {
                        CompleteFeatureWaiters(payload);
                    }
                }
            }
        }

        private void CompleteFeatureWaiters(byte[] payload)
        {
            List<FeatureWaiter> matched;
            lock (featureWaiters)
            {
                // A payload matches when its first byte is the waiter's report type, or when it is
                // the Output prefix followed by that type. An empty payload matches no waiter.
                matched = featureWaiters.Where(w => payload.Length > 0 && (payload[0] == w.ReportType || (payload.Length > 1 && payload[0] == (byte)OutFeatureReport.Output && payload[1] == w.ReportType))).ToList();
                foreach (var waiter in matched)
                {
                    featureWaiters.Remove(waiter);
                }
            }
            // Completion happens after the lock is released. Continuations run asynchronously, so
            // waiting code never runs on the receive thread.
            foreach (var waiter in matched)
            {
                waiter.Completion.TrySetResult(payload);
            }
        }

        private Task<byte[]> ExpectFeatureAnswer(byte reportType, CancellationToken token)
        {
            var waiter = new FeatureWaiter() { ReportType = reportType };
            lock (featureWaiters)
            {
                featureWaiters.Add(waiter);
            }
            // Cancelling the token removes the waiter and cancels its task, so a cancelled read no
            // longer consumes answers.
            token.Register(() =>
            {
                lock (featureWaiters)
                {
                    featureWaiters.Remove(waiter);
                }
                waiter.Completion.TrySetCanceled();
            });
            return waiter.Completion.Task;
        }

        private void LogFrame(byte[] frame)
        {
            // With logging off, a log that is still open is closed. With logging on, the log is
            // created on first use or reopened.
            if (!LogOn)
            {
                if (uartLog != null && uartLog.IsOpen)
                {
                    uartLog.Close();
                }
                return;
            }

            if (uartLog == null)
            {
                uartLog = new SelbeVioUARTReceiveDataLog(applicationPath);
            }
            else if (!uartLog.IsOpen)
            {
                uartLog.Open();
            }
            // Each frame is written as a line of hex bytes separated by ", ", for example "7E, 01,
            // 00, 00".
            uartLog.WriteLine(BitConverter.ToString(frame).Replace("-", ", "));
        }

        /// <summary>
        /// Waits for the answer unless a corrupted frame arrives first, which gives CRCFail.
        /// </summary>
        private async Task<DeviceAsyncCallStatus> AwaitAnswer(Task<byte[]> answer, Func<byte[], DeviceAsyncCallStatus> status)
        {
            // The failure task is captured now, so a CRC failure on any frame, not only this
            // transfer's answer, ends the wait. Apart from that, the wait ends only when the
            // answer arrives or its token cancels it.
            var corrupted = crcFailure.Task;
            var first = await Task.WhenAny(answer, corrupted);
            if (first == corrupted)
            {
                return new DeviceAsyncCallStatus(AcknowledgeState.CRCFail);
            }
            return status(await answer);
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Sends a feature or output report and waits for the device's WriteAck for it.
        /// </summary>
        internal async Task<DeviceAsyncCallStatus> UartWriteDataAsyncWithAck(byte[] buffer, byte reportType, CancellationToken token, int retryCount = 1, int delayBeforeWrite = 0, int delayAfterWrite = 0)
        {
            // A retryCount of 0 or less still makes one attempt.
            int tries = Math.Max(1, retryCount);
            try
            {
                DeviceAsyncCallStatus status = new DeviceAsyncCallStatus(AcknowledgeState.Fail, tries);
                for (int attempt = 1; attempt <= tries; attempt++)
                {
                    token.ThrowIfCancellationRequested();
                    // The acknowledgement waiter is registered before sending, so an
                    // acknowledgement that arrives right away is still matched.
                    var acknowledgement = ExpectInputReport(AcknowledgeFor(HeaderType.WriteAck, reportType), token);
                    if (delayBeforeWrite > 0)
                    {
                        await Task.Delay(delayBeforeWrite, token);
                    }
                    Send(KindWrite, buffer);
                    if (delayAfterWrite > 0)
                    {
                        await Task.Delay(delayAfterWrite, token);
                    }
                    // The attempt number is copied so the lambda reports the attempt that actually
                    // produced the status.
                    int tried = attempt;
                    status = await AwaitAnswer(acknowledgement, ack => AcknowledgeStatus(ack, tried));
                    // Only CRCFail leads to another attempt. Ok and any other acknowledgement
                    // state is returned at once, and after the last attempt the CRCFail status
                    // itself is returned.
                    if (status.State != AcknowledgeState.CRCFail)
                    {
                        return status;
                    }
                }
                return status;
            }
            catch (OperationCanceledException)
            {
                // This covers the token checks, the delays and waits that are cancelled through
                // the token.
                return new DeviceAsyncCallStatus(AcknowledgeState.Canceled);
            }
            catch (Exception e)
            {
                // For example, a write timeout, or writing while the port is closed or null, ends
                // here as Fail carrying the exception.
                return new DeviceAsyncCallStatus(AcknowledgeState.Fail, e);
            }
        }

        /// <summary>
        /// Sends a read request and waits for the answer: the feature report named reportType
        /// (bare or behind the Output prefix), or, for a Setup request, the setup input report.
        /// </summary>
        internal async Task<DeviceAsyncCallStatus> UartReadFeatureDataAsync(byte[] buffer, byte reportType, CancellationToken token, int retryCount = 1, int delayBeforeWrite = 0, int delayAfterWrite = 0)
        {
            int tries = Math.Max(1, retryCount);
            try
            {
                DeviceAsyncCallStatus status = new DeviceAsyncCallStatus(AcknowledgeState.Fail, tries);
                for (int attempt = 1; attempt <= tries; attempt++)
                {
                    token.ThrowIfCancellationRequested();
                    // A Setup read is answered by the device with a setup input report (SetupData
                    // followed by the Setup header) rather than a feature answer. Other types wait
                    // for a feature answer keyed by reportType.
                    var answer = reportType == (byte)OutFeatureReport.Setup ?
                        ExpectInputReport(data => data.Length >= 2 && data[0] == (byte)InputReport.SetupData && data[1] == (byte)HeaderType.Setup, token) :
                        ExpectFeatureAnswer(reportType, token);
                    if (delayBeforeWrite > 0)
                    {
                        await Task.Delay(delayBeforeWrite, token);
                    }
                    Send(KindReadRequest, buffer);
                    if (delayAfterWrite > 0)
                    {
                        await Task.Delay(delayAfterWrite, token);
                    }
                    int tried = attempt;
                    // Any matching answer counts as Ok and carries its whole payload as the data.
                    status = await AwaitAnswer(answer, data => new DeviceAsyncCallStatus(AcknowledgeState.Ok, data, tried));
                    if (status.State != AcknowledgeState.CRCFail)
                    {
                        return status;
                    }
                }
                return status;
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

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The port is closed only on the first explicit dispose; base cleanup still runs in
            // every case.
            if (disposing && !IsDisposed)
            {
                ClosePort();
            }
            base.Dispose(disposing);
        }
    }
}
