/*
 * Runs a queued output-report write. It checks that the device is open and the report is
 * supported, has the subclass format the bytes, sends them over UART or HID, and completes the
 * request with an AcknowledgeEvent. Subclasses only supply FormatWriteBuffer; the connection
 * checks, the write call and the result mapping all live in Process. Any outcome other than
 * success, a closed device or an unsupported report also calls ClearQueue before completing the
 * request.
 */
using System;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    internal abstract class WriteOutputReportRequestHandler<TParameter, TRequest> : SelbeVioApiRequestHandler<TRequest> where TRequest : WriteOutputReportRequest<TParameter>
    {
        public WriteOutputReportRequestHandler(SelbeVioApiRequestQueue q) : base(q)
        {

        }

        public WriteOutputReportRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport) : base(q, getReportSupport)
        {

        }

        /// <summary>
        /// Validates the request.
        /// </summary>
        /// <param name="request">The request to validate.</param>
        public override void Validate(ISelbeVioDevice device, TRequest request)
        {

        }

        /// <summary>
        /// Returns false or throws to signal that the request cannot be encoded. Process reaches it
        /// only through FormatWriteBufferInternal.
        /// </summary>
        public abstract bool FormatWriteBuffer(TRequest request, out byte[] data);

        public override async Task Process(ISelbeVioDevice device, TRequest request)
        {
            SelbeVioDeviceShell.DeviceAsyncCallStatus device_status;
            // Only UART is handled separately. Every other connection type is cast to
            // SelbeVioDevice, which throws InvalidCastException if the device is some other
            // type.
            if (device.ConnectionType == ConnectionType.UART)
            {
                //perform UART write
                SelbeVioDeviceUART shadow = (SelbeVioDeviceUART)device;

                // The order of checks decides which state is reported: a closed device wins over
                // an unsupported report, and neither of these calls ClearQueue.
                if (!shadow.IsDeviceOpen())
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.NotConnected));
                    return;
                }

                if (!IsReportSupported)
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.NotSupported));
                    return;
                }

                byte[] bufferData;
                // Formatting runs only after both checks pass, so it is never attempted for a
                // closed device.
                if (!FormatWriteBufferInternal(request, out bufferData))
                {
                    ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.FormattingWriteError));
                    return;
                }

                // The UART write is passed the report id and token but not RetryCount, which only
                // the HID write below receives.
                device_status = await shadow.UartWriteDataAsyncWithAck(bufferData, (byte)request.ReportType, request.Token);
            }
            else
            {
                SelbeVioDevice shadow = (SelbeVioDevice)device;

                if (!shadow.IsDeviceOpen())
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.NotConnected));
                    return;
                }

                if (!IsReportSupported)
                {
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.NotSupported));
                    return;
                }

                byte[] bufferData;
                if (!FormatWriteBufferInternal(request, out bufferData))
                {
                    ClearQueue();
                    request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.FormattingWriteError));
                    return;
                }

                device_status = await shadow.HidWriteOutputDataWithRetries(bufferData, request.Token, request.RetryCount);
            }
                // Both branches meet here, and the device status is mapped onto the request's
                // result.
                switch (device_status.State)
                {
                    case AcknowledgeState.Fail:

                        ClearQueue();

                        // A failure that carries an exception surfaces as a faulted request
                        // instead of a Fail acknowledgement.
                        if (device_status.Exception != null)
                        {
                            request.SetException(device_status.Exception);
                        }
                        else
                        {
                            request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Fail, device_status.Retries));
                        }
                        break;
                    case AcknowledgeState.Ok:
                        // Among the device results, success is the only one that does not call
                        // ClearQueue.
                        request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Ok, device_status.Retries));
                        break;
                    // These states are passed through unchanged, along with the retry count, so
                    // callers can tell a timeout from a cancellation or a CRC failure.
                    case AcknowledgeState.CRCFail:
                    case AcknowledgeState.Canceled:
                    case AcknowledgeState.Timeout:
                        ClearQueue();
                        request.SetResult(new AcknowledgeEvent((byte)request.ReportType, device_status.State, device_status.Retries));
                        break;
                    // Any other state is reported as Fail.
                    default:
                        ClearQueue();
                        request.SetResult(new AcknowledgeEvent((byte)request.ReportType, AcknowledgeState.Fail, device_status.Retries));
                        break;
                }
        }

        /// <summary>
        /// Safe Format Write Buffer.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool FormatWriteBufferInternal(TRequest request, out byte[] data)
        {
            // Turns any exception from the subclass formatter into a false return, which Process
            // reports as FormattingWriteError.
            try
            {
                return FormatWriteBuffer(request, out data);
            }
            catch (Exception)
            {
                // An out parameter must be assigned on every path, so a failed format yields an
                // empty array.
                data = new byte[0];
                return false;
            }
        }
    }
}
