/*
 * Reads a feature report from a device connected over UART or HID and returns the result as an
 * AcknowledgeEvent<TReturn>. A ReadFeatureReportRequest names the report and carries the
 * cancellation token and retry count. A derived handler supplies FormatDataRequestBuffer and
 * ParseReadBuffer. Process checks that the device is open, then that the report is supported,
 * performs the read, and maps the returned status to one acknowledge state. It then completes the
 * request through SetResult or SetException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    class ReadFeatureReportRequest<TReturn> : SelbeVioApiRequest<AcknowledgeEvent<TReturn>>
    {
        public ReadFeatureReportRequest(InFeatureReport t, System.Threading.CancellationToken token, int retryCount = 10) :
            base()
        {
            this.ReportType = t;
            this.Token = token;
            this.RetryCount = retryCount;
        }
        public InFeatureReport ReportType { get; private set; }
        public System.Threading.CancellationToken Token { get; private set; }
        public int RetryCount { get; private set; }
    }

    abstract class ReadFeatureReportRequestHandler<TReturn, TRequest> : SelbeVioApiRequestHandler<TRequest> where TRequest : ReadFeatureReportRequest<TReturn>
    {
        /// <summary>
        /// Called only on the UART path; the HID path reads by report id and never formats a
        /// buffer.
        /// </summary>
        public abstract bool FormatDataRequestBuffer(TRequest request, out byte[] data);
        public abstract bool ParseReadBuffer(TRequest request, byte[] data, out TReturn value);

        public ReadFeatureReportRequestHandler(SelbeVioApiRequestQueue q) : base(q)
        {}

        public ReadFeatureReportRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport) : base(q, getReportSupport)
        {

        }

        public override void Validate(ISelbeVioDevice device, TRequest request)
        {}

        /// <summary>
        /// Each branch sets the request's result or exception once. ClearQueue runs on every
        /// failure after the open and support checks. It does not run on the early
        /// DeviceDisconnected or NotSupported returns, nor on Success.
        /// </summary>
        public override async Task Process(ISelbeVioDevice device, TRequest request)
        {
            SelbeVioDeviceShell.DeviceAsyncCallStatus status;

            // The cast is chosen from ConnectionType, so it holds only when that property matches
            // the object's actual class.
            if (device.ConnectionType == ConnectionType.UART)
            {
                var dev = (SelbeVioDeviceUART)device;

                if (!dev.IsDeviceOpen())
                {
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.DeviceDisconnected));
                    return;
                }

                if (!this.IsReportSupported)
                {
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.NotSupported));
                    return;
                }

                byte[] buffer;
                if (!this.FormatDataRequestBufferInternal(request, out buffer))
                {
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // The UART read passes the fixed values 1, 0 and 0 rather than the request's
                // RetryCount.
                status = await dev.UartReadFeatureDataAsync(buffer, (byte)request.ReportType, request.Token, 1, 0, 0);
            }
            else
            {
                var dev = (SelbeVioDevice)device;

                if (!dev.IsDeviceOpen())
                {
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.DeviceDisconnected));
                    return;
                }

                if (!this.IsReportSupported)
                {
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.NotSupported));
                    return;
                }

                // No buffer is formatted on this path. The read is addressed by ReportType alone,
                // with the request's RetryCount and zero for the last two arguments.
                status = await dev.HidReadFeatureDataWithRetries((byte)request.ReportType, request.Token, request.RetryCount, 0, 0);
            }

            switch (status.State)
            {
                // A Fail that carries an exception faults the request's task instead of producing
                // an Error result.
                case AcknowledgeState.Fail:
                    this.ClearQueue();
                    if (status.Exception != null)
                        request.SetException(status.Exception);
                    else
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

                case AcknowledgeState.Ok:
                    TReturn val;
                    // A parse that returns false or throws becomes MalformedInput, and the retry
                    // count is kept.
                    if (this.ParseReadBufferInternal(request, status.Data, out val))
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Success, status.Retries, val));
                    else
                    {
                        this.ClearQueue();
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput, status.Retries));
                    }
                    break;

                // These three states pass through unchanged, so callers can tell a checksum
                // failure, a cancel and a timeout apart.
                case AcknowledgeState.CRCFail:
                case AcknowledgeState.Canceled:
                case AcknowledgeState.Timeout:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, status.State, status.Retries));
                    break;

                // Any state not listed above is reported as Error.
                default:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

            }
        }

        /// <summary>
        /// Turns any exception from the derived formatter into false with an empty buffer, so
        /// Process reports MalformedInput instead of throwing.
        /// </summary>
        private bool FormatDataRequestBufferInternal(TRequest request, out byte[] data)
        {
            try
            {
                return this.FormatDataRequestBuffer(request, out data);
            }
            catch (Exception)
            {
                data = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Turns any exception from the derived parser into false with default(TReturn), which
        /// leads to MalformedInput.
        /// </summary>
        private bool ParseReadBufferInternal(TRequest request, byte[] data, out TReturn value)
        {
            try
            {
                return this.ParseReadBuffer(request, data, out value);
            }
            catch (Exception)
            {
                value = default(TReturn);
                return false;
            }
        }
    }
}
