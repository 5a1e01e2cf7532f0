/*
 * Sends one settings write to the device and completes its request with an AcknowledgeEvent.
 * Process branches on the connection type; on each branch it checks that the device is open, that
 * the report is supported and that the buffer formats, completing early with DeviceDisconnected,
 * NotSupported or MalformedInput. The buffer then goes to the UART write with acknowledgement, or
 * to an HID write chosen by the Acknowledge capability, and the returned status state is mapped to
 * the result.
 */
using System;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    /// <summary>
    /// Base class for feature-report writes the device acknowledges. Subclasses build the bytes;
    /// Process checks the connection and support, writes the report and, on a device that
    /// acknowledges writes, waits for the acknowledging input report before completing the
    /// request. The result maps the device status the same way as WriteFeatureReportRequestHandler.
    /// </summary>
    abstract class WriteFeatureReportWithAckRequestHandler<TParameter, TRequest> : SelbeVioApiRequestHandler<TRequest> where TRequest : WriteFeatureReportWithAckRequest<TParameter>
    {
        public abstract bool FormatWriteBuffer(TRequest request, out byte[] data);

        /// <summary>
        /// No support selector and zero delays before and after the write.
        /// </summary>
        public WriteFeatureReportWithAckRequestHandler(SelbeVioApiRequestQueue q) : this(q, null, 0, 0)
        {}

        public WriteFeatureReportWithAckRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport) : this(q, getReportSupport, 0, 0)
        {}

        /// <summary>
        /// The delays reach only the two HID write calls; the UART call passes fixed values
        /// instead.
        /// </summary>
        public WriteFeatureReportWithAckRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport, int delayBeforeWrite, int delayAfterWrite) : base(q, getReportSupport)
        {
            this.DelayBeforeWrite = delayBeforeWrite;
            this.DelayAfterWrite = delayAfterWrite;
        }

        public int DelayBeforeWrite { get; private set; }
        public int DelayAfterWrite { get; private set; }

        /// <summary>
        /// No request-level checks run here; bad data shows up only when FormatWriteBuffer fails or
        /// throws.
        /// </summary>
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
                    // The queue is cleared on this exit but not on the disconnected or unsupported
                    // exits above.
                    this.ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.MalformedInput));
                    return;
                }

                // This path passes 1, 0, 0 where the HID path passes the request's retry count and
                // the handler's two delays.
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

                // Without the Acknowledge capability the status comes from the write alone, not
                // from an acknowledging reply.
                if (this.Supports.Acknowledge)
                    status = await dev.HidWriteFeatureDataWithRetriesAndAckAsync(buffer, (byte)request.ReportType, request.Token, request.RetryCount, this.DelayBeforeWrite, this.DelayAfterWrite);
                else
                    status = await dev.HidWriteFeatureDataWithRetries(buffer, request.Token, request.RetryCount, this.DelayBeforeWrite, this.DelayAfterWrite);
            }

            switch (status.State)
            {
                case AcknowledgeState.Fail:
                    this.ClearQueue();
                    // A captured exception faults the request instead of completing it with Error.
                    if (status.Exception != null)
                        request.SetException(status.Exception);
                    else
                        request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Error, status.Retries));
                    break;

                // Ok is the only state that leaves the queue untouched; the retry count used
                // travels with the result.
                case AcknowledgeState.Ok:
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Success, status.Retries));
                    break;

                // These three states pass through unchanged, while Fail and any state not listed
                // become Error.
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
        /// Any exception from the subclass yields false with an empty buffer, so Process reports
        /// MalformedInput instead of throwing.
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
