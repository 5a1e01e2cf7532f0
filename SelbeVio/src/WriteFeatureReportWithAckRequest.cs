/*
 * Declares a write request shaped like WriteFeatureReportRequest, plus a generic handler that
 * sends feature-report writes over UART or HID. The handler's type constraint names
 * WriteFeatureReportRequest<TParameter>, so that is the request type it processes. A derived class
 * supplies FormatWriteBuffer. Process checks that the device is open and the report supported,
 * sends the buffer, and maps the returned status to an AcknowledgeEvent with no value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    /// <summary>
    /// Its members match WriteFeatureReportRequest one for one; only the type itself differs.
    /// </summary>
    class WriteFeatureReportWithAckRequest<TParameter> : SelbeVioApiRequest<AcknowledgeEvent>
    {
        public WriteFeatureReportWithAckRequest(OutFeatureReport t, TParameter data, System.Threading.CancellationToken token, int retryCount = 10) :
            base()
        {
            this.ReportType = t;
            this.Data = data;
            this.Token = token;
            this.RetryCount = retryCount;
        }
        public OutFeatureReport ReportType { get; private set; }
        public TParameter Data { get; private set; }
        public System.Threading.CancellationToken Token { get; private set; }
        public int RetryCount { get; private set; }
    }

    /// <summary>
    /// Unlike the read handlers it has no ParseReadBuffer, so a write succeeds or fails on the
    /// status alone.
    /// </summary>
    abstract class WriteFeatureReportRequestHandler<TParameter, TRequest> : SelbeVioApiRequestHandler<TRequest> where TRequest : WriteFeatureReportRequest<TParameter>
    {
        public abstract bool FormatWriteBuffer(TRequest request, out byte[] data);

        public WriteFeatureReportRequestHandler(SelbeVioApiRequestQueue q) : base(q)
        {}

        public WriteFeatureReportRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport) : base(q, getReportSupport)
        {
            
        }

        public override void Validate(ISelbeVioDevice device, TRequest request)
        {}

        /// <summary>
        /// Each branch sets the result or exception once. ClearQueue runs on every failure after
        /// the open and support checks, but not on the early returns and not on Success.
        /// </summary>
        public override async Task Process(ISelbeVioDevice device, TRequest request)
        {
            SelbeVioDeviceShell.DeviceAsyncCallStatus status;
            byte[] buffer;

            if (device.ConnectionType == ConnectionType.UART)
            {
                var dev = (SelbeVioDeviceUART)device;

                if (!dev.IsDeviceOpen())
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.DeviceDisconnected));
                    return;
                }

                if (!this.IsReportSupported)
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.NotSupported));
                    return;
                }

                if (!this.FormatWriteBufferInternal(request, out buffer))
                {
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // The UART write with acknowledgement passes the fixed values 1, 0 and 0 instead
                // of the request's RetryCount.
                status = await dev.UartWriteDataAsyncWithAck(buffer, (byte)request.ReportType, request.Token, 1, 0, 0);
            }
            else
            {
                var dev = (SelbeVioDevice)device;

                if (!dev.IsDeviceOpen())
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.DeviceDisconnected));
                    return;
                }

                if (!this.IsReportSupported)
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.NotSupported));
                    return;
                }

                if (!this.FormatWriteBufferInternal(request, out buffer))
                {
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // HID writes the feature report using the request's RetryCount and does not pass
                // the report type separately.
                status = await dev.HidWriteFeatureDataWithRetries(buffer, request.Token, request.RetryCount);
            }

            switch (status.State)
            {
                // With an exception the task faults; without one the result is Error.
                case AcknowledgeState.Fail:
                    this.ClearQueue();
                    if (status.Exception != null)
                        request.SetException(status.Exception);
                    else
                        request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

                // Ok becomes Success and carries status.Retries.
                case AcknowledgeState.Ok:
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Success, status.Retries));
                    break;

                // These three states are passed through unchanged.
                case AcknowledgeState.CRCFail:
                case AcknowledgeState.Canceled:
                case AcknowledgeState.Timeout:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, status.State, status.Retries));
                    break;

                default:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

            }
        }

        /// <summary>
        /// Any exception from the derived formatter becomes false with an empty buffer, so Process
        /// answers MalformedInput.
        /// </summary>
        private bool FormatWriteBufferInternal(TRequest request, out byte[] data)
        {
            try
            {
                return this.FormatWriteBuffer(request, out data);
            }
            catch (Exception)
            {
                data = new byte[0];
                return false;
            }
        }
    }
}
