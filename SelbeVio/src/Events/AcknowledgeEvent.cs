namespace SelbeVio.Events
{
    /// <summary>
    /// The outcome of a device request. Ok and Fail are what a transfer reports; the request
    /// handlers turn them into Success, Error and the other results a caller sees. The byte values
    /// of the first states are also what the device sends in its acknowledge reports.
    /// </summary>
    public enum AcknowledgeState : byte
    {
        Success = 0,
        Fail = 1,
        CRCFail = 2,
        Timeout = 3,
        NotSupported = 4,
        MalformedInput = 5,
        Ok = 6,
        Error = 7,
        Canceled = 8,
        DeviceDisconnected = 9,
        NotConnected = 10,
        FormattingWriteError = 11,
        InvalidUsage = 12,
        OverrideMismatch = 13,
        Undefined = 0xFF,
    }

    /// <summary>
    /// The answer to a request: the report id it concerns, its state and how many tries it took.
    /// </summary>
    public class AcknowledgeEvent
    {
        public AcknowledgeEvent(AcknowledgeState state)
            : this(0, state, 0)
        {
        }

        public AcknowledgeEvent(byte id, AcknowledgeState state)
            : this(id, state, 0)
        {
        }

        public AcknowledgeEvent(byte id, AcknowledgeState state, int retries)
        {
            Id = id;
            State = state;
            Retries = retries;
        }

        public byte Id { get; private set; }
        public AcknowledgeState State { get; private set; }
        public int Retries { get; private set; }

        public bool Successful => State == AcknowledgeState.Success;
        public bool Failed => State != AcknowledgeState.Success;

        public override string ToString()
        {
            return $"Id = {Id}, State = {State}, Retries = {Retries}";
        }
    }

    /// <summary>
    /// An answer that carries the data read; Data is set only when the request succeeded.
    /// </summary>
    public class AcknowledgeEvent<TData> : AcknowledgeEvent
    {
        public AcknowledgeEvent(AcknowledgeState state)
            : base(state)
        {
        }

        public AcknowledgeEvent(byte id, AcknowledgeState state)
            : base(id, state)
        {
        }

        public AcknowledgeEvent(byte id, AcknowledgeState state, int retries)
            : base(id, state, retries)
        {
        }

        public AcknowledgeEvent(byte id, AcknowledgeState state, int retries, TData data)
            : base(id, state, retries)
        {
            Data = data;
        }

        public TData Data { get; private set; }
    }
}
