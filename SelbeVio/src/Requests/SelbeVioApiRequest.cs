using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeVio
{
    /// <summary>
    /// A request waiting in a device's SelbeVioApiRequestQueue. Its handler completes it once with
    /// SetResult or SetException; Cancel completes it as cancelled (the queue does so when a
    /// handler clears it after a failed transfer).
    /// </summary>
    internal abstract class SelbeVioApiRequest
    {
        public abstract Task Completion { get; }

        public abstract void SetException(Exception exception);

        public abstract void Cancel();
    }

    internal class SelbeVioApiRequest<TResult> : SelbeVioApiRequest
    {
        private readonly TaskCompletionSource<TResult> completion = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<TResult> Task => completion.Task;

        public override Task Completion => completion.Task;

        public void SetResult(TResult result)
        {
            completion.TrySetResult(result);
        }

        public override void SetException(Exception exception)
        {
            completion.TrySetException(exception);
        }

        public override void Cancel()
        {
            completion.TrySetCanceled();
        }
    }

    /// <summary>
    /// Handles one kind of request for the device its queue belongs to. A handler registers itself
    /// with the queue when it is created.
    /// </summary>
    internal abstract class SelbeVioApiRequestHandler
    {
        protected SelbeVioApiRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport)
        {
            this.Queue = q;
            this.getReportSupport = getReportSupport;
        }

        private readonly Func<SelbeVioSupports, bool> getReportSupport;

        public SelbeVioApiRequestQueue Queue { get; private set; }

        public abstract Type RequestType { get; }

        protected SelbeVioSupports Supports => Queue.Device.Supports;

        /// <summary>
        /// True when the handler names no support flag, else the device's flag for this report.
        /// </summary>
        protected bool IsReportSupported => getReportSupport == null || (Supports != null && getReportSupport(Supports));

        public abstract Task ProcessRequest(SelbeVioApiRequest request);

        /// <summary>
        /// Drops the requests still waiting behind the current one; they complete as cancelled.
        /// </summary>
        protected void ClearQueue()
        {
            Queue.Clear();
        }

        protected DeviceConfiguration GetConfiguration()
        {
            return Queue.Device.GetConfiguration();
        }

        /// <summary>
        /// Feature report lengths depend on the transport: HID reports have fixed lengths, UART
        /// lengths may depend on the firmware version.
        /// </summary>
        protected byte GetOutFeatureReportBufferLength(OutFeatureReport report)
        {
            return Queue.Device.ConnectionType == ConnectionType.UART ? report.GetLengthUART(Queue.Device.Version.AsDouble()) : report.GetLengthHID();
        }

        protected byte GetInFeatureReportBufferLength(InFeatureReport report)
        {
            return Queue.Device.ConnectionType == ConnectionType.UART ? report.GetLengthUART(Queue.Device.Version.AsDouble()) : report.GetLengthHID();
        }
    }

    internal abstract class SelbeVioApiRequestHandler<TRequest> : SelbeVioApiRequestHandler where TRequest : SelbeVioApiRequest
    {
        protected SelbeVioApiRequestHandler(SelbeVioApiRequestQueue q)
            : this(q, null)
        {
        }

        protected SelbeVioApiRequestHandler(SelbeVioApiRequestQueue q, Func<SelbeVioSupports, bool> getReportSupport)
            : base(q, getReportSupport)
        {
            q.Register(this);
        }

        public override Type RequestType => typeof(TRequest);

        public abstract void Validate(ISelbeVioDevice device, TRequest request);

        public abstract Task Process(ISelbeVioDevice device, TRequest request);

        public override async Task ProcessRequest(SelbeVioApiRequest request)
        {
            var typedRequest = (TRequest)request;
            Validate(Queue.Device, typedRequest);
            await Process(Queue.Device, typedRequest);
        }
    }

    /// <summary>
    /// Runs a device's requests one at a time, in the order they were posted, each through the
    /// handler registered for its type, so transfers to the device never interleave.
    /// </summary>
    internal class SelbeVioApiRequestQueue : IDisposable
    {
        private readonly Dictionary<Type, SelbeVioApiRequestHandler> handlers = new Dictionary<Type, SelbeVioApiRequestHandler>();
        private readonly LinkedList<SelbeVioApiRequest> pending = new LinkedList<SelbeVioApiRequest>();
        private readonly SemaphoreSlim available = new SemaphoreSlim(0);
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private Task worker;

        public SelbeVioApiRequestQueue(SelbeVioDeviceShell device)
        {
            this.Device = device;
            this.worker = Task.Run(RunAsync);
        }

        public SelbeVioDeviceShell Device { get; private set; }

        public void Register(SelbeVioApiRequestHandler handler)
        {
            lock (handlers)
            {
                handlers[handler.RequestType] = handler;
            }
        }

        /// <summary>
        /// Queues the request and returns the task its handler completes.
        /// </summary>
        public Task<TResult> Post<TResult>(SelbeVioApiRequest<TResult> request)
        {
            lock (pending)
            {
                if (stop.IsCancellationRequested)
                {
                    request.Cancel();
                    return request.Task;
                }
                pending.AddLast(request);
            }
            available.Release();
            return request.Task;
        }

        public void Clear()
        {
            List<SelbeVioApiRequest> dropped;
            lock (pending)
            {
                dropped = new List<SelbeVioApiRequest>(pending);
                pending.Clear();
            }
            foreach (var request in dropped)
            {
                request.Cancel();
            }
        }

        private async Task RunAsync()
        {
            while (true)
            {
                try
                {
                    await available.WaitAsync(stop.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                SelbeVioApiRequest request;
                lock (pending)
                {
                    if (pending.Count == 0)
                    {
                        continue;
                    }
                    request = pending.First.Value;
                    pending.RemoveFirst();
                }

                SelbeVioApiRequestHandler handler;
                lock (handlers)
                {
                    handlers.TryGetValue(request.GetType(), out handler);
                }

                if (handler == null)
                {
                    request.Cancel();
                    continue;
                }

                try
                {
                    await handler.ProcessRequest(request);
                }
                catch (Exception e)
                {
                    request.SetException(e);
                }

                // A handler that returned without completing its request must not leave the
                // caller waiting.
                if (!request.Completion.IsCompleted)
                {
                    request.Cancel();
                }
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            Clear();
        }
    }
}
