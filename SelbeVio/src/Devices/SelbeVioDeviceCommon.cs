/*
 * Shared base for the HID and serial device classes: it builds a request queue, registers a
 * handler for each request kind, turns every public request method into one queued request, and
 * dispatches the input reports that the transport delivers. Each request method goes through
 * SendAsync, which joins an optional timeout with the caller's token, posts the request to the
 * queue and maps a cut-short request to Timeout or Canceled. Each incoming report enters
 * ProcessInputReport, is parsed by its report id into the shell's streams and configuration, and
 * then completes any wait set up by ExpectInputReport. A request that expects an acknowledgement
 * or answer must register its wait before it writes. The waiter list is shared between the
 * callers' threads and the thread that delivers reports, and it is guarded by its own lock.
 * Dispose runs once; it disposes the queue, cancels open waits and closes the logs.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;
using SelbeVio.Models;
using SelbeVio.Parsers;

namespace SelbeVio
{
    /// <summary>
    /// What SelbeVioDevice (HID) and SelbeVioDeviceUART (serial) share: the request queue with a
    /// handler for every request (the handlers pick the transport), the report streams, the
    /// switches, and the input report dispatch that hands each report to the shell's parser and
    /// then to anyone waiting for it (acknowledgements, setup answers).
    /// </summary>
    internal abstract class SelbeVioDeviceCommon : SelbeVioDeviceShell
    {
        /// <summary>
        /// Pending waits for input reports. Every access takes a lock on the list itself, because
        /// ProcessInputReport runs on the thread that delivers reports, while ExpectInputReport and
        /// token callbacks run on the callers' threads.
        /// </summary>
        private readonly List<InputReportWaiter> waiters = new List<InputReportWaiter>();
        /// <summary>
        /// SendAsync posts every request here; the handlers constructed in the constructor are
        /// given this queue.
        /// </summary>
        protected readonly SelbeVioApiRequestQueue queue;
        /// <summary>
        /// Set once, by the first Dispose call. It backs IsDisposed and makes any later Dispose
        /// call return at once.
        /// </summary>
        private bool disposed;
        private bool logOn;

        /// <summary>
        /// The touch, shape, angle and LED streams start enabled, while EnableCommunicationData
        /// keeps its default of false. Each handler is constructed with the queue, and this class
        /// keeps no reference to it.
        /// </summary>
        protected SelbeVioDeviceCommon(string applicationPath)
        {
            this.applicationPath = applicationPath;
            this.deviceConfiguration = new DeviceConfiguration();
            this.EnableTouchData = true;
            this.EnableShapeData = true;
            this.EnableAngleData = true;
            this.EnableLedData = true;

            // The queue is built with this device before any handler is created, because every
            // handler constructor takes the queue.
            queue = new SelbeVioApiRequestQueue(this);
            new ReadAuxiliaryPortDataRequestHandler(queue);
            new ReadCalibrationDataExRequestHandler(queue);
            new ReadCalibrationDataRequestHandler(queue);
            new ReadComPassThroughDataRequestHandler(queue);
            new ReadDataInjectionSetupDataRequestHandler(queue);
            new ReadMaxContactsDataRequestHandler(queue);
            new ReadMaxContactsLegacyDataRequestHandler(queue);
            new ReadPeekDataRequestHandler(queue);
            new ReadPowerModeDataRequestHandler(queue);
            new ReadProductNameDataRequestHandler(queue);
            new ReadRegionsMaskDataRequestHandler(queue);
            new ReadRevisionNumberDataRequestHandler(queue);
            new ReadScreenMaskDataRequestHandler(queue);
            new ReadSerialNumberDataRequestHandler(queue);
            new ReadSetupDataRequestHandler(queue);
            new ReadStylusDataRequestHandler(queue);
            new ReadStylusShadowsDataRequestHandler(queue);
            new ReadToggleDebugLEDRequestHandler(queue);
            new ReadTouchModesDataRequestHandler(queue);
            new ReadTouchTransformDataRequestHandler(queue);
            new ReadUartRevisionNumberDataRequestHandler(queue);
            new ReadVirtualButtonDataRequestHandler(queue);
            new ReadWaterReportDataRequestHandler(queue);
            new RebootRequestHandler(queue);
            new ResetCalibrationRequestHandler(queue);
            new WriteAuxiliaryPortDataRequestHandler(queue);
            new WriteCalibrationDataExRequestHandler(queue);
            new WriteCalibrationDataRequestHandler(queue);
            new WriteComPassThroughDataRequestHandler(queue);
            new WriteHidDetachRequestHandler(queue);
            new WriteIBITTestRequestHandler(queue);
            new WriteOutputAngleDataExRequestHandler(queue);
            new WriteOutputAngleDataRequestHandler(queue);
            new WriteOutputClearDataRequestHandler(queue);
            new WriteOutputLedDataRequestHandler(queue);
            new WriteOutputPlaybackDataRequestHandler(queue);
            new WritePBITTestRequestHandler(queue);
            new WritePokeDataRequestHandler(queue);
            new WritePowerModeDataRequestHandler(queue);
            new WriteRegionsMaskDataRequestHandler(queue);
            new WriteScreenMaskDataRequestHandler(queue);
            new WriteSerialNumberDataRequestHandler(queue);
            new WriteStylusDataRequestHandler(queue);
            new WriteStylusShadowsDataRequestHandler(queue);
            new WriteToggleDebugLEDRequestHandler(queue);
            new WriteTouchModesDataRequestHandler(queue);
            new WriteTouchTransformDataRequestHandler(queue);
            new WriteVirtualButtonDataRequestHandler(queue);
            new WriteWaterReportDataRequestHandler(queue);
        }

        #region Data

        public override bool IsDisposed => disposed;

        public override bool EnableTouchData { get; set; }
        public override bool EnableShapeData { get; set; }
        public override bool EnableAngleData { get; set; }
        public override bool EnableLedData { get; set; }
        public override bool EnableCommunicationData { get; set; }

        /// <summary>
        /// Turning logging off closes (and so flushes) every log; turning it on again starts new ones.
        /// </summary>
        public override bool LogOn
        {
            get { return logOn; }
            set
            {
                logOn = value;
                // Only switching off does work here, so setting false when logging is already off
                // still runs CloseLogs.
                if (!value)
                {
                    CloseLogs();
                }
            }
        }

        public override bool DataInjectionLogOn { get; set; }
        public override bool ResetLedDataFlag { get; set; }

        /// <summary>
        /// AsObservable hands out a view of each subject, so subscribers can only observe it and
        /// can never push values into it.
        /// </summary>
        public override IObservable<CalibrationStatus> CalibrationStatusObservable => calibrationStatusObservable.AsObservable();
        public override IObservable<Camera> CameraSetupObservable => cameraSetupObservable.AsObservable();
        /// <summary>
        /// Only the device's own configuration, as its setup reports fill it; the subject's seed is
        /// an empty one that no report filled.
        /// </summary>
        public override IObservable<DeviceConfiguration> DeviceConfigurationObservable => deviceConfigurationObservable.Where(c => c == deviceConfiguration);
        public override IObservable<PhysicalSize> PhysicalSizeObservable => physicalSizeObservable.AsObservable();
        public override IObservable<DeviceConfiguration> RevisionNumberObservable => revisionNumberObservable.AsObservable();
        public override IObservable<DeviceConfiguration> SensorStatusObservable => sensorStatusObservable.AsObservable();
        public override IObservable<SelbeVioAngle> AngleReportObservable => selbeVioAngleObservable.AsObservable();
        public override IObservable<SelbeVioLedDelta> LedDeltaReportObservable => selbeVioLedDeltaObservable.AsObservable();
        public override IObservable<SelbeVioShape> ShapeReportObservable => selbeVioShapeObservable.AsObservable();
        public override IObservable<SelbeVioTouchFrame> TouchFrameReportObservable => selbeVioTouchFrameObservable.AsObservable();
        public override IObservable<SelbeVioTouch> TouchReportObservable => selbeVioTouchObservable.AsObservable();
        public override IObservable<SelbeVioSensorPositions> SensorPositionsObservable => sensorPositionsObservable.AsObservable();
        public override IObservable<SelbeVioAngle> BELDAZAAngleObservable => selbeVioBELDAZAAngleObservable.AsObservable();
        public override IObservable<ResponseData> ComStatusObservable => comStatusObservable.AsObservable();
        public override IObservable<RS103Info> RS103InfoObservable => rs103InfoObservable.AsObservable();
        public override IObservable<BITOpticalRangeData> BITOpticalRangeDataObservable => bitOpticalRangeDataObservable.AsObservable();
        public override IObservable<BITLEDScoreData> BITLEDScoreDataObservable => bitLEDScoreDataObservable.AsObservable();
        public override IObservable<BITSensorScoreData> BITSensorScoreDataObservable => bitSensorScoreDataObservable.AsObservable();
        public override IObservable<BITSensorLinearityData> BITSensorLinearityDataObservable => bitSensorLinearityDataObservable.AsObservable();
        public override IObservable<BITLEDStuckOnData> BITLEDStuckOnDataObservable => bitLEDStuckOnDataObservable.AsObservable();
        public override IObservable<BITSensorNoiseData> BITSensorNoiseDataObservable => bitSensorNoiseDataObservable.AsObservable();
        public override IObservable<BITExceptionData> BITExceptionDataObservable => bitExceptionDataObservable.AsObservable();
        public override IObservable<BITCRCData> BITCRCDataObservable => bitCRCDataObservable.AsObservable();
        public override IObservable<CBITSummaryReport> CBITSummaryObservable => cBitSummaryObservable.AsObservable();
        public override IObservable<PBITSummaryReport> PBITSummaryObservable => pBitSummaryObservable.AsObservable();
        public override IObservable<IBITSummaryReport> IBITSummaryObservable => iBitSummaryObservable.AsObservable();

        #endregion

        #region Requests

        /// <summary>
        /// Posts a request and waits for its answer. The timeout (Timeout.Infinite for none) and
        /// the caller's token are joined into the token the request carries; a request cut short
        /// by the timeout answers Timeout, one cancelled by the caller Canceled, and one dropped
        /// from the queue after an earlier failure Canceled as well.
        /// </summary>
        protected async Task<AcknowledgeEvent> SendAsync(Func<CancellationToken, SelbeVioApiRequest<AcknowledgeEvent>> create, int milliSecondsTimeout, CancellationToken token)
        {
            // The linked source is cancelled either when the caller's token is cancelled or when
            // the timer fires. It is disposed when the using block ends, which removes both the
            // timer and the link once the answer is in.
            using (var timeout = CreateTimeout(milliSecondsTimeout, token))
            {
                // The request carries the linked token, not the caller's, so the queue and the
                // handler see an expired timeout as an ordinary cancellation.
                var request = create(timeout.Token);
                try
                {
                    var result = await queue.Post(request);
                    // Example: the caller's token stays untouched and a 500 ms timeout fires, so
                    // the handler answers Canceled. The caller's token is not cancelled but the
                    // linked one is, so the answer is reported as Timeout with the same id and
                    // retry count. If the caller had cancelled instead, both tokens would be
                    // cancelled, and Canceled stands.
                    if (result.State == AcknowledgeState.Canceled && !token.IsCancellationRequested && timeout.IsCancellationRequested)
                    {
                        return new AcknowledgeEvent(result.Id, AcknowledgeState.Timeout, result.Retries);
                    }
                    return result;
                }
                catch (OperationCanceledException)
                {
                    // No answer exists on this path, so the id is 0. CancelState applies the same
                    // timeout-or-caller rule as the check above.
                    return new AcknowledgeEvent(0, CancelState(token, timeout));
                }
            }
        }

        /// <summary>
        /// Same flow as the untyped SendAsync; only the answer type differs, since it carries the
        /// data read from the device.
        /// </summary>
        protected async Task<AcknowledgeEvent<TData>> SendAsync<TData>(Func<CancellationToken, SelbeVioApiRequest<AcknowledgeEvent<TData>>> create, int milliSecondsTimeout, CancellationToken token)
        {
            using (var timeout = CreateTimeout(milliSecondsTimeout, token))
            {
                var request = create(timeout.Token);
                try
                {
                    var result = await queue.Post(request);
                    if (result.State == AcknowledgeState.Canceled && !token.IsCancellationRequested && timeout.IsCancellationRequested)
                    {
                        return new AcknowledgeEvent<TData>(result.Id, AcknowledgeState.Timeout, result.Retries);
                    }
                    return result;
                }
                catch (OperationCanceledException)
                {
                    return new AcknowledgeEvent<TData>(0, CancelState(token, timeout));
                }
            }
        }

        /// <summary>
        /// Timeout.Infinite is -1, and every other negative value also skips CancelAfter, so any
        /// negative value means no time limit. A value of 0 cancels the linked token at once. If
        /// the caller's token is still live, the request then ends as Timeout, whether the queue
        /// answers Canceled or throws.
        /// </summary>
        private static CancellationTokenSource CreateTimeout(int milliSecondsTimeout, CancellationToken token)
        {
            var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (milliSecondsTimeout != Timeout.Infinite && milliSecondsTimeout >= 0)
            {
                timeout.CancelAfter(milliSecondsTimeout);
            }
            return timeout;
        }

        private static AcknowledgeState CancelState(CancellationToken token, CancellationTokenSource timeout)
        {
            // The linked source is always cancelled when the caller's token is, so cancellation by
            // the caller takes precedence. Timeout is chosen only when the timer alone has fired.
            return (!token.IsCancellationRequested && timeout.IsCancellationRequested) ? AcknowledgeState.Timeout : AcknowledgeState.Canceled;
        }

        /// <summary>
        /// Each request method below only picks the request type and passes its arguments. The
        /// lambda receives the linked token from SendAsync, so the request is built only after the
        /// timeout has been joined.
        /// </summary>
        public override Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadMaxContactsDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadMaxContactsLegacyDataRequest(t), milliSecondsTimeout, token);
        }

        /// <summary>
        /// The caller's data object is captured by the lambda and handed to the request as it is.
        /// The request answers with PeekPokeMemoryData of its own.
        /// </summary>
        public override Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadPeekDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WritePokeDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadProductNameDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> RequestIBITTestAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteIBITTestRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> RequestPBITTestAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WritePBITTestRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteComPassThroughDataAsync(ComPassThroughData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteComPassThroughDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<ComPassThroughData>> ReadComPassThroughDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadComPassThroughDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<DataInjectionSetupData>> ReadDataInjectionSetupDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadDataInjectionSetupDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteToggleDebugLEDAsync(DebugLedData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteToggleDebugLEDRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<DebugLedData>> ReadToggleDebugLEDAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadToggleDebugLEDRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<VirtualButtonData>> ReadVirtualButtonDataAsync(byte id, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadVirtualButtonDataRequest(id, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteVirtualButtonDataAsync(VirtualButtonData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteVirtualButtonDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<AuxiliaryPortData>> ReadAuxiliaryPortDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadAuxiliaryPortDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteAuxiliaryPortDataAsync(AuxiliaryPortData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteAuxiliaryPortDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<SerialNumberData>> ReadSerialNumberDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadSerialNumberDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteSerialNumberDataAsync(SerialNumberData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteSerialNumberDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> RebootAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // The reboot goes through the same queue and timeout as any other request. The
            // acknowledgement state, not this method, tells whether the device took it.
            return SendAsync(t => new RebootRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> ResetCalibrationAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ResetCalibrationRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<DeviceConfiguration>> RequestSetupDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // The setup answer arrives as a setup input report. ParseInputReport fills
            // deviceConfiguration from that report before the waiting request resumes.
            return SendAsync(t => new ReadSetupDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<CalibrationData>> ReadCalibrationDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadCalibrationDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteCalibrationDataAsync(CalibrationData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteCalibrationDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<CalibrationDataEx>> ReadCalibrationDataExAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadCalibrationExRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteCalibrationDataExAsync(CalibrationDataEx data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteCalibrationDataExRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<PowerModeData>> ReadPowerModeDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadPowerModeDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WritePowerModeDataAsync(PowerModeData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WritePowerModeDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<RegionsMaskData>> ReadRegionsMaskDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadRegionsMaskDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteRegionsMaskDataAsync(RegionsMaskData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteRegionsMaskDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<ScreenMaskData>> ReadScreenMaskDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadScreenMaskDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteScreenMaskDataAsync(ScreenMaskData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteScreenMaskDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<StylusData>> ReadStylusDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadStylusDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteStylusDataAsync(StylusData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteStylusDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadStylusShadowsDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteStylusShadowsDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadTouchModesDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteTouchModesDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadTouchTransformDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteTouchTransformDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent<WaterReportData>> ReadWaterReportDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new ReadWaterReportDataRequest(t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteWaterReportDataAsync(WaterReportData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteWaterReportDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteOutputAngleDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteOutputAngleDataExRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteOutputClearDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteOutputLedDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, int milliSecondsTimeout, CancellationToken token)
        {
            return SendAsync(t => new WriteOutputPlaybackDataRequest(data, t), milliSecondsTimeout, token);
        }

        public override Task<AcknowledgeEvent> HidDetachAsync(short slaveId, int milliSecondsTimeout, CancellationToken token, int retryCount)
        {
            // Unlike the other methods, this one passes the retry count to the request itself. The
            // timeout set here still bounds all the tries together, because they share the one
            // linked token.
            return SendAsync(t => new WriteHidDetachRequest(slaveId, t, retryCount), milliSecondsTimeout, token);
        }

        /// <summary>
        /// HID devices answer the revision feature report; serial devices the vision number report.
        /// </summary>
        public override Task<AcknowledgeEvent<RevisionNumberData>> ReadRevisionNumberDataAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // ConnectionType is set by the subclass constructor; the HID device sets HID.
            if (ConnectionType == ConnectionType.UART)
            {
                // The vision number request also answers with RevisionNumberData, so callers get
                // the same result type for either transport.
                return SendAsync(t => new ReadVisionNumberDataRequest(t), milliSecondsTimeout, token);
            }
            return SendAsync(t => new ReadRevisionNumberDataRequest(t), milliSecondsTimeout, token);
        }

        #endregion

        #region Input reports

        /// <summary>
        /// A wait for the next input report that matches; completed by ProcessInputReport after
        /// the report has been parsed.
        /// </summary>
        private class InputReportWaiter
        {
            /// <summary>
            /// Runs for every incoming report until the wait ends. It runs on the thread that calls
            /// ProcessInputReport, with the waiters lock held.
            /// </summary>
            public Func<byte[], bool> Match;
            /// <summary>
            /// RunContinuationsAsynchronously makes the awaiting request resume on the thread pool
            /// rather than inside TrySetResult. Without it, the request's next steps, such as its
            /// next feature write or read, would run on the report-reading thread and hold up the
            /// reading of further reports.
            /// </summary>
            public TaskCompletionSource<byte[]> Completion = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// Starts waiting for an input report; register before sending the request it answers so
        /// an early answer is not missed.
        /// </summary>
        protected Task<byte[]> ExpectInputReport(Func<byte[], bool> match, CancellationToken token)
        {
            var waiter = new InputReportWaiter() { Match = match };
            lock (waiters)
            {
                // The wait is in the list before this method returns, so any report that
                // ProcessInputReport handles after this point can complete it.
                waiters.Add(waiter);
            }

            // If the token is already cancelled, Register runs the callback straight away, so the
            // returned task comes back already cancelled. Otherwise the callback later removes the
            // waiter and cancels it.
            token.Register(() =>
            {
                lock (waiters)
                {
                    waiters.Remove(waiter);
                }
                // This uses TrySet because a matching report may have completed the wait first.
                // Example: the answer arrives, and then the timeout fires. The removal finds
                // nothing, TrySetCanceled returns false, and the awaiting code keeps the report.
                waiter.Completion.TrySetCanceled();
            });

            // A wait has no time limit of its own. Only its token, a matching report or
            // CancelInputReportWaits can end it.
            return waiter.Completion.Task;
        }

        /// <summary>
        /// Matches the setup input report acknowledging a read (ReadAck) or write (WriteAck) of
        /// the given report: report id, header, state, acknowledged report id.
        /// </summary>
        protected static Func<byte[], bool> AcknowledgeFor(HeaderType header, byte reportType)
        {
            // Report layout: byte 0 is the report id, byte 1 the header, byte 2 the state that
            // AcknowledgeStatus reads, and byte 3 the acknowledged report id. Requiring at least 4
            // bytes keeps short reports from matching and guarantees byte 2 exists. Example: a
            // setup report with WriteAck in byte 1 and reportType in byte 3 matches
            // AcknowledgeFor(WriteAck, reportType). The same report with ReadAck in byte 1 does
            // not.
            return data => data.Length >= 4 && data[0] == (byte)InputReport.SetupData && data[1] == (byte)header && data[3] == reportType;
        }

        /// <summary>
        /// The state an acknowledgement carries, as a transfer status: Success becomes Ok, every
        /// other state is passed on.
        /// </summary>
        protected static DeviceAsyncCallStatus AcknowledgeStatus(byte[] acknowledgement, int retries)
        {
            // The raw byte is cast straight to the enum, so a value with no named member passes
            // through as its number.
            var state = (AcknowledgeState)acknowledgement[2];
            // The result is never null, so in WithRetriesAsync any acknowledgement, even one that
            // is not Success, ends the tries at once instead of trying again. Callers test only
            // for Ok.
            return new DeviceAsyncCallStatus(state == AcknowledgeState.Success ? AcknowledgeState.Ok : state, retries);
        }

        /// <summary>
        /// Hands one input report (report id in byte 0) to the parser for its kind, then to the
        /// requests waiting for it. Returns whether a parser took it.
        /// </summary>
        protected bool ProcessInputReport(byte[] data)
        {
            // Null or empty reports are neither parsed nor offered to any waiter.
            if (data == null || data.Length == 0)
            {
                return false;
            }

            bool handled;
            try
            {
                // Parsing comes first, so the state the parsers update, such as
                // deviceConfiguration from a setup report, is current before any waiting request
                // resumes with the same report.
                handled = ParseInputReport(data);
            }
            catch (Exception)
            {
                // A malformed report is dropped; the next one starts afresh.
                handled = false;
            }

            // Matches are collected under the lock but completed after it is released, so the lock
            // is held only while the list is being changed.
            List<InputReportWaiter> matched = new List<InputReportWaiter>();
            lock (waiters)
            {
                // Every matching waiter gets this report, so one report can end several waits, for
                // example two requests waiting on the same setup answer. Each wait ends at its
                // first match. Waiters are checked even when parsing threw, so an acknowledgement
                // still reaches its request.
                foreach (var waiter in waiters)
                {
                    if (waiter.Match(data))
                    {
                        matched.Add(waiter);
                    }
                }
                foreach (var waiter in matched)
                {
                    waiters.Remove(waiter);
                }
            }
            foreach (var waiter in matched)
            {
                // This uses TrySet because the waiter's token may cancel it between the lock's
                // release and this call. The parser and every waiter receive the same array
                // instance.
                waiter.Completion.TrySetResult(data);
            }

            // The result reflects parsing only, not whether any waiter matched.
            return handled;
        }

        private bool ParseInputReport(byte[] data)
        {
            var reader = new DataBufferReader(data);
            // The report id is read through the same reader that the chosen parser then receives.
            var report = reader.ReadEnum<InputReport>();

            switch (report)
            {
                case InputReport.TouchData:
                    return ParseTouchReport(reader);
                case InputReport.ShapeData:
                    return ParseShapeData(reader);
                case InputReport.SetupData:
                    // Setup reports fill this device's own deviceConfiguration instance, which is
                    // the only one DeviceConfigurationObservable lets through.
                    return ParseSetupData(reader, deviceConfiguration);
                case InputReport.CameraData:
                    return ParseCameraData(reader);
                case InputReport.AngleData:
                    // The value at index 58 is read from the raw buffer before parsing. Example: a
                    // 64-byte report passes data[58], while a 40-byte report passes 0.
                    EnsureSensorBlobCounts(data.Length > 58 ? data[58] : 0);
                    return ParseAngleData(reader);
                case InputReport.AngleCombinedData:
                    EnsureSensorBlobCounts(data.Length > 58 ? data[58] : 0);
                    return ParseAngleCombinedData(reader);
                case InputReport.BELDAZAAngleData:
                    return ParseBELDAZAAngleData(reader);
                case InputReport.LedData:
                    return ParseLedData(reader);
                case InputReport.BITOpticalRange:
                    return ParseBITOpticalRangeReport(reader);
                case InputReport.BITLEDScore:
                    return ParseBITLEDScoreReport(reader);
                case InputReport.BITSensorScore:
                    return ParseBITSensorScoreReport(reader);
                case InputReport.BITSensorLinearity:
                    return ParseBITSensorLinearityReport(reader);
                case InputReport.BITLEDStuckOn:
                    return ParseBITLEDStuckOnReport(reader);
                case InputReport.BITSensorNoise:
                    return ParseBITSensorNoiseReport(reader);
                case InputReport.BITException:
                    return ParseBITExceptionReport(reader);
                case InputReport.BITCRC:
                    return ParseBITCRCReport(reader);
                case InputReport.CBITSummary:
                    return ParseCBITSummary(reader);
                case InputReport.PBITSummary:
                    return ParsePBITSummary(reader);
                case InputReport.IBITSummary:
                    return ParseIBITSummary(reader);
            }

            // Report ids with no case here return false, yet waiters can still match them.
            return false;
        }

        /// <summary>
        /// Ends every wait still open, e.g. when the device closes.
        /// </summary>
        protected void CancelInputReportWaits()
        {
            // The list is copied and cleared under the lock, and the copies are cancelled outside
            // it. A token callback that fires later finds nothing to remove, and its
            // TrySetCanceled returns false.
            List<InputReportWaiter> open;
            lock (waiters)
            {
                open = new List<InputReportWaiter>(waiters);
                waiters.Clear();
            }
            foreach (var waiter in open)
            {
                // A request awaiting this wait gets a TaskCanceledException. That is an
                // OperationCanceledException, so WithRetriesAsync turns it into a Canceled status.
                waiter.Completion.TrySetCanceled();
            }
        }

        #endregion

        #region Logs and cleanup

        /// <summary>
        /// Closes every log this device opened.
        /// </summary>
        protected void CloseLogs()
        {
            // Each log field is passed by reference, so SafeClose can reset the field as well as
            // close the log it holds.
            SafeClose(ref positionLog);
            SafeClose(ref angleLog);
            SafeClose(ref angleDebugAnglesLog);
            SafeClose(ref angleDebugDataLog);
            SafeClose(ref ledDeltaInjectionDataLog);
            SafeClose(ref ledLog);
            SafeClose(ref shapeLog);
            SafeClose(ref uartLog);
            SafeClose(ref rs103InfoLog);
            SafeClose(ref bitOpticalRangeLog);
            SafeClose(ref bitLEDScoreLog);
            SafeClose(ref bitSensorScoreLog);
            SafeClose(ref bitSensorLinearityLog);
            SafeClose(ref bitLEDStuckOnLog);
            SafeClose(ref bitSensorNoiseLog);
            SafeClose(ref bitExceptionLog);
            SafeClose(ref bitCRCLog);
            SafeClose(ref bitSummaryLog);
        }

        protected override void Dispose(bool disposing)
        {
            // The guard makes every call after the first do nothing, including a later call from a
            // subclass override.
            if (disposed)
            {
                return;
            }
            // The flag is set before any cleanup, so IsDisposed already reads true while the
            // queue, the waits and the logs are being shut down.
            disposed = true;

            if (disposing)
            {
                // The queue is disposed before the waits are cancelled. CancelInputReportWaits
                // then ends any wait that is still open.
                queue.Dispose();
                CancelInputReportWaits();
                // The logs are closed directly, and the LogOn flag keeps its value.
                CloseLogs();
            }

            // The base class is called on both paths, once only because of the guard above.
            base.Dispose(disposing);
        }

        #endregion
    }
}
