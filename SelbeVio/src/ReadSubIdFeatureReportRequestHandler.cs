/*
 * Reads a feature report selected by a sub id, over UART or HID, and returns the parsed value as
 * an AcknowledgeEvent<TReturn>. The handler holds an outer report id and two delays, set once at
 * construction. The request supplies the sub id (ReportType), the token and the retry count.
 * Process checks the device and support, then formats the write buffer. On HID it picks one of
 * three read calls from the supports flags, and finally it maps the status to a result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    class ReadSubIdFeatureReportRequest<TReturn> : SelbeVioApiRequest<AcknowledgeEvent<TReturn>>
    {
        public ReadSubIdFeatureReportRequest(InFeatureReport t, System.Threading.CancellationToken token, int retryCount = 10) :
            base()
        {
            this.ReportType = t;
            this.Token = token;
            this.RetryCount = retryCount;
        }
        /// <summary>
        /// Sent as the sub id and used as the id in each AcknowledgeEvent. The outer report id
        /// comes from the handler's ReportId instead.
        /// </summary>
        public InFeatureReport ReportType { get; private set; }
        public System.Threading.CancellationToken Token { get; private set; }
        public int RetryCount { get; private set; }
    }

    abstract class ReadSubIdFeatureReportRequestHandler<TReturn, TRequest> : SelbeVioApiRequestHandler<TRequest> where TRequest : ReadSubIdFeatureReportRequest<TReturn>
    {
        public abstract bool FormatWriteBuffer(TRequest request, out byte[] data);
        public abstract bool ParseReadBuffer(TRequest request, byte[] data, out TReturn value);

        /// <summary>
        /// Uses delays of 50 and 150 and the Input report id unless told otherwise. The
        /// product-name handler, for example, passes its own report id through this constructor.
        /// </summary>
        public ReadSubIdFeatureReportRequestHandler(SelbeVioApiRequestQueue q, InFeatureReport reportId = InFeatureReport.Input) :
            this(q, 50, 150, reportId)
        { }

        /// <summary>
        /// Same defaults as above, with a supports selector handed to the base.
        /// </summary>
        public ReadSubIdFeatureReportRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport, InFeatureReport reportId = InFeatureReport.Input) :
            this(q, getReportSupport, 50, 150, reportId)
        {}

        /// <summary>
        /// The delays are used only by the two HID calls that accept them. The acknowledged read
        /// and the UART read ignore them.
        /// </summary>
        public ReadSubIdFeatureReportRequestHandler(SelbeVioApiRequestQueue q, int delayBeforeWrite, int delayAfterWrite, InFeatureReport reportId = InFeatureReport.Input) : base(q)
        {
            this.ReportId = (byte)reportId;
            this.DelayBeforeWrite = delayBeforeWrite;
            this.DelayAfterWrite = delayAfterWrite;
        }

        public ReadSubIdFeatureReportRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport, int delayBeforeWrite, int delayAfterWrite, InFeatureReport reportId = InFeatureReport.Input) : base(q, getReportSupport)
        {
            this.ReportId = (byte)reportId;
            this.DelayBeforeWrite = delayBeforeWrite;
            this.DelayAfterWrite = delayAfterWrite;
        }

        /// <summary>
        /// The outer report id for the sub-id HID reads. It is not used on UART or on the plain
        /// feature read.
        /// </summary>
        public byte ReportId { get; private set; }
        public int DelayBeforeWrite { get; private set; }
        public int DelayAfterWrite { get; private set; }


        public override void Validate(ISelbeVioDevice device, TRequest request)
        {}

        public override async Task Process(ISelbeVioDevice device, TRequest request)
        {
            SelbeVioDeviceShell.DeviceAsyncCallStatus status;
            byte[] buffer;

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

                if (!this.FormatWriteBufferInternal(request, out buffer))
                {
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // UART ignores ReportId, the delays and RetryCount, and passes the fixed values 1,
                // 0 and 0.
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

                // Acknowledge is checked before SubId, so a device reporting both gets the
                // acknowledged read, which takes no delays.
                if (this.Supports.Acknowledge)
                    status = await dev.HidReadFeatureDataWithSubIdRetriesAndAckAsync(ReportId, buffer, (byte)request.ReportType, request.Token, request.RetryCount);
                else if (this.Supports.SubId)
                    status = await dev.HidReadFeatureDataWithSubIdRetriesAsync(ReportId, buffer, (byte)request.ReportType, request.Token, request.RetryCount, this.DelayBeforeWrite, this.DelayAfterWrite);
                else
                    status = await dev.HidReadFeatureDataWithRetries((byte)request.ReportType, request.Token, request.RetryCount, this.DelayBeforeWrite, this.DelayAfterWrite);
            }

            switch (status.State)
            {
                // A Fail with an exception faults the request's task; without one the result is
                // Error.
                case AcknowledgeState.Fail:
                    this.ClearQueue();
                    if (status.Exception != null)
                        request.SetException(status.Exception);
                    else
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

                case AcknowledgeState.Ok:
                    TReturn val;
                    // The reply bytes go to ParseReadBuffer. A false return or a throw gives
                    // MalformedInput and clears the queue.
                    if (this.ParseReadBufferInternal(request, status.Data, out val))
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Success, status.Retries, val));
                    else
                    {
                        this.ClearQueue();
                        request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.MalformedInput, status.Retries));
                    }
                    break;

                // These states are reported as they are, together with the retry count.
                case AcknowledgeState.CRCFail:
                case AcknowledgeState.Canceled:
                case AcknowledgeState.Timeout:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, status.State, status.Retries));
                    break;

                // Any state not listed above becomes Error.
                default:
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent<TReturn>((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

            }
        }

        /// <summary>
        /// Catches every exception from FormatWriteBuffer and returns false with an empty buffer,
        /// so a bad request surfaces as MalformedInput.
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
        /// Catches every exception from ParseReadBuffer and returns false with default(TReturn).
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
