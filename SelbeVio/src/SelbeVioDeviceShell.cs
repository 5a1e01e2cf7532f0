using SelbeVio.Models;
using SelbeVio.Models.Serializer;
using SelbeVio.Events;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeVio
{
    internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        private bool bitOpticalRangeDataToSend;
        private int bitOpticalRangeReportsRemaining, bitOpticalRangeReportStartLED;
        private bool bitLEDScoreToSend;
        private int bitLEDScoreReportsRemaining, bitLEDScoreReportStartLED;
        private bool bitSensorNoiseDataToSend;
        private int bitSensorNoiseReportsRemaining, bitSensorNoiseCurrentGroupIndex;
        private byte bitSensorId, bitExpectedSensorNoiseData;

        protected BITOpticalRangeData  bitOpticalRangeData;
        protected BITLEDScoreData      bitLEDScoreData;
        protected BITSensorScoreData   bitSensorScoreData;
        protected BITSensorLinearityData bitSensorLinearityData;
        protected BITLEDStuckOnData    bitLEDStuckOnData;
        protected BITSensorNoiseData   bitSensorNoiseData;
        protected BITExceptionData     bitExceptionData;
        protected BITCRCData           bitCRCData;

        protected CBITSummaryReport    bitCBITSummary;
        protected PBITSummaryReport    bitPBITSummary;
        protected IBITSummaryReport    bitIBITSummary;

        internal const int TOUCH_ALT_MAX_TOUCHES = 5;

        protected bool processFrameNumber;
        protected int frameCount;
        protected long tick;

        /// <summary>
        /// This starts at Waiting, the first of the three states.
        /// </summary>
        private LedDataPacketState ledPacketState = LedDataPacketState.Waiting;

        private int numLed, currentLedId, continueCount;

        private byte currentSensorId;

        /// <summary>
        /// A ushort holds 0–65535. In the default unchecked context, incrementing past 65535 wraps
        /// to 0.
        /// </summary>
        private ushort LEDPacketCounter;
        private bool LEDPacketCounterIsSyncId;

        private bool fullLedDataTransfer;
        private byte tempPacketIndex;
        private bool packetIndexAvailable;
        private int packetIndex;
        private int totalPackets;
 
        DataBufferReader ledDataReader = new DataBufferReader();

        /// <summary>
        /// Together these give 4 × 2 = 8 bytes per blob, and 8 × 6 = 48 bytes of angle data per
        /// sensor.
        /// </summary>
        const int BYTES_IN_TAN_ANGLE = 4;
        const int ANGLES_PER_BLOB = 2;
        const int BELDAZA_BLOBS_PER_SENSOR = 6;
        const int STARTING_INDEX = 0;

        internal const int USBTOUCH_NUMPKTS_LEGACY = 10;
        /// <summary>
        /// As a zero-based index, 63 addresses the 64th byte.
        /// </summary>
        internal const int PACKET_LAST_BYTE = 63;

        private long touchTick;

        // Setup data constants.
        internal const int DEADBAND_MULTIPLIER = 10;
        /// <summary>
        /// Being a float, an integer divided by it keeps its fraction. For example, 123456 /
        /// 100000.0f gives 1.23456, not 1.
        /// </summary>
        internal const float TRANSFORM_MATRIX_MULTIPLIER = 100000.0f;
        /// <summary>
        /// Being a float, dividing by it keeps the fraction. For example, 150 / 100.0f gives 1.5.
        /// </summary>
        internal const float GAIN_MULTIPLIER = 100.0f;
        /// <summary>
        /// Being a float, dividing by it keeps the fraction. For example, 12345 / 10000.0f gives
        /// 1.2345.
        /// </summary>
        internal const float OFFSET_MULTIPLIER = 10000.0f;

        internal const int RETRYCOUNT = 10;

        protected string applicationPath;

        // for data transfers
        protected DeviceConfiguration deviceConfiguration;
        protected SelbeVioSensorPositions sensorPositions = new SelbeVioSensorPositions();

        /// <summary>
        /// BehaviorSubject replays its latest value to every new subscriber. A subscriber therefore
        /// gets this default-constructed DeviceConfiguration at once, before the device has sent
        /// anything, and must not take that first value as real configuration.
        /// </summary>
        protected BehaviorSubject<DeviceConfiguration> deviceConfigurationObservable = new BehaviorSubject<DeviceConfiguration>(new DeviceConfiguration());
        /// <summary>
        /// A plain Subject keeps nothing. Values pushed before a subscription are lost to that
        /// subscriber, so subscribe before the device starts reporting to see the first reports.
        /// </summary>
        protected Subject<DeviceConfiguration> revisionNumberObservable = new Subject<DeviceConfiguration>();
        protected Subject<SelbeVioAngle> selbeVioAngleObservable = new Subject<SelbeVioAngle>();
        protected Subject<SelbeVioTouch> selbeVioTouchObservable = new Subject<SelbeVioTouch>();
        protected Subject<SelbeVioTouchFrame> selbeVioTouchFrameObservable = new Subject<SelbeVioTouchFrame>();
        protected Subject<SelbeVioShape> selbeVioShapeObservable = new Subject<SelbeVioShape>();
        /// <summary>
        /// This replays the latest value. The first value any subscriber sees is a
        /// default-constructed PhysicalSize until a real one is pushed.
        /// </summary>
        protected BehaviorSubject<PhysicalSize> physicalSizeObservable = new BehaviorSubject<PhysicalSize>(new PhysicalSize());
        /// <summary>
        /// This replays the latest value, starting with a default-constructed Camera.
        /// </summary>
        protected BehaviorSubject<Camera> cameraSetupObservable = new BehaviorSubject<Camera>(new Camera());
        protected Subject<CalibrationStatus> calibrationStatusObservable = new Subject<CalibrationStatus>();
        protected Subject<DeviceConfiguration> sensorStatusObservable = new Subject<DeviceConfiguration>();
        protected Subject<SelbeVioLedDelta> selbeVioLedDeltaObservable = new Subject<SelbeVioLedDelta>();
        /// <summary>
        /// This replays its latest value, starting with its own new instance, which is a different
        /// object from the sensorPositions field. Changes made to that field reach subscribers only
        /// when it is pushed through OnNext.
        /// </summary>
        protected BehaviorSubject<SelbeVioSensorPositions> sensorPositionsObservable = new BehaviorSubject<SelbeVioSensorPositions>(new SelbeVioSensorPositions());
        /// <summary>
        /// The live angle stream is a plain Subject, but BELDAZA angles replay the latest value.
        /// Subscribers first get an empty SelbeVioAngle until one is pushed.
        /// </summary>
        protected BehaviorSubject<SelbeVioAngle> selbeVioBELDAZAAngleObservable = new BehaviorSubject<SelbeVioAngle>(new SelbeVioAngle());
        protected Subject<ResponseData> comStatusObservable = new Subject<ResponseData>();
        protected Subject<RS103Info> rs103InfoObservable = new Subject<RS103Info>();
        protected Subject<BITOpticalRangeData> bitOpticalRangeDataObservable = new Subject<BITOpticalRangeData>();
        protected Subject<BITLEDScoreData> bitLEDScoreDataObservable = new Subject<BITLEDScoreData>();
        protected Subject<BITSensorScoreData> bitSensorScoreDataObservable = new Subject<BITSensorScoreData>();
        protected Subject<BITSensorLinearityData> bitSensorLinearityDataObservable = new Subject<BITSensorLinearityData>();
        protected Subject<BITLEDStuckOnData> bitLEDStuckOnDataObservable = new Subject<BITLEDStuckOnData>();
        protected Subject<BITSensorNoiseData> bitSensorNoiseDataObservable = new Subject<BITSensorNoiseData>();
        protected Subject<BITExceptionData> bitExceptionDataObservable = new Subject<BITExceptionData>();
        protected Subject<BITCRCData> bitCRCDataObservable = new Subject<BITCRCData>();

        protected Subject<CBITSummaryReport> cBitSummaryObservable = new Subject<CBITSummaryReport>();
        protected Subject<PBITSummaryReport> pBitSummaryObservable = new Subject<PBITSummaryReport>();
        protected Subject<IBITSummaryReport> iBitSummaryObservable = new Subject<IBITSummaryReport>();

        // for logging
        protected SelbeVioPositionLog positionLog;
        protected SelbeVioAngleLog angleLog;
        protected SelbeVioDebugAngleEntryExitLog angleDebugAnglesLog;
        protected SelbeVioDebugAngleWidthDeflectionLog angleDebugDataLog;
        protected SelbeVioLedDeltaInjectionDataLog ledDeltaInjectionDataLog;
        protected SelbeVioLedDataLog ledLog;
        protected SelbeVioShapeDataLog shapeLog;
        protected SelbeVioUARTReceiveDataLog uartLog;
        protected SelbeVioRS103InfoLog rs103InfoLog;

        protected SelbeVioBITOpticalRangeDataLog bitOpticalRangeLog;
        protected SelbeVioBITLEDScoreDataLog bitLEDScoreLog;
        protected SelbeVioBITSensorScoreDataLog bitSensorScoreLog;
        protected SelbeVioBITSensorLinearityDataLog bitSensorLinearityLog;
        protected SelbeVioBITLEDStuckOnDataLog bitLEDStuckOnLog;
        protected SelbeVioBITSensorNoiseDataLog bitSensorNoiseLog;
        protected SelbeVioBITExceptionDataLog bitExceptionLog;
        protected SelbeVioBITCRCDataLog bitCRCLog;
        protected SelbeVioBITSummaryLog bitSummaryLog;

        protected Dictionary<int, Camera> activeCameras = new Dictionary<int, Camera>();
        protected Dictionary<int, Camera> ledDeltaInjectionData = new Dictionary<int, Camera>();
        
        /// <summary>
        /// UInt64 and ulong are the same type, so the declared and constructed types match.
        /// </summary>
        protected Dictionary<int, List<UInt64>> sensorBlobCounts = new Dictionary<int, List<ulong>>();

        #region Data

        public abstract bool IsDisposed { get; }
        public abstract bool IsOpen { get; }
        public abstract bool IsConnected { get; }

        public abstract bool EnableTouchData { get; set; }
        public abstract bool EnableShapeData { get; set; }
        public abstract bool EnableAngleData { get; set; }
        public abstract bool EnableLedData { get; set; }
        public abstract bool EnableCommunicationData { get; set; }
        public abstract bool LogOn { get; set; }
        public abstract bool DataInjectionLogOn { get; set; }
        public abstract bool ResetLedDataFlag { get; set; }

        /// <summary>
        /// These are typed as IObservable, so callers holding them can only subscribe. Pushing
        /// values stays with the subjects held as fields of this class.
        /// </summary>
        public abstract IObservable<CalibrationStatus> CalibrationStatusObservable { get; }

        public abstract IObservable<Camera> CameraSetupObservable { get; }

        public abstract IObservable<DeviceConfiguration> DeviceConfigurationObservable { get; }

        public abstract IObservable<PhysicalSize> PhysicalSizeObservable { get; }

        public abstract IObservable<DeviceConfiguration> RevisionNumberObservable { get; }
        
        public abstract IObservable<DeviceConfiguration> SensorStatusObservable { get; }

        public abstract IObservable<SelbeVioAngle> AngleReportObservable { get; }

        public abstract IObservable<SelbeVioLedDelta> LedDeltaReportObservable { get; }

        public abstract IObservable<SelbeVioShape> ShapeReportObservable { get; }

        public abstract IObservable<SelbeVioTouchFrame> TouchFrameReportObservable { get; }

        public abstract IObservable<SelbeVioTouch> TouchReportObservable { get; }
        public abstract IObservable<SelbeVioSensorPositions> SensorPositionsObservable { get; }
        public abstract IObservable<SelbeVioAngle> BELDAZAAngleObservable { get; }
        public abstract IObservable<ResponseData> ComStatusObservable { get; }
        public abstract IObservable<RS103Info> RS103InfoObservable { get; }
        public abstract IObservable<BITOpticalRangeData> BITOpticalRangeDataObservable { get; }
        public abstract IObservable<BITLEDScoreData> BITLEDScoreDataObservable { get; }
        public abstract IObservable<BITSensorScoreData> BITSensorScoreDataObservable { get; }
        public abstract IObservable<BITSensorLinearityData> BITSensorLinearityDataObservable { get; }
        public abstract IObservable<BITLEDStuckOnData> BITLEDStuckOnDataObservable { get; }
        public abstract IObservable<BITSensorNoiseData> BITSensorNoiseDataObservable { get; }
        public abstract IObservable<BITExceptionData> BITExceptionDataObservable { get; }
        public abstract IObservable<BITCRCData> BITCRCDataObservable { get; }

        public abstract IObservable<CBITSummaryReport> CBITSummaryObservable { get; }
        public abstract IObservable<PBITSummaryReport> PBITSummaryObservable { get; }
        public abstract IObservable<IBITSummaryReport> IBITSummaryObservable { get; }

        #endregion

        #region Communication

        /// <summary>
        /// Opens the Device asynchronously
        /// </summary>
        /// <returns>True when successful or false when failed.</returns>
        public abstract Task<bool> OpenDeviceAsync();

        /// <summary>
        /// Closes the Device asynchronously.
        /// </summary>
        public abstract Task CloseDeviceAsync();

        /// <summary>
        /// The default time-out used for all requests, in milliseconds.
        /// 
        /// This time-out is ignored in transport communication with USB Hid Transport.
        /// </summary>
        public int DefaultTimeout { get; set; } = 2500;

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="data">The object associated with the contact count data.</param>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState RequestMaxContactsData(out MaxContactsData data)
        {
            // This is the blocking form. It runs the async overload with DefaultTimeout and no
            // cancellation token. GetSynchronousValue assigns data, as C# requires for an out
            // parameter on every normal return.
            return GetSynchronousValue(async () => await RequestMaxContactsDataAsync(), out data);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync()
        {
            // DefaultTimeout is read on each call, so the "2,500" in these summaries holds only
            // while it keeps its initial value. A new value applies to every later call that names
            // no timeout. No token is passed, so the caller cannot cancel this form.
            return RequestMaxContactsDataAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(CancellationToken token)
        {
            // The caller's token is passed on, while the timeout is whatever DefaultTimeout holds
            // at this moment.
            return RequestMaxContactsDataAsync(DefaultTimeout, token);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(int milliSecondsTimeout)
        {
            // An explicit timeout replaces DefaultTimeout for this call only. Cancellation still
            // cannot be requested through this form.
            return RequestMaxContactsDataAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="data">The object associated with the contact count data.</param>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState RequestMaxContactsLegacyData(out MaxContactsData data)
        {
            // This follows the same blocking pattern but goes to the legacy abstract overload, not
            // to RequestMaxContactsDataAsync.
            return GetSynchronousValue(async () => await RequestMaxContactsLegacyDataAsync(), out data);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync()
        {
            // This fans out to the legacy (timeout, token) overload with DefaultTimeout and no
            // cancellation.
            return RequestMaxContactsLegacyDataAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(CancellationToken token)
        {
            return RequestMaxContactsLegacyDataAsync(DefaultTimeout, token);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData - With a timeout of 2,500
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(int milliSecondsTimeout)
        {
            return RequestMaxContactsLegacyDataAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.1	RequestMaxContactsData (legacy)
        /// Send Command 0xFD with sub-command 0x02
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// 2.2	RequestPeekData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0A
        /// </summary>
        /// <param name="inputData">The input object associated with the peek/poke memory data.</param>
        /// <param name="outputData">The output object associated with the peek/poke memory data.</param>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState RequestPeekData(PeekPokeMemoryData inputData, out PeekPokeMemoryData outputData)
        {
            // inputData goes into the request, and the reply comes back through outputData.
            return GetSynchronousValue(async () => await RequestPeekDataAsync(inputData), out outputData);
        }

        /// <summary>
        /// 2.2	RequestPeekData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0A
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data)
        {
            // This uses DefaultTimeout and no cancellation token, so a peek started here cannot be
            // cancelled by the caller.
            return RequestPeekDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.2	RequestPeekData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0A
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, CancellationToken token)
        {
            return RequestPeekDataAsync(data, DefaultTimeout, token);
        }

        /// <summary>
        /// 2.2	RequestPeekData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0A
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout)
        {
            return RequestPeekDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.2	RequestPeekData
        /// Send Command 0xF0 with sub-command 0x0A
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// 2.3	WritePokeData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0B
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState WritePokeData(PeekPokeMemoryData data)
        {
            // A write has no reply data, so SetSynchronousValue returns only the AcknowledgeState.
            return SetSynchronousValue(async () => await WritePokeDataAsync(data));
        }

        /// <summary>
        /// 2.3	WritePokeData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0B
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data)
        {
            // This uses DefaultTimeout and no cancellation token.
            return WritePokeDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.3	WritePokeData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x0B
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, CancellationToken token)
        {
            return WritePokeDataAsync(data, DefaultTimeout, token);
        }

        /// <summary>
        /// 2.3	WritePokeData
        /// Send Command 0xF0 with sub-command 0x0B
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout)
        {
            return WritePokeDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.3	WritePokeData
        /// Send Command 0xF0 with sub-command 0x0B
        /// </summary>
        /// <param name="data">The input object associated with the peek/poke memory data.</param>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// 2.4	ReadProductNameData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x06
        /// </summary>
        /// <param name="data">The object associated with the product name data.</param>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState ReadProductNameData(out ProductNameData data)
        {
            // This is the blocking form of the product-name read. GetSynchronousValue assigns data
            // on every normal return.
            return GetSynchronousValue(async () => await ReadProductNameDataAsync(), out data);
        }

        /// <summary>
        /// 2.4	ReadProductNameData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x06
        /// </summary>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync()
        {
            // This uses DefaultTimeout and no cancellation token.
            return ReadProductNameDataAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.4	ReadProductNameData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x06
        /// </summary>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(CancellationToken token)
        {
            return ReadProductNameDataAsync(DefaultTimeout, token);
        }

        /// <summary>
        /// 2.4	ReadProductNameData - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x06
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(int milliSecondsTimeout)
        {
            return ReadProductNameDataAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.4	ReadProductNameData
        /// Send Command 0xF0 with sub-command 0x06
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// 2.5	IBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x04
        /// </summary>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState RequestIBITTest()
        {
            // This returns only the acknowledge state, and no result data comes back through this
            // call.
            return SetSynchronousValue(async () => await RequestIBITTestAsync());
        }

        /// <summary>
        /// 2.5	IBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x04
        /// </summary>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> RequestIBITTestAsync()
        {
            // This uses DefaultTimeout and no cancellation token.
            return RequestIBITTestAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.5	IBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x04
        /// </summary>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> RequestIBITTestAsync(CancellationToken token)
        {
            return RequestIBITTestAsync(DefaultTimeout, token);
        }

        /// <summary>
        /// 2.5	IBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x04
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> RequestIBITTestAsync(int milliSecondsTimeout)
        {
            return RequestIBITTestAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.5	IBIT Test
        /// Send Command 0xF0 with sub-command 0x04
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent> RequestIBITTestAsync(int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// 2.6	PBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x03
        /// </summary>
        /// <returns>The result of the request.</returns>
        public AcknowledgeState RequestPBITTest()
        {
            // This returns only the acknowledge state, and no result data comes back through this
            // call.
            return SetSynchronousValue(async () => await RequestPBITTestAsync());
        }

        /// <summary>
        /// 2.6	PBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x03
        /// </summary>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> RequestPBITTestAsync()
        {
            // This uses DefaultTimeout and no cancellation token.
            return RequestPBITTestAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.6	PBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x03
        /// </summary>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> RequestPBITTestAsync(CancellationToken token)
        {
            return RequestPBITTestAsync(DefaultTimeout, token);
        }

        /// <summary>
        /// 2.6	PBIT Test - With a timeout of 2,500
        /// Send Command 0xF0 with sub-command 0x03
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <returns>The result of the request.</returns>
        public Task<AcknowledgeEvent> RequestPBITTestAsync(int milliSecondsTimeout)
        {
            return RequestPBITTestAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 2.6	PBIT Test
        /// Send Command 0xF0 with sub-command 0x03
        /// </summary>
        /// <param name="milliSecondsTimeout">The number of milli-seconds allocated to this request before timing out.</param>
        /// <param name="token">The token used to cancel the asynchronous operation.</param>
        /// <returns>The result of the request.</returns>
        public abstract Task<AcknowledgeEvent> RequestPBITTestAsync(int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// These requests offer only the form taking both a timeout and a token (setup, calibration
        /// reset, debug LED, pass-through and power mode requests also have a default form in
        /// SelbeVioDeviceShell.Requests.cs).
        /// </summary>
        public abstract Task<AcknowledgeEvent> WriteComPassThroughDataAsync(ComPassThroughData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<ComPassThroughData>> ReadComPassThroughDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<DataInjectionSetupData>> ReadDataInjectionSetupDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteToggleDebugLEDAsync(DebugLedData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<DebugLedData>> ReadToggleDebugLEDAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<VirtualButtonData>> ReadVirtualButtonDataAsync(byte id, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteVirtualButtonDataAsync(VirtualButtonData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<AuxiliaryPortData>> ReadAuxiliaryPortDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteAuxiliaryPortDataAsync(AuxiliaryPortData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<SerialNumberData>> ReadSerialNumberDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteSerialNumberDataAsync(SerialNumberData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> RebootAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> ResetCalibrationAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> HidDetachAsync(short slaveId, int milliSecondsTimeout, CancellationToken token, int retryCount);
        public abstract Task<AcknowledgeEvent<DeviceConfiguration>> RequestSetupDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<RevisionNumberData>> ReadRevisionNumberDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<CalibrationData>> ReadCalibrationDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteCalibrationDataAsync(CalibrationData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<CalibrationDataEx>> ReadCalibrationDataExAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteCalibrationDataExAsync(CalibrationDataEx data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<PowerModeData>> ReadPowerModeDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WritePowerModeDataAsync(PowerModeData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<RegionsMaskData>> ReadRegionsMaskDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteRegionsMaskDataAsync(RegionsMaskData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<ScreenMaskData>> ReadScreenMaskDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteScreenMaskDataAsync(ScreenMaskData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent<StylusData>> ReadStylusDataAsync(int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteStylusDataAsync(StylusData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, int milliSecondsTimeout, CancellationToken token);
        public abstract Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, int milliSecondsTimeout, CancellationToken token);

        #endregion
    }
}
