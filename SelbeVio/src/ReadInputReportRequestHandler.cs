/*
 * Writes a request and reads back an input report, over UART or HID, and returns the parsed value
 * in an AcknowledgeEvent<TReturn>. The request names an OutFeatureReport. A derived handler builds
 * the outgoing buffer with FormatWriteBuffer and decodes the reply with ParseReadBuffer. On both
 * connection types Process runs the open check, the support check and formatting, in that order.
 * It then performs the transfer and maps the status to a result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    class ReadInputReportRequest<TReturn> : SelbeVioApiRequest<AcknowledgeEvent<TReturn>>
    {
        public ReadInputReportRequest(OutFeatureReport t, System.Threading.CancellationToken token, int retryCount = 10) :
            base()
        {
            this.ReportType = t;
            this.Token = token;
            this.RetryCount = retryCount;
        }
        /// <summary>
        /// This is an OutFeatureReport, unlike the InFeatureReport used by the feature-read
        /// requests. Its byte value is the id in every AcknowledgeEvent this handler produces.
        /// </summary>
        public OutFeatureReport ReportType { get; private set; }
        public System.Threading.CancellationToken Token { get; private set; }
        public int RetryCount { get; private set; }
    }

    abstract class ReadInputReportRequestHandler<TReturn, TRequest> : SelbeVioApiRequestHandler<TRequest> where TRequest : ReadInputReportRequest<TReturn>
    {
        public abstract bool FormatWriteBuffer(TRequest request, out byte[] data);
        public abstract bool ParseReadBuffer(TRequest request, byte[] data, out TReturn value);

        public ReadInputReportRequestHandler(SelbeVioApiRequestQueue q) : base(q)
        {}

        public ReadInputReportRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport) : base(q, getReportSupport)
        {

        }

        public override void Validate(ISelbeVioDevice device, TRequest request)
        {}

        public override async Task Process(ISelbeVioDevice device, TRequest request)
        {
            SelbeVioDeviceShell.DeviceAsyncCallStatus status;
            // Declared once because both branches fill it before their transfer.
            byte[] buffer;

            if (device.ConnectionType == ConnectionType.UART)
            {
                var dev = (SelbeVioDeviceUART)device;

                // An unopened device ends the request with DeviceDisconnected and leaves the queue
                // untouched.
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

                if (!this.FormatWriteBufferInternal(request, out buffer))
                {
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // UART uses the same feature-read call as the other read handlers, with the fixed
                // values 1, 0 and 0 instead of the request's RetryCount.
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

                if (!this.FormatWriteBufferInternal(request, out buffer))
                {
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // HID sends the buffer and reads the input report using the request's RetryCount.
                // The status returns the reply bytes and the retry count.
                status = await dev.HidReadInputReportWithRetriesAndAckAsync(buffer, (byte)request.ReportType, request.Token, request.RetryCount);
            }

            switch (status.State)
            {
                // With an exception the task faults through SetException; without one the result
                // is Error.
                case AcknowledgeState.Fail:
                    this.ClearQueue();
                    if (status.Exception != null)
                        request.SetException(status.Exception);
                    else
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

                case AcknowledgeState.Ok:
                    TReturn val;
                    // Only this case runs ParseReadBuffer. A false return or a throw gives
                    // MalformedInput and clears the queue.
                    if (this.ParseReadBufferInternal(request, status.Data, out val))
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Success, status.Retries, val));
                    else
                    {
                        this.ClearQueue();
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput, status.Retries));
                    }
                    break;

                // CRCFail, Canceled and Timeout keep their own state in the result, together with
                // the retry count.
                case AcknowledgeState.CRCFail:
                case AcknowledgeState.Canceled:
                case AcknowledgeState.Timeout:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, status.State, status.Retries));
                    break;

                // Every other state maps to Error.
                default:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

            }
        }

        /// <summary>
        /// Any exception from the derived formatter becomes false with an empty buffer, which
        /// Process reports as MalformedInput.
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

        /// <summary>
        /// Any exception from the derived parser becomes false with default(TReturn).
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
