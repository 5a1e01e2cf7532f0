/*
 * Turns raw HID reports from a DataBufferReader into setup, calibration, sensor-position, angle,
 * shape and touch data, and publishes each result through an observable subject with OnNext.
 * ParseSetupData reads a header type and hands the rest of the report to the parser for that
 * header; those parsers fill a DeviceConfiguration, and later reports rely on earlier ones. Setup
 * must come before Revision, Status or angle reports can use the sensor bars and camera counts it
 * builds. ParseTouchReport keeps the touches dictionary across reports so it can emit down, move
 * and up states, and the shape helpers keep the shapes dictionary tied to those same touch ids.
 * When LogOn is set, the logging paths create CSV logs on first use and close them when it is
 * cleared; the Run and Get/Set helpers block on async device calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using HidLibrary;
using Newtonsoft.Json;
using SelbeVio.Models;
using SelbeVio.Events;
using SelbeVio.Parsers;

namespace SelbeVio
{
    abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        private enum LedDataPacketState : byte
        {
            Waiting         = 0,
            Start           = 1,
            Continue        = 2,
        }

        /// <summary>
        /// Immutable result of an asynchronous device call: an acknowledge state, optional reply
        /// bytes, an optional exception and a retry count. Every shorter constructor chains to the
        /// four-argument one, and those that take no retries record 1.
        /// </summary>
        internal struct DeviceAsyncCallStatus
        {
            public readonly AcknowledgeState State;
            public readonly byte[] Data;
            public readonly Exception Exception;
            public readonly int Retries;

            public DeviceAsyncCallStatus(AcknowledgeState state)
                : this(state, null, null, 1)
            {
            }

            public DeviceAsyncCallStatus(AcknowledgeState state, byte[] data)
                : this(state, data, null, 1)
            {
            }

            public DeviceAsyncCallStatus(AcknowledgeState state, Exception exception)
                : this(state, null, exception, 1)
            {
            }

            public DeviceAsyncCallStatus(AcknowledgeState state, byte[] data, Exception exception)
                : this(state, data, exception, 1)
            {
            }

            public DeviceAsyncCallStatus(AcknowledgeState state, int retries)
                : this(state, null, null, retries)
            {
            }

            public DeviceAsyncCallStatus(AcknowledgeState state, byte[] data, int retries)
                : this(state, data, null, retries)
            {
            }

            public DeviceAsyncCallStatus(AcknowledgeState state, Exception exception, int retries)
                : this(state, null, exception, retries)
            {
            }

            /// <summary>
            /// This is the only constructor that assigns the fields; the other seven all pass
            /// through it, so a new field needs to be set here only.
            /// </summary>
            public DeviceAsyncCallStatus(AcknowledgeState state, byte[] data, Exception exception, int retries)
            {
                this.State      = state;
                this.Data       = data;
                this.Exception  = exception;
                this.Retries    = retries;
            }
        }

        /// <summary>
        /// Default sensor and LED counts, set when the shell is created.
        /// </summary>
        int numSensors                          = 6,
            numLEDs                             = 144;

        /// <summary>
        /// Each BIT group below keeps a current and a previous sync id, both starting at -1, plus a
        /// wait flag and an item count per report. The counts 29 and 58 equal Data16bitLedCount and
        /// Data8bitLedCount.
        /// </summary>
        int bitOpticalRangeSyncId               = -1,
            previousBITOpticalRangeSyncId       = -1;
        bool bitOpticalRangeWaitForNewData      = true;
        int bitOpticalRangeDataPerReport        = 29;

        int bitLEDScoreSyncId                   = -1,
            previousBITLEDScoreSyncId           = -1;
        bool bitLEDScoreWaitForNewData          = true;
        int bitLEDScoreDataPerReport            = 58;

        int bitSensorNoiseSyncId                = -1,
            previousBITSensorNoiseSyncId        = -1;
        bool bitSensorNoiseWaitForNewData       = true;
        int bitSensorNoiseDataPerReport         = 29;

        protected RS103Info rs103Data           = new RS103Info(6,5);
        StringBuilder stringBuilder             = new StringBuilder();
        
        protected SelbeVioAngle angleData    = new SelbeVioAngle(48);
        /// <summary>
        /// -1 stands for "no frame seen yet", so the first real frame number always differs from
        /// it.
        /// </summary>
        protected int previousFrameNumber       = -1;

        SelbeVioLedDelta ledDelta            = new SelbeVioLedDelta();

        /// <summary>
        /// -1 stands for "no sensor seen yet".
        /// </summary>
        internal int previousSensorId           = -1;
        int maxContinueCount                    = 50;

        readonly int Data16bitLedCount          = 29;
        readonly int Data8bitLedCount           = 58;

        /// <summary>
        /// Collects angle sensors across several reports. ParseBELDAZAAngleData replaces it
        /// whenever sensor 0 arrives and publishes it after the last sensor.
        /// </summary>
        SelbeVioAngle beldazaBlobData           = new SelbeVioAngle(48);

        /// <summary>
        /// Both maps are keyed by touch id and live across reports. A shape is only added for an id
        /// that is already in touches, and it is removed before its touch is removed.
        /// </summary>
        readonly Dictionary<int, SelbeVioShape>  shapes  = new Dictionary<int, SelbeVioShape>();
        readonly Dictionary<int, SelbeVioTouch>  touches = new Dictionary<int, SelbeVioTouch>();

        /// <summary>
        /// Starts with an infinite default timeout and an empty version, and binds Supports to this
        /// instance. Dispose later sets Supports to null.
        /// </summary>
        public SelbeVioDeviceShell()
        {
            this.DefaultTimeout = Timeout.Infinite;
            this.Version        = new SelbeVioVersion();
            this.Supports       = new SelbeVioSupports(this);
        }

        /// <summary>
        /// The finalizer runs the dispose path with disposing false, so an override must not touch
        /// other managed objects in that case.
        /// </summary>
        ~SelbeVioDeviceShell()
        {
            this.Dispose(false);
        }

        public string DevicePath { get; protected set; }

        public string Name { get; protected set; }

        public string Serial { get; protected set; }

        public SelbeVioVersion Version { get; protected set; }

        public SelbeVioSupports Supports { get; private set; }

        public ConnectionType ConnectionType { get; protected set; }

        /// <summary>
        /// Returns the stored configuration object itself, so the setup parsers keep updating what
        /// the caller holds.
        /// </summary>
        public DeviceConfiguration GetConfiguration()
        {
            return this.deviceConfiguration;
        }

        /// <summary>
        /// Blocks the caller until OpenDeviceAsync finishes. Task.Run moves the await onto the
        /// thread pool, so its continuation does not need the caller's synchronization context,
        /// which may be blocked here.
        /// </summary>
        public bool OpenDevice()
        {
            return RunMethod(async () => await this.OpenDeviceAsync());
        }

        public void CloseDevice()
        {
            RunMethod(async () => await this.CloseDeviceAsync());
        }

        /// <summary>
        /// Zeroes every count in place and keeps the size of each inner list. If the counts were
        /// never allocated, nothing happens.
        /// </summary>
        public void ResetRollingBlobCounter()
        {
            if (this.sensorBlobCounts != null)
            {
                for (int sensorId = 0; sensorId < this.sensorBlobCounts.Count; sensorId++)
                {
                    for (int blobCount = 0; blobCount < this.sensorBlobCounts[sensorId].Count; blobCount++)
                    {
                        this.sensorBlobCounts[sensorId][blobCount] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The base version only drops Supports. Derived shells override it to release their own
        /// resources, and they should call this base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.Supports = null;
        }

        /// <summary>
        /// The disposing path does the full cleanup, and the finalizer is then suppressed so it
        /// does not run Dispose(false) a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object the reference points to and always sets the caller's reference to
        /// default in finally, even if Dispose throws. A null reference does nothing but is still
        /// reset.
        /// </summary>
        protected void SafeDispose<T>(ref T obj) where T : IDisposable
        {
            try
            {
                obj?.Dispose();
            }
            catch (Exception)
            {
                // Just trap the error, we should have tried to cleanup on Disconnect, Dispose, etc.
            }
            finally
            {
                obj = default(T);
            }
        }

        /// <summary>
        /// Closes a log the same way SafeDispose disposes: exceptions are swallowed, and the
        /// caller's reference is always set to default, including on the early return for null.
        /// </summary>
        protected void SafeClose<T>(ref T obj) where T : SelbeVioLog
        {
            try
            {
                var log = (SelbeVioLog)obj;
                if (log == null) { return; }
                log.Close();
            }
            catch (Exception)
            {
                // Just trap the error, we should have tried to cleanup on Disconnect, Dispose, etc.
            }
            finally
            {
                obj = default(T);
            }
        }

        /// <summary>
        /// Runs the async call to completion on the thread pool. A null event gives Fail and
        /// default data, so a caller cannot tell it apart from a real Fail reply by the state
        /// alone.
        /// </summary>
        protected AcknowledgeState GetSynchronousValue<TData>(Func<Task<AcknowledgeEvent<TData>>> action, out TData data)
        {
            var result = Task.Run(action).GetAwaiter().GetResult();
            if (result != null)
            {
                data = result.Data;
                return result.State;
            }

            data = default(TData);
            return AcknowledgeState.Fail;
        }

        /// <summary>
        /// A null event becomes Fail through the null-conditional and null-coalescing operators.
        /// </summary>
        protected AcknowledgeState SetSynchronousValue(Func<Task<AcknowledgeEvent>> action)
        {
            return Task.Run(action).GetAwaiter().GetResult()?.State ?? AcknowledgeState.Fail;
        }

        /// <summary>
        /// GetAwaiter().GetResult() rethrows the task's first exception as it is, not wrapped in an
        /// AggregateException.
        /// </summary>
        protected static void RunMethod(Func<Task> action)
        {
            Task.Run(action).GetAwaiter().GetResult();
        }

        protected static TResult RunMethod<TResult>(Func<Task<TResult>> action)
        {
            return Task.Run(action).GetAwaiter().GetResult();
        }

        protected virtual bool LogLedData()
        {
            // When logging is off, an open LED log is closed so that turning LogOn back on later
            // reopens it instead of creating a new one.
            if (!this.LogOn)
            {
                ///
                /// we have either finished a log or we never logged so return
                ///
                if (this.ledLog != null && this.ledLog.IsOpen)
                {
                    this.ledLog.Close();
                }

                return false;
            }

            ///
            /// if we are starting to log, we need to create the datalog object
            /// 
            if (this.ledLog == null)
            {
                // The header is written only when the log is created, and a reopened log gets no
                // second header. The column list opens with the timer kind, so the first column is
                // labelled after the Stopwatch resolution.
                this.ledLog = new SelbeVioLedDataLog(this.applicationPath);

                if (Stopwatch.IsHighResolution)
                {
                    this.ledLog.Write("High Resolution Tick, ");
                }
                else
                {
                    this.ledLog.Write("System Timer Tick, ");
                }

                this.ledLog.Write("SyncId, Sensor Id, Total Number of LEDs, Number or Vertical LEDs,");

                // One header column per LedDelta entry, so the header width follows the entry
                // count at creation. For example, three entries give "LED 0,LED 1,LED 2".
                for (int i = 0; i < this.ledDelta.LedDelta.Count; i++)
                {
                    this.ledLog.Write($"LED {i}");
                    if (i < this.ledDelta.LedDelta.Count - 1)
                    {
                        this.ledLog.Write(",");
                    }
                }

                this.ledLog.WriteLine();
            }
            else if (!this.ledLog.IsOpen)
            {
                ///
                // if we are currently logging, but the file has been closed, reopen it
                ///
                this.ledLog.Open();
            }

            ///
            /// if we have a log, we need to write the frame data first
            ///
            this.ledLog.Write($"{this.ledDelta.Tick:D4},");
            this.ledLog.Write($"{this.ledDelta.SyncId:D4},");
            this.ledLog.Write($"{this.ledDelta.SensorId:D4},");
            this.ledLog.Write($"{this.ledDelta.NumLeds:D4},");
            this.ledLog.Write($"{this.ledDelta.NumLedVert:D4},");

            // Each value is padded to four digits, so 7 is written as "0007". Commas come only
            // between values, so the row ends without a trailing comma before WriteLine.
            for (int i = 0; i < this.ledDelta.LedDelta.Count; i++)
            {
                this.ledLog.Write($"{this.ledDelta.LedDelta[i]:D4}");
                if (i < this.ledDelta.LedDelta.Count - 1) { this.ledLog.Write(","); }
            }

            this.ledLog.WriteLine();

            return true;
        }

        protected virtual bool ParseBELDAZAAngleData(DataBufferReader reader)
        {
            // Reads six blobs, each with an entry and an exit value, followed by the sensor id.
            // Each report therefore supplies thirteen Int32 values in that order.
            var sensor = new SelbeVioAngleSensor();

            for (int blobId = 0; blobId < 6; blobId++)
            {
                var blob = new SelbeVioAngleBlob();

                blob.BlobId = blobId;

                for (int dataId = 0; dataId < 2; dataId++)
                {
                    // Each raw value goes through atan(v/4096)*4096 and is truncated. For example,
                    // v = 4096 gives atan(1) ≈ 0.7854, then 3216.99, then 3216. The result always
                    // lies within about ±6434, so the cast to short keeps it.
                    int angle = (int)(Math.Atan(reader.ReadInt32(false) / 4096.0) * 4096.0);
                    if (dataId == 0)
                    {
                        blob.EntryAngle = (short)angle;
                    }
                    else
                    {
                        blob.ExitAngle = (short)angle;
                    }
                }

                sensor.Blobs.Add(blob);
            }

            int sensorId = reader.ReadInt32(false);
            sensor.SensorId = sensorId;

            // Sensor 0 starts a fresh collection, so stale sensors from an earlier pass do not
            // carry over.
            if (sensorId == 0)
            {
                this.beldazaBlobData = new SelbeVioAngle(48);
            }

            // Contains relies on the equality of SelbeVioAngleSensor to skip a sensor that is
            // already stored.
            if (!this.beldazaBlobData.Sensors.Contains(sensor))
            {
                // Without this check a repeated report for the same sensor would be stored twice
                // in one pass.
                this.beldazaBlobData.Sensors.Add(sensor);
            }

            // Publishes only when the last sensor id arrives. For example, with 4 cameras per bar
            // and 2 bars the collection goes out at id 7. A pass that never reaches that id is not
            // published, and the next sensor 0 discards it.
            if (sensorId == (this.deviceConfiguration.CamerasPerSensorBar * this.deviceConfiguration.SensorBars.Count) - 1)
            {
                this.selbeVioBELDAZAAngleObservable.OnNext(this.beldazaBlobData);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the header byte is not a valid HeaderType or when no case handles it.
        /// Otherwise it returns the handler's result. Only the first four cases use the
        /// configuration.
        /// </summary>
        protected virtual bool ParseSetupData(DataBufferReader reader, DeviceConfiguration configuration)
        {
            if (!reader.TryReadEnum<HeaderType>(out var headerType, false))
            {
                return false;
            }

            switch (headerType)
            {
                case HeaderType.Size:
                    return ParseSetupSize(reader, configuration);

                case HeaderType.Setup:
                    return ParseSetupConfiguration(reader, configuration);

                case HeaderType.Revision:
                    return ParseSetupRevision(reader, configuration);

                case HeaderType.Status:
                    return ParseSetupStatus(reader, configuration);

                case HeaderType.SensorPositions:
                    return ParseSensorPositions(reader);

                case HeaderType.ReadAck:
                    return ParseSetupReadAck(reader);

                case HeaderType.WriteAck:
                    return ParseSetupWriteAck(reader);

                case HeaderType.ComStatus:
                    return ParseComPassResponseData(reader);
            }

            return false;
        }

        protected virtual bool ParseSetupSize(DataBufferReader reader, DeviceConfiguration configuration)
        {
            // The configuration is not used here, but without one the size is not read or
            // published.
            if (configuration == null) { return false; }

            var width = reader.ReadUInt16();
            var height = reader.ReadUInt16();

            this.physicalSizeObservable.OnNext(new PhysicalSize(width, height));

            return true;
        }

        protected virtual bool ParseSetupConfiguration(DataBufferReader reader, DeviceConfiguration configuration)
        {
            if (configuration == null) { return false; }

            // Clears the camera count and sensor bars first, because a repeated Setup report
            // rebuilds them from scratch instead of adding to them.
            configuration.ActiveCameras = 0;
            configuration.SensorBars.Clear();
            configuration.Rows = reader.ReadByte();
            configuration.Columns = reader.ReadByte();
            configuration.CamerasPerSensorBar = reader.ReadByte();
            configuration.HorizontalLeds = reader.ReadByte();
            configuration.VerticalLeds = reader.ReadByte();
            configuration.CornerLeds = reader.ReadByte();

            var totalLeds = configuration.GetTotalLeds();

            // Both camera maps are replaced, not cleared, so objects that still hold the old maps
            // keep their old contents.
            this.activeCameras = new Dictionary<int, Camera>();
            this.ledDeltaInjectionData = new Dictionary<int, Camera>();

            for (int colId = 0; colId < configuration.Columns; colId++)
            {
                var sensorBar = new SensorBar(colId);
                for (int camId = 0; camId < configuration.CamerasPerSensorBar; camId++)
                {
                    // Each flag byte marks one camera as active. The camera id is column ×
                    // CamerasPerSensorBar + camera; for example, with 4 cameras per bar, column 2
                    // camera 1 gives id 9. Ids are unique per column and camera, so Add cannot
                    // meet a duplicate within one report.
                    if (reader.ReadBoolean())
                    {
                        this.activeCameras.Add(colId * configuration.CamerasPerSensorBar + camId, new Camera(colId * configuration.CamerasPerSensorBar + camId, totalLeds));
                        // Each map gets its own Camera object with the same id and LED total, so
                        // changing one does not change the other.
                        this.ledDeltaInjectionData.Add(colId * configuration.CamerasPerSensorBar + camId, new Camera(colId * configuration.CamerasPerSensorBar + camId, totalLeds));
                        configuration.ActiveCameras++;
                    }
                }

                // Every column gets a SensorBar whether or not any of its cameras is active, so
                // SensorBars.Count always equals Columns.
                configuration.SensorBars.Add(sensorBar);
            }

            this.deviceConfigurationObservable.OnNext(configuration);

            return true;
        }

        protected virtual bool ParseSetupRevision(DataBufferReader reader, DeviceConfiguration configuration)
        {
            if (configuration == null) { return false; }

            // Reads two bytes per sensor bar in list order, so it depends on an earlier Setup
            // report having built SensorBars. With an empty list it reads nothing and still
            // publishes.
            foreach (var sensorBar in configuration.SensorBars)
            {
                sensorBar.Version = new SelbeVioVersion(reader.ReadByte(), reader.ReadByte());
            }

            this.revisionNumberObservable.OnNext(configuration);

            return true;
        }

        protected virtual bool ParseSetupStatus(DataBufferReader reader, DeviceConfiguration configuration)
        {
            // With no configuration, sixteen statuses are read and only a yes/no flag is
            // published: still calibrating if any status is outside the five end states listed
            // below.
            if (configuration == null)
            {
                int stillCalibrating = 0;
                for (int colId = 0; colId < 16; colId++)
                {
                    var status = reader.ReadEnum<SensorBarStatus>();
                    if ( (status != SensorBarStatus.CalibrationDone) && (status != SensorBarStatus.NoPower) && (status != SensorBarStatus.CalibrationTimeout) && (status != SensorBarStatus.DFUMode) && (status != SensorBarStatus.NoCommunication))
                    {
                        stillCalibrating += 1;
                    }
                }

                this.calibrationStatusObservable.OnNext(new CalibrationStatus(null, (stillCalibrating > 0)));
            }
            else
            {
                foreach (var sensorBar in configuration.SensorBars)
                {
                    // One status byte per sensor bar, in the order Setup created them.
                    var status = reader.ReadEnum<SensorBarStatus>();
                    sensorBar.Status = (byte)status;
                }

                // Power mode, motion flag and seconds since motion are read at the fixed offsets
                // 19, 21 and 22, not at the reader's current position after the statuses.
                configuration.PowerMode = reader.GetEnum<DevicePowerMode>(19);
                configuration.MotionSensorEnable = reader.GetBoolean(21);
                configuration.SecondsSinceLastMotion = reader.GetUInt16(22);

                // The configuration is published to sensor-status subscribers first and to
                // calibration-status subscribers second.
                this.sensorStatusObservable.OnNext(configuration);
                this.calibrationStatusObservable.OnNext(new CalibrationStatus(configuration));
            }

            return true;
        }

        protected virtual bool ParseSensorPositions(DataBufferReader reader)
        {
            // Reads the total sensor count, the number of entries in this report and a reset flag.
            // Positions can arrive spread over several reports.
            int count = reader.ReadByte();
            int positions = reader.ReadByte();

            bool reset = reader.ReadBoolean();
            // A reset starts a new collection sized to count. Without a reset, entries are written
            // into the existing collection.
            if (reset)
            {
                this.sensorPositions = new SelbeVioSensorPositions(count);
            }

            int sensorId = 0;
            for (int i=0; i< positions; i++)
            {
                sensorId = reader.ReadByte();
                bool bit = reader.ReadBoolean();
                var first = reader.ReadInt16(false);
                var second = reader.ReadInt16(false);

                // Each entry has a sensor id, a flag and two Int16 values, and is stored by sensor
                // id.
                this.sensorPositions[sensorId] = new SelbeVioSensorShell(first, second, bit);
            }

            // Publishes only when the last entry read is the last sensor. For example, with count
            // 8 sent as ids 0–3 and then 4–7, only the second report publishes. With zero entries,
            // sensorId stays 0, so that report publishes only when count is 1.
            if (sensorId == (count-1))
            {
                this.sensorPositionsObservable.OnNext(this.sensorPositions);
            }
            
            return true;
        }

        protected virtual bool ParseSetupReadAck(DataBufferReader reader)
        {
            // The acknowledge state and the following byte are read only to move past them; their
            // values are discarded and the parser always reports success.
            reader.ReadEnum<AcknowledgeState>();
            reader.ReadByte();

            return true;
        }

        protected virtual bool ParseSetupWriteAck(DataBufferReader reader)
        {
            // Like the read acknowledge, these two values are consumed and discarded.
            reader.ReadEnum<AcknowledgeState>();
            reader.ReadByte();

            return true;
        }


        protected virtual bool ParseComPassResponseData(DataBufferReader reader)
        {
            var data = new ResponseData();
            
            data.Type = reader.ReadEnum<ComPassThroughPacketType>();
            data.Length = reader.ReadByte();

            //Sensor bars are returning this with all kinds of values!
            if (data.Length > 50)
            {
                // Caps the payload length at 50 bytes; a reported length of 200, for example,
                // reads only 50 bytes.
                data.Length = 50;
            }

            var payload = reader.ReadData(data.Length);

            // Copies the payload into the list that subscribers receive.
            data.Payload = payload.ToList();

            this.comStatusObservable.OnNext(data);

            return true;
        }

        protected virtual bool ParseShapeData(DataBufferReader reader)
        {
            // Returns false without reading anything when shape data is disabled.
            if (!this.EnableShapeData) { return false; }

            ///
            /// check the first shape
            ///
            if (ExtractShape(reader, 1, out var shapeA))
            {
                // The report holds two shape slots, at offsets 1 and 32. Each is published on its
                // own, so a report can produce zero, one or two shape events.
                this.selbeVioShapeObservable.OnNext(shapeA);
            }
            
            ///
            /// check the second shape
            ///
            if (ExtractShape(reader, 32, out var shapeB))
            {
                this.selbeVioShapeObservable.OnNext(shapeB);
            }
            
            // Logging runs once after both slots are processed, so a log row shows the shapes map
            // after this report.
            LogShapeData();

            return true;
        }

        private bool ExtractShape(DataBufferReader reader, int offset, out SelbeVioShape shape)
        {
            // Moves to the slot's start. The first byte must be 0xAA for the slot to count as
            // holding shape data.
            reader.MoveToOffset(offset);

            ///
            /// if this is a valid data packet
            ///
            if (reader.ReadByte() == 0xAA)
            {
                ///
                /// parse the touch id
                ///
                int touch_id = reader.ReadByte();
                // A shape is accepted only for a touch id already tracked by ParseTouchReport. A
                // shape whose touch has not been seen yet is dropped.
                if (this.touches.ContainsKey(touch_id))
                {
                    var type = reader.ReadEnum<ShapeType>();
                    var diagonal = 0;
                    var width = reader.ReadUInt16(false);
                    var height = reader.ReadUInt16(false);
                    // The two reserved fields are read only to advance to the vertex count.
                    var reserve_width = reader.ReadUInt16(false);
                    var reserve_height = reader.ReadUInt16(false);

                    var vertices = new List<Point>();

                    byte vertexCount = reader.ReadByte();

                    for (int vertex = 0; vertex < vertexCount; vertex++)
                    {
                        var nx = reader.ReadUInt16(false);
                        var ny = reader.ReadUInt16(false);

                        // Vertex coordinates are divided by 0x0FFF (4095) to give 0–1. For
                        // example, 4095 gives 1.0 and 2048 gives about 0.5001.
                        vertices.Add(
                            new Point()
                            {
                                X = nx / (double)(0x0FFF),
                                Y = ny / (double)(0x0FFF),
                            }
                        );

                    }

                    // Rotation and transparency are read at offset+28 and offset+30 from the slot
                    // start, whatever the vertex count, not from the reader's position after the
                    // vertices.
                    var rotation    = reader.GetUInt16(offset + 28, false);
                    var transparency = reader.GetByte(offset + 30);

                    // An existing shape is updated in place, so the same object is published again
                    // and subscribers see it change. Its TouchPoint and State are left as they
                    // were.
                    if (this.shapes.TryGetValue(touch_id, out shape))
                    {
                        shape.Type = type;
                        shape.VertexCount = vertexCount;
                        shape.Width = width;
                        shape.Height = height;
                        shape.Diagonal = diagonal;
                        shape.Vertices = vertices;
                        shape.Rotation = rotation;
                        shape.Transparency = transparency;
                        shape.SyncId = this.frameCount;
                        shape.Tick = this.touchTick;
                    }
                    else
                    {
                        // A new shape starts in the ShapeMove state with an empty touch point.
                        // UpdateShape fills the point from the matching touch.
                        shape = new SelbeVioShape(touch_id, type, ShapeState.ShapeMove, vertexCount, width, height, diagonal, vertices, new Point(), rotation, transparency);
                        shape.SyncId = this.frameCount;
                        shape.Tick = this.touchTick;

                        this.shapes.Add(touch_id, shape);
                    }

                    return true;
                }
            }
            shape = null;
            return false;
        }

        /// <summary>
        /// Copies the touch's normalized position into its shape and stamps the frame count. No
        /// shape event is published here; the next shape report carries the new point.
        /// </summary>
        private bool UpdateShape(int touch_id, double x, double y)
        {
            if (!this.EnableShapeData) { return false; }

            if (!this.shapes.TryGetValue(touch_id, out var shape)) { return false; }

            shape.TouchPoint = new Point(x, y);
            shape.SyncId = this.frameCount;
            return true;
        }

        private bool RemoveShape(int touch_id)
        {
            if (!this.EnableShapeData) { return false; }

            if (!this.shapes.TryGetValue(touch_id, out var shape)) { return false; }

            // Marks the shape as up and publishes it before removing it, so subscribers see
            // exactly one final state for the id.
            shape.State = ShapeState.ShapeUp;
            shape.SyncId = this.frameCount;
            this.selbeVioShapeObservable.OnNext(shape);
            this.shapes.Remove(touch_id);

            return true;
        }

        private bool LogShapeData()
        {
            // When logging is off, an open shape log is closed and nothing is written.
            if (!this.LogOn)
            {
                ///
                /// we have either finished a log or we never logged so return
                ///
                if (this.shapeLog != null && this.shapeLog.IsOpen)
                {
                    this.shapeLog.Close();
                }
                return false;
            }

            ///
            /// if we are starting to log, we need to create the datalog object
            /// 
            if (this.shapeLog == null)
            {
                // Unlike the LED and position logs, no header row is written when this log is
                // created.
                this.shapeLog = new SelbeVioShapeDataLog(this.applicationPath);
            }
            else if (!this.shapeLog.IsOpen)
            {
                ///
                // if we are currently logging, but the file has been closed, reopen it
                ///
                this.shapeLog.Open();
            }

            ///
            /// if we have a log, we need to write the frame data first
            ///
            this.shapeLog.Write($"{this.frameCount:D4},");
            this.shapeLog.Write($"{this.touchTick:D4},");
            // Each shape adds its fields to the same row. Positions and vertices are scaled by 100
            // and rounded, so 0.4567 is written as "0046". The number of vertex columns varies, so
            // rows can differ in width.
            foreach ( var pair in this.shapes)
            {
                this.shapeLog.Write($"{pair.Value.Id:D4},");
                this.shapeLog.Write($"{pair.Value.Type},");
                this.shapeLog.Write($"{(int)Math.Round(pair.Value.TouchPoint.X * 100, 0):D4},");
                this.shapeLog.Write($"{(int)Math.Round(pair.Value.TouchPoint.Y * 100, 0):D4},");
                this.shapeLog.Write($"{pair.Value.Width:D4},");
                this.shapeLog.Write($"{pair.Value.Height:D4},");
                this.shapeLog.Write($"{pair.Value.VertexCount:D4},");
                this.shapeLog.Write($"{pair.Value.State},");

                foreach (var cell in pair.Value.Vertices)
                {
                    this.shapeLog.Write($"{(int)Math.Round(cell.X * 100, 0):D4},");
                    this.shapeLog.Write($"{(int)Math.Round(cell.Y * 100, 0):D4},");
                }

                this.shapeLog.Write($"{pair.Value.Rotation:D4},");
                this.shapeLog.Write($"{pair.Value.Transparency:D4},");
            }

            this.shapeLog.WriteLine();

            return true;
        }

        protected virtual bool ParseTouchReport(DataBufferReader reader)
        {
            ///
            /// short out if we don't want to process this data
            ///
            if (!this.EnableTouchData && !this.EnableShapeData ) { return false; }

            // Touches run only when touch or shape data is wanted. With only shape data enabled,
            // touches are still tracked but no touch events are published.
            int x, y, z;
            int touchId         = 0;

            this.touchTick = Stopwatch.GetTimestamp();
            // The timestamp is taken once, so every touch and log column from this report shares
            // the same tick.
            if (this.LogOn)
            {

                ///
                /// we are starting to log, we need to create the log object, if it doesn't already exist
                ///
                if (this.positionLog == null)
                {
                    // The header is written once, at creation: the timer kind, ten triples of
                    // touch X, Y and size, then the two debug bytes and the sync id.
                    this.positionLog = new SelbeVioPositionLog(this.applicationPath);

                    if (Stopwatch.IsHighResolution)
                    {
                        this.positionLog.Write("High Resolution Tick, ");
                    }
                    else
                    {
                        this.positionLog.Write("System Timer Tick, ");
                    }

                    this.positionLog.Write("Touch 1 X, Touch 1 Y, Touch 1 size, ");
                    this.positionLog.Write("Touch 2 X, Touch 2 Y, Touch 2 size, ");
                    this.positionLog.Write("Touch 3 X, Touch 3 Y, Touch 3 size, ");
                    this.positionLog.Write("Touch 4 X, Touch 4 Y, Touch 4 size, ");
                    this.positionLog.Write("Touch 5 X, Touch 5 Y, Touch 5 size, ");
                    this.positionLog.Write("Touch 6 X, Touch 6 Y, Touch 6 size, ");
                    this.positionLog.Write("Touch 7 X, Touch 7 Y, Touch 7 size, ");
                    this.positionLog.Write("Touch 8 X, Touch 8 Y, Touch 8 size, ");
                    this.positionLog.Write("Touch 9 X, Touch 9 Y, Touch 9 size, ");
                    this.positionLog.Write("Touch 10 X, Touch 10 Y, Touch 10 size, ");
                    this.positionLog.Write("Debug 1, Debug 2, SyncId");
                    this.positionLog.WriteLine();
                }
                else if (!this.positionLog.IsOpen)
                {
                    ///
                    // if we are currently logging, but the file has been closed, reopen it
                    ///
                    this.positionLog.Open();
                }

                ///
                /// if we have a log, we need to write the frame data first
                ///
                this.positionLog.Write($"{this.touchTick:D4}");
            }
            else if (this.positionLog != null)
            {
                ///
                /// we have finished a log, so close it out
                ///
                if (this.positionLog.IsOpen)
                {
                    this.positionLog.Close();
                }
            }

            //determine the number of packets we need to parse
            //byte 63 is always the last data packet
            //offset adjusted to 0 base from 1
            //x10 since we can get 10 counts in one packet
            int pcount                  = (int)reader.GetByte(PACKET_LAST_BYTE) * 10;

            // Two status bytes are read at the fixed offsets 61 and 62 and copied into every touch
            // from this report as Debug1 and Debug2.
            int status                  = (int)reader.GetByte(61);
            int statusExt               = (int)reader.GetByte(62);

            //if our data is about ten, we have to check all ten
            int maxTouchCheck = 10;
            // pcount is at least 10 whenever it exceeds 10, so maxTouchCheck never drops below 10
            // and the loop below always reads ten slots.
            if(pcount>maxTouchCheck) 
            {
                maxTouchCheck = pcount;
            }

            var frame = new SelbeVioTouchFrame();

            for (int i = 0; i < 10 && i < maxTouchCheck; i++)
            {
                // The last byte of the report chooses the group of ten touch ids. For example, a
                // value of 2 gives pcount 20, and the slots map to ids 20–29.
                touchId         = pcount + i;

                // Each slot is three UInt16 values, so ten slots use 60 bytes before the two
                // trailing bytes read after the loop.
                x               = reader.ReadUInt16(false);
                y               = reader.ReadUInt16(false);
                z               = reader.ReadUInt16(false);

                // Each slot adds a comma-led triple to the log line, after the tick written
                // without a trailing comma.
                if (this.LogOn) { this.positionLog?.Write($",{x:D4},{y:D4},{z:D4}"); }

                double nx       = x / (double)(0x0FFF);
                double ny       = y / (double)(0x0FFF);

                ///
                /// this means the touch is at least active
                ///
                if (x != 0x0FFF || y != 0x0FFF || z != 0x0FFF)
                {
                    // A slot is active unless X, Y and size are all 0x0FFF. An active slot updates
                    // a known touch or creates a new one.
                    if (this.touches.TryGetValue(touchId, out var touch))
                    {
                        // A known touch with size 0 is left unchanged and emits nothing, although
                        // the slot still counts as active.
                        if (z != 0)
                        {
                            touch.X             = nx;
                            touch.Y             = ny;
                            touch.RawX          = x;
                            touch.RawY          = y;
                            // The low 13 bits of z give the size, used for both width and height.
                            // Bit 0x2000 sets hover, bit 0x4000 sets stylus mode, and the type is
                            // 0 if either top bit is set. For example, z = 0x4123 gives size 291,
                            // mode 1, type 0 and no hover.
                            touch.Width         = (int)(z & 0x1FFF);
                            touch.RawWidth      = (int)z;
                            touch.Height        = (int)(z & 0x1FFF);
                            touch.State         = TouchState.TouchMove;
                            touch.Type          = (TouchType)((z & 0xC000) > 0 ? 0 : 1);
                            touch.Mode          = (StylusMode)((z & 0x4000) > 0 ? 1 : 0);
                            touch.Hover         = (z & 0x2000) > 0 ? true : false;
                            touch.SyncId        = this.frameCount;
                            touch.Debug1        = status;
                            touch.Debug2        = statusExt;
                            touch.Tick          = this.touchTick;

                            // Keeps the matching shape's touch point in step with the touch. This
                            // does nothing when there is no shape or shape data is disabled.
                            this.UpdateShape(touchId, touch.X, touch.Y);

                            if (this.EnableTouchData)
                            {
                                // A clone is published so that later reports, which change the
                                // stored touch in place, do not alter what subscribers already
                                // hold. The frame holds the same clone.
                                var t = touch.Clone();
                                frame.Add(t);
                                this.selbeVioTouchObservable.OnNext(t);
                            }
                        }
                    }
                    else
                    {
                        // A new id starts as TouchDown even if its size is 0, and is stored so
                        // later reports report it as a move.
                        touch               = new SelbeVioTouch();
                        touch.Id            = touchId;
                        touch.X             = nx;
                        touch.Y             = ny;
                        touch.RawX          = x;
                        touch.RawY          = y;
                        touch.Width         = (int)(z & 0x1FFF);
                        touch.RawWidth      = (int)z;
                        touch.Height        = (int)(z & 0x1FFF);
                        touch.State         = TouchState.TouchDown;
                        touch.Type          = (TouchType)((z & 0xC000) > 0 ? 0 : 1);
                        touch.Mode          = (StylusMode)((z & 0x4000) > 0 ? 1 : 0);
                        touch.Hover         = (z & 0x2000) > 0 ? true : false;
                        touch.SyncId        = this.frameCount;
                        touch.Debug1        = status;
                        touch.Debug2        = statusExt;
                        touch.Tick          = this.touchTick;

                        this.touches.Add(touchId, touch);

                        if (this.EnableTouchData)
                        {
                            var t = touch.Clone();
                            frame.Add(t);
                            this.selbeVioTouchObservable.OnNext(t);
                        }
                    }
                }
                else
                {
                    // An inactive slot is only acted on if the id was being tracked; otherwise it
                    // is ignored. The touch is zeroed and marked up.
                    if (this.touches.TryGetValue(touchId, out var touch))
                    {
                        touch.X             = 0;
                        touch.Y             = 0;
                        touch.Width         = 0;
                        touch.Height        = 0;
                        touch.State         = TouchState.TouchUp;
                        touch.Type          = (TouchType)((z & 0xC000) > 0 ? 0 : 1);
                        touch.Mode          = (StylusMode)((z & 0x4000) > 0 ? 1 : 0);
                        touch.Hover         = (z & 0x2000) > 0 ? true : false;
                        touch.SyncId        = this.frameCount;
                        touch.Debug1        = status;
                        touch.Debug2        = statusExt;
                        touch.Tick          = this.touchTick;
                        
                        touch.RawWidth      = 0;
                        touch.RawX          = 0;
                        touch.RawY          = 0;

                        // The shape is removed first, while its touch is still tracked, and its up
                        // event is published before the touch's.
                        this.RemoveShape(touchId);
                        this.touches.Remove(touchId);

                        if (this.EnableTouchData)
                        {
                            var t = touch.Clone();
                            frame.Add(t);
                            this.selbeVioTouchObservable.OnNext(t);
                        }
                    }
                }
            }

            // Read after the ten slots and logged as the two debug columns.
            var data1 = reader.ReadByte();
            var data2 = reader.ReadByte();

            // A frame is published only when at least one touch changed in this report.
            if (this.EnableTouchData && frame.Count > 0)
            {
                this.selbeVioTouchFrameObservable.OnNext(frame);
            }

            if (this.LogOn)
            {
                this.positionLog?.Write($",{data1},{data2},{this.frameCount}"); // 2 LIDs
                // The log line is ended only on a report whose last byte is 0. Reports for higher
                // id groups add their columns to the line that is still open.
                if (pcount == 0)
                {
                    ///
                    /// we have written the last packet out, so end the line we are currently writing.
                    ///
                    this.positionLog?.WriteLine();
                }
            }

            return true;
        }
    }
}
