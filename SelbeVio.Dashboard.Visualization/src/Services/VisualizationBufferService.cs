/*
 * Buffers live device reports (angles, LED deltas, shapes, touches and BIT data) in a list sorted
 * by sync id, and replays any buffered frame to views through one subject per report type. The
 * constructor watches the monitor's Device property. Each new device clears deviceDisposables and
 * subscribes again to sensor positions, device-model properties and the live report streams. Live
 * handlers store each report with saveData and forward it while Paused is false. While paused,
 * CurrentIndex changes drive goToIndex, which publishes the stored frame. SetPlaybackMode moves
 * Mode between live, buffer, file and playback modes, saving and restoring the device model and
 * data through temp JSON files in the Logs folder. When logging stops, OnLogOnChanged merges the
 * CSV logs by tick into chunked JSON files inside a new log folder and moves the raw logs there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using System.Reactive;
using ReactiveUI;
using System.IO;
using System.Windows;
using Splat;
using System.Reactive.Linq;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Events;
using SelbeVio.Models;
using System.Text.RegularExpressions;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Visualization.Helpers.LogFileParser;

namespace SelbeVio.Dashboard.Visualization.Services {
    /// <summary>
    /// A ReactiveObject, so every property set through RaiseAndSetIfChanged raises change
    /// notifications that the constructor's own WhenAnyValue subscriptions also react to. Disposal
    /// goes through two CompositeDisposable groups: one for the object's lifetime and one for the
    /// current device.
    /// </summary>
    public class VisualizationBufferService:ReactiveObject, IDisposable {

        /// <summary>
        /// Keyed by sync id in ascending order, so CurrentIndex is a position in this order and not
        /// a key. Live reports insert uint sync ids. Lists loaded from file may hold keys above
        /// 65535 once the rollover offset of the log conversion has been added. LoadData and
        /// ReloadPreviousDeviceData replace the whole list instead of changing it.
        /// </summary>
        private SortedList<ulong, VisualizationData> Data { get; set; }

        /// <summary>
        /// Each public observable exposes its subject directly. The subject fires for live reports
        /// while not Paused and again when goToIndex replays a stored frame, so subscribers get
        /// both kinds of value through the same stream.
        /// </summary>
        public IObservable<SelbeVioAngle> BufferAngleReportObservable { get { return angleSubject; } }
        private Subject<SelbeVioAngle> angleSubject;

        public IObservable<SelbeVioLedDelta> BufferLedDeltaReportObservable { get { return ledDeltaSubject; } }
        private Subject<SelbeVioLedDelta> ledDeltaSubject;

        public IObservable<Dictionary<int, SelbeVioShape>> BufferShapeReportObservable { get { return shapeSubject; } }
        private Subject<Dictionary<int, SelbeVioShape>> shapeSubject;

        public IObservable<Dictionary<int, SelbeVioTouch>> BufferTouchReportObservable { get { return touchFrameSubject; } }
        private Subject<Dictionary<int, SelbeVioTouch>> touchFrameSubject;

        /// <summary>
        /// goToIndex pushes null on this and the other per-frame BIT subjects when the shown frame
        /// has no such data, so subscribers must accept null as "nothing for this frame".
        /// </summary>
        public IObservable<BITOpticalRangeData> BITOpticalRangeVBufferObservable { get { return bitOpticalRangeVBufferSubject; } }
        private Subject<BITOpticalRangeData> bitOpticalRangeVBufferSubject;

        public IObservable<BITLEDScoreData> BITLEDScoreVBufferObservable { get { return bitLEDScoreVBufferSubject; } }
        private Subject<BITLEDScoreData> bitLEDScoreVBufferSubject;

        public IObservable<BITSensorScoreData> BITSensorScoreVBufferObservable { get { return bitSensorScoreVBufferSubject; } }
        private Subject<BITSensorScoreData> bitSensorScoreVBufferSubject;

        public IObservable<BITSensorLinearityData> BITSensorLinearityVBufferObservable { get { return bitSensorLinearityVBufferSubject; } }
        private Subject<BITSensorLinearityData> bitSensorLinearityVBufferSubject;

        public IObservable<BITLEDStuckOnData> BITLEDStuckOnVBufferObservable { get { return bitLEDStuckOnVBufferSubject; } }
        private Subject<BITLEDStuckOnData> bitLEDStuckOnVBufferSubject;

        public IObservable<BITSensorNoiseData> BITSensorNoiseVBufferObservable { get { return bitSensorNoiseVBufferSubject; } }
        private Subject<BITSensorNoiseData> bitSensorNoiseVBufferSubject;

        public IObservable<BITExceptionData> BITExceptionVBufferObservable { get { return bitExceptionVBufferSubject; } }
        private Subject<BITExceptionData> bitExceptionVBufferSubject;

        public IObservable<BITCRCData> BITCRCVBufferObservable { get { return bitCRCVBufferSubject; } }
        private Subject<BITCRCData> bitCRCVBufferSubject;

        /// <summary>
        /// The three summary subjects are fed only by live reports. Summaries are never written to
        /// Data, so stepping through the buffer never replays them.
        /// </summary>
        public IObservable<CBITSummaryReport> CBITSummaryObservable { get { return cbitSummarySubject; } }
        private Subject<CBITSummaryReport> cbitSummarySubject;

        public IObservable<PBITSummaryReport> PBITSummaryObservable { get { return pbitSummarySubject; } }
        private Subject<PBITSummaryReport> pbitSummarySubject;

        public IObservable<IBITSummaryReport> IBITSummaryObservable { get { return ibitSummarySubject; } }
        private Subject<IBITSummaryReport> ibitSummarySubject;

        /// <summary>
        /// Starts true, so no live report is buffered until SetPlaybackMode (FollowLog,
        /// AnglePlayback or LEDPlayback) or the start of logging sets it to false.
        /// </summary>
        public bool Paused {
            get { return paused; }
            set {
                this.RaiseAndSetIfChanged(ref paused, value);
            }
        }
        private bool paused = true;

        /// <summary>
        /// The constructor maps every change of Mode onto DeviceModel.PauseModel. FollowLog and
        /// Live unpause the model, and every other mode pauses it, which stops the device-model
        /// subscriptions from overwriting a loaded or replayed model.
        /// </summary>
        public PlayMode Mode {
            get { return mode; }
            set {
                this.RaiseAndSetIfChanged(ref mode, value);
            }
        }
        private PlayMode mode;

        /// <summary>
        /// SetPlaybackMode assigns this from Mode just before it replaces Mode. A move from Buffer
        /// to FollowLog reads it to decide whether to clear the buffer.
        /// </summary>
        public PlayMode PreviousMode {
            get { return previousMode; }
            set {
                this.RaiseAndSetIfChanged(ref previousMode, value);
            }
        }
        private PlayMode previousMode;

        /// <summary>
        /// Recorded when AnglePlayback or LEDPlayback is entered from FollowLog, Buffer or File.
        /// </summary>
        public PlayMode PrePlaybackMode {
            get { return prePlaybackMode; }
            set {
                this.RaiseAndSetIfChanged(ref prePlaybackMode, value);
            }
        }
        private PlayMode prePlaybackMode;

        /// <summary>
        /// Replaced as a whole by LoadData and ReloadPreviousDeviceModel. The device subscriptions
        /// always write into whichever instance is current when they fire.
        /// </summary>
        public VisualizationDeviceModel DeviceModel {
            get { return deviceModel; }
            set {
                this.RaiseAndSetIfChanged(ref deviceModel, value);
            }
        }
        private VisualizationDeviceModel deviceModel;



        /// <summary>
        /// -1 marks "no frame". Once the CurrentIndex subscription in the constructor is active,
        /// every assignment passes through its clamp and then goToIndex.
        /// </summary>
        public int CurrentIndex {
            get { return currentIndex; }
            set {
                this.RaiseAndSetIfChanged(ref currentIndex, value);
            }
        }
        private int currentIndex = -1;

        /// <summary>
        /// Clamped to the range customMin..customMax (10..100) by a constructor subscription. For
        /// example, setting 5 becomes 10 and setting 250 becomes 100.
        /// </summary>
        public int CustomBack {
            get { return customBack; }
            set {
                this.RaiseAndSetIfChanged(ref customBack, value);
            }
        }
        private int customBack = 10;

        public int One {
            get { return one; }
            set {
                this.RaiseAndSetIfChanged(ref one, value);
            }
        }
        private int one = 1;

        public int CustomForward {
            get { return customForward; }
            set {
                this.RaiseAndSetIfChanged(ref customForward, value);
            }
        }
        private int customForward = 10;

        /// <summary>
        /// Written by saveData for every live report and by goToIndex for every replayed frame.
        /// During capture it holds the sync id of the most recent report, which SetToLastIndex uses
        /// to find the newest position.
        /// </summary>
        public ulong CurrentKey {
            get { return currentKey; }
            set {
                this.RaiseAndSetIfChanged(ref currentKey, value);
            }
        }
        private ulong currentKey;

        /// <summary>
        /// Set to true after LoadData or ReloadPreviousDeviceModel has tried to install a device
        /// model. Neither method sets it back to false.
        /// </summary>
        public bool DeviceModelChanged {
            get { return deviceModelChanged; }
            set {
                this.RaiseAndSetIfChanged(ref deviceModelChanged, value);
            }
        }
        private bool deviceModelChanged;

        public bool ConnectedDeviceMatchesDeviceModel {
            get { return connectedDeviceMatchesDeviceModel; }
            private set {
                this.RaiseAndSetIfChanged(ref connectedDeviceMatchesDeviceModel, value);
            }
        }
        private bool connectedDeviceMatchesDeviceModel;

        public DebugLedMode PreviousDebugLedMode {
            get { return previousDebugLedMode; }
            set {
                this.RaiseAndSetIfChanged(ref previousDebugLedMode, value);
            }
        }
        private DebugLedMode previousDebugLedMode;

        /// <summary>
        /// Captured from DeviceModel.DebugLedMode when SetPlaybackMode moves from FollowLog to
        /// Buffer.
        /// </summary>
        public DebugLedMode PreviousLiveDebugLedMode {
            get { return previousLiveDebugLedMode; }
            set {
                this.RaiseAndSetIfChanged(ref previousLiveDebugLedMode, value);
            }
        }
        private DebugLedMode previousLiveDebugLedMode;

        /// <summary>
        /// ResetBlobCount zeroes the counts in place, SaveBlobCountData writes the list to
        /// BlobCount.json, and Dispose clears the list and sets it to null.
        /// </summary>
        public ReactiveList<SensorBlobDiagnosticsModel> SensorBlobCounts {
            get { return sensorBlobCounts; }
            set {
                this.RaiseAndSetIfChanged(ref sensorBlobCounts, value);
            }
        }
        private ReactiveList<SensorBlobDiagnosticsModel> sensorBlobCounts = new ReactiveList<SensorBlobDiagnosticsModel>();

        /// <summary>
        /// When true, starting a log resets the blob counters, and stopping a log writes
        /// BlobCount.json, which is then moved into the log folder with the other files.
        /// </summary>
        public bool SaveBlobCountWhenLogging {
            get { return saveBlobCountWhenLogging; }
            set {
                this.RaiseAndSetIfChanged(ref saveBlobCountWhenLogging, value);
            }
        }
        private bool saveBlobCountWhenLogging = true;

        private readonly IReactiveDeviceMonitor monitor;
        private readonly DashboardSettings dashboardSettings;
        /// <summary>
        /// disposables holds everything tied to the object's lifetime (subjects, locks, constructor
        /// subscriptions). deviceDisposables holds the subscriptions to the current device and is
        /// cleared on every device change.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        private CompositeDisposable deviceDisposables = new CompositeDisposable();

        /// <summary>
        /// Passes null, so the monitor is resolved from the Splat locator.
        /// </summary>
        public VisualizationBufferService() : this(null) {
        }
        
        public VisualizationBufferService(IReactiveDeviceMonitor selection) {
            // A null argument falls back to the IReactiveDeviceMonitor registered in the Splat
            // locator. The settings object always comes from the locator.
            monitor = selection ?? Locator.Current.GetService<IReactiveDeviceMonitor>();
            dashboardSettings = Locator.Current.GetService<DashboardSettings>();
            Data = new SortedList<ulong, VisualizationData>();
            // Every temp and log file this class reads or writes lives in this Logs folder under
            // the application directory.
            logDirectory = Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");

            // Must run before the subscriptions below. WhenAnyValue emits the current value at
            // once, so handlers such as goToIndex can call OnNext during construction.
            CreateSubjects();

            // Created before the Mode subscription, because that subscription fires right away and
            // writes DeviceModel.PauseModel.
            DeviceModel = new VisualizationDeviceModel();
            // Device Observables
            monitor.WhenAnyValue(d => d.Device)
                   .Subscribe(d => {
                       // Clear disposes every subscription made for the previous device and leaves
                       // the collection reusable, so reports from a replaced device stop reaching
                       // this buffer.
                       deviceDisposables.Clear();
                       if(d != null) {
                           // With Rx SkipWhile, positions are dropped only while PauseModel is
                           // true at the start. After one emission passes, later ones pass even if
                           // the model is paused again.
                           d.SensorPositionsObservable
                               .SkipWhile(_ => DeviceModel.PauseModel)
                               .Subscribe(s => {
                                   // Cleared first. It is set to true again only once the
                                   // dictionary has been rebuilt for a live model.
                                   DeviceModel.SensorsNeedsUpdating = false;
                                   if(s != null) {
                                       DeviceModel.NumSensors = 0;
                                       DeviceModel.SensorDictionary = new Dictionary<int, Point>();
                                       // Only used entries are counted, and each keeps its
                                       // original index as the key. For example, flags true,
                                       // false, true, true give NumSensors 3 and keys 0, 2 and 3.
                                       for(int i = 0; i < s.Count; i++) {
                                           if(s[i].UsedFlag) {
                                               DeviceModel.NumSensors++;
                                               DeviceModel.SensorDictionary.Add(i, s[i].SensorPosition);
                                           }
                                       }
                                       if(monitor.StrobeDirection == StrobeOrientation.CounterClockwise) {
                                           DeviceModel.SensorOrderCounterClockwise = true;
                                       }
                                       else {
                                           DeviceModel.SensorOrderCounterClockwise = false;
                                       }

                                       // A model loaded from a file has its positions rewritten
                                       // here, but it is not flagged for a sensor update.
                                       if(!DeviceModel.FromFile) {
                                           DeviceModel.SensorsNeedsUpdating = true;
                                       }
                                   }
                               })
                               .DisposeWith(deviceDisposables);

                           // SkipWhile stops filtering after the first value passes, so the
                           // handler tests PauseModel again before it replaces the stored blobs.
                           d.BELDAZAAngleObservable
                               .SkipWhile(_ => DeviceModel.PauseModel)
                               .Subscribe(beldazaBlobs => {
                                   if(beldazaBlobs != null && !DeviceModel.PauseModel) {
                                       DeviceModel.BELDAZABlobs = new SelbeVioAngleJsonObject(beldazaBlobs);
                                   }
                               })
                               .DisposeWith(deviceDisposables);

                           // Both helpers register into deviceDisposables, so they are torn down
                           // together with the two subscriptions above on the next device change.
                           CreateDeviceModelObservables(monitor);
                           CreateLiveObservables(monitor);
                       }
                   })
                   .DisposeWith(disposables);

            // Skip(1) drops the value WhenAnyValue emits on subscribe, so OnLogOnChanged runs only
            // on later changes of LogOn.
            this.monitor.WhenAnyValue(x => x.LogOn)
                .Skip(1)
                .Subscribe(OnLogOnChanged).DisposeWith(disposables);

            this.WhenAnyValue(x => x.Mode)
                .Subscribe(x => {
                    if(x == PlayMode.FollowLog || x == PlayMode.Live) {
                        DeviceModel.PauseModel = false;
                    }
                    else {
                        DeviceModel.PauseModel = true;
                    }
                }).DisposeWith(disposables);

            // The SkipWhile holds index changes back only until the first one that arrives while
            // Paused, not reentrant and with a non-empty Data. After that, every later change
            // passes. A null Data makes the lifted comparison false, so it does not block.
            this.WhenAnyValue(x => x.CurrentIndex).SkipWhile(_ => !Paused || ProcessCurrentIndex || Data?.Count < 1)
                .Subscribe(x => {
                    try {
                        // Assigning CurrentIndex inside this handler raises the property again and
                        // reenters the handler synchronously. The flag is set around the clamp and
                        // the goToIndex call so the reentry can be seen.
                        ProcessCurrentIndex = true;
                        // Clamp rule: any value of 0 or below shows the first frame. A value past
                        // the end moves to the newest frame through SetToLastIndex. For example,
                        // with 50 entries, 75 goes to the position of CurrentKey.
                        if(x <= 0) {
                            CurrentIndex = 0;
                        }
                        else if(x > Data.Count() - 1) {
                            SetToLastIndex();
                        }
                        goToIndex(CurrentIndex);
                    }
                    finally {
                        ProcessCurrentIndex = false;
                    }
                }).DisposeWith(disposables);



            // Keeps the forward step inside customMin..customMax by writing the bound back, which
            // raises the property once more with a value that needs no change.
            this.WhenAnyValue(x => x.CustomForward)
                .Subscribe(x => {
                    if(x < this.customMin) {
                        this.CustomForward = customMin;
                    }
                    else if(x > this.customMax) {
                        this.CustomForward = customMax;
                    }
                }).DisposeWith(disposables);

            this.WhenAnyValue(x => x.CustomBack)
                .Subscribe(x => {
                    if(x < this.customMin) {
                        this.CustomBack = customMin;
                    }
                    else if(x > this.customMax) {
                        this.CustomBack = customMax;
                    }
                }).DisposeWith(disposables);

            // shapesDictionary holds the shapes that are currently active across shape reports.
            // The two locks join disposables so Dispose releases them.
            this.shapesDictionary = new Dictionary<int, SelbeVioShape>();
            updateLock = new ReaderWriterLockSlim().DisposeWith(disposables);
            shapeUpdateLock = new ReaderWriterLockSlim().DisposeWith(disposables);
        }

        /// <summary>
        /// Runs on the thread pool. Any existing file is deleted before the write, and saveTemp
        /// chooses TempLogData.json over LogData.json. The method completes only when the JSON
        /// write has finished.
        /// </summary>
        public async Task<Unit> SaveData(bool saveTemp = false) {
            await Task.Run(async () => {
                string fileLocation = string.Empty;
                if(saveTemp) {
                    fileLocation = Path.Combine(logDirectory, "TempLogData.json");
                }
                else {
                    fileLocation = Path.Combine(logDirectory, "LogData.json");
                }
                if(File.Exists(fileLocation)) {
                    File.Delete(fileLocation);
                }

                // Outside Live mode, Paused is set to true, so the live handlers' !Paused checks
                // refuse new reports while the list is being written.
                if(Mode != PlayMode.Live) {
                    Paused = true;
                }

                await JsonHelper.WriteToFileAsync(fileLocation, Data);
            });
            return Unit.Default;
        }

        /// <summary>
        /// If the CurrentIndex subscription is already active, the -1 is clamped to 0 and goToIndex
        /// does nothing on the empty list, so CurrentIndex can end up at 0.
        /// </summary>
        public void ClearData() {
            Data.Clear();
            CurrentIndex = -1;
        }

        /// <summary>
        /// saveMode 2 writes TempDeviceModel.json (before playback from Buffer or File), 1 writes
        /// TempLiveDeviceModel.json, and any other value writes DeviceModel.json (at log start).
        /// ReloadPreviousDeviceModel reads the two temp names back.
        /// </summary>
        public async Task<Unit> SaveDeviceModel(byte saveMode = 0) {
            return await Task.Run(async () => {
                string fileLocation = string.Empty;
                if(saveMode == 2) {
                    fileLocation = Path.Combine(logDirectory, "TempDeviceModel.json");
                }
                else if(saveMode == 1) {
                    fileLocation = Path.Combine(logDirectory, "TempLiveDeviceModel.json");
                }
                else {
                    fileLocation = Path.Combine(logDirectory, "DeviceModel.json");
                }

                if(File.Exists(fileLocation)) {
                    File.Delete(fileLocation);
                }

                await JsonHelper.WriteToFileAsync(fileLocation, DeviceModel);

                return Unit.Default;
            });
        }

        /// <summary>
        /// Loads a device model and a data list from one folder. It returns false for an empty path
        /// or when the saved model's DeviceName differs from the current one, and true otherwise,
        /// even if a read did not succeed.
        /// </summary>
        public Task<bool> LoadData(FilePath logDirectory) {
            return Task.Run(() => {
                if(string.IsNullOrEmpty(logDirectory.Path)) {
                    return false;
                }

                // Both names are full paths that may contain wildcards. The loop replaces each
                // with the last file in the folder whose full path matches, for example
                // "dir\run_DeviceModel.json" for "dir\*DeviceModel.json".
                string deviceModelFile = Path.Combine(logDirectory.Path, "*DeviceModel.json");
                string logDataFile = Path.Combine(logDirectory.Path, logDirectory.FileName);

                foreach(string file in Directory.GetFiles(logDirectory.Path)) {
                    if(Regex.IsMatch(file, WildCardToRegular(deviceModelFile))) {
                        deviceModelFile = file;
                    }
                    if(Regex.IsMatch(file, WildCardToRegular(logDataFile))) {
                        logDataFile = file;
                    }
                }

                // If no file matched, the name still holds its wildcard pattern, File.Exists is
                // false, the model step is skipped, and the method goes on to the data read.
                if(File.Exists(logDataFile) && File.Exists(deviceModelFile)) {
                    // The blocking Result read runs inside Task.Run, so the caller's thread does
                    // not wait on it. The using statement disposes the finished Task.
                    using(var task = JsonHelper.ReadFromFileAsync<VisualizationDeviceModel>(deviceModelFile)) {
                        var result = task.Result;
                        if(result.Successful) {
                            // The loaded model is marked as coming from a file before it is
                            // installed, so live sensor positions will not flag it for updating.
                            task.Result.Data.FromFile = true;
                            task.Result.Data.SensorsNeedsUpdating = false;
                            if(DeviceModel.DeviceName == task.Result.Data.DeviceName) {
                                this.DeviceModel = task.Result.Data;
                                // When the saved blob list holds exactly twice NumSensors entries,
                                // the first half is removed. For example, 4 sensors and 8 entries
                                // keep entries 4 to 7.
                                if( DeviceModel?.BELDAZABlobs?.Sensors != null && 
                                    DeviceModel.BELDAZABlobs.Sensors.Count == DeviceModel.NumSensors * 2) {
                                    DeviceModel.BELDAZABlobs.Sensors.RemoveRange(0, DeviceModel.NumSensors);
                                }

                            }
                            else {
                                return false;
                            }
                        }
                    }
                }
                // Set even when no model file was found, so views rebuild from whichever model is
                // current.
                this.DeviceModelChanged = true;
                this.DeviceModel.SensorsNeedsUpdating = true;

                using(var task = JsonHelper.ReadFromFileAsync<SortedList<ulong, VisualizationData>>(logDataFile)) {
                    if(task.Result.Successful) {
                        this.Data = task.Result.Data;
                    }
                }
                // If the CurrentIndex subscription is active and Paused is true, this shows the
                // first loaded frame.
                this.CurrentIndex = 0;
                return true;
            });
        }

        /// <summary>
        /// A relative move. Range checks are left to the CurrentIndex subscription. For example,
        /// from 5 with i = -10 the value becomes -5, and the subscription clamps it to 0.
        /// </summary>
        public void ChangeDisplayFrameIndex(int i) {
            if(this.Data.Count > 0) {
                this.CurrentIndex += i;
            }
            else {
                this.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Positions at CurrentKey, the key saveData or goToIndex wrote last. SortedList.IndexOfKey
        /// gives -1 for a key that is absent. The catch falls back to the last position, and an
        /// empty list gives 0.
        /// </summary>
        public void SetToLastIndex() {
            if(this.Data.Count > 0) {
                try {
                    this.CurrentIndex = this.Data.IndexOfKey(this.CurrentKey);
                }
                catch {
                    this.CurrentIndex = this.Data.Count() - 1;
                }
            }
            else {
                this.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// A new list holding a copy of the keys in ascending order. Later changes to Data do not
        /// affect it.
        /// </summary>
        public ReactiveList<ulong> GetSyncIdList() {
            ReactiveList<ulong> list = new ReactiveList<ulong>();
            for(int i = 0; i < this.Data.Keys.Count; i++) {
                list.Add(this.Data.Keys[i]);
            }
            return list;
        }

        /// <summary>
        /// Builds one AngleData per frame that has angle sensors. Frames without them are left out.
        /// Each sensor gets 10 default BlobData slots, and stored blobs fill them by position. A
        /// sensor whose Blobs list is null is not added, although later sensors keep their own
        /// index k.
        /// </summary>
        public ReactiveList<AngleData> GetAngleInjectioData() {
            ReactiveList<AngleData> injectionDataList = new ReactiveList<AngleData>();

            ulong key = 0;

            for(int j = 0; j < this.Data.Keys.Count; j++) {
                key = this.Data.Keys[j];
                AngleData data = new AngleData(key, true);

                if(this.Data?[key]?.Angles?.Sensors != null) {
                    for(int k = 0; k < this.Data[key].Angles.Sensors.Count; k++) {
                        SensorAngleData sensorData = new SensorAngleData(k);
                        for(int x = 0; x < 10; x++) {
                            sensorData.Blobs.Add(new BlobData());
                        }

                        if(this.Data?[key]?.Angles?.Sensors?[k]?.Blobs != null) {
                            for(int i = 0; i < this.Data[key].Angles.Sensors[k].Blobs.Count; i++) {
                                // When the valid flag is false, bit 0x4000 of the angle is
                                // flipped. For example, 0x0123 becomes 0x4123, while valid angles
                                // pass unchanged. The exit angle below follows the same rule.
                                short entryAngle = !this.Data[key].Angles.Sensors[k].Blobs[i].EntryValid ? (short)(this.Data[key].Angles.Sensors[k].Blobs[i].EntryAngle ^ (short)0x4000) : this.Data[key].Angles.Sensors[k].Blobs[i].EntryAngle;
                                short exitAngle = !this.Data[key].Angles.Sensors[k].Blobs[i].ExitValid ? (short)(this.Data[key].Angles.Sensors[k].Blobs[i].ExitAngle ^ (short)0x4000) : this.Data[key].Angles.Sensors[k].Blobs[i].ExitAngle;

                                sensorData.Blobs[i].EntryAngle = entryAngle;
                                sensorData.Blobs[i].ExitAngle = exitAngle;
                                sensorData.Blobs[i].BlobWidth = this.Data[key].Angles.Sensors[k].Blobs[i].BlobWidth;
                                sensorData.Blobs[i].Transparency = this.Data[key].Angles.Sensors[k].Blobs[i].Transparency;
                            }
                            data.Sensors.Add(sensorData);
                        }
                    }
                    injectionDataList.Add(data);
                }
            }
            return injectionDataList;
        }

        /// <summary>
        /// Builds one LedData per frame with at least one LED delta, tagged with DebugLedMode.Num.
        /// Sensor ids are cast to byte. A sensor whose delta list is null is skipped, and frames
        /// with no deltas are left out.
        /// </summary>
        public ReactiveList<LedData> GetLEDInjectioData() {
            ReactiveList<LedData> injectionDataList = new ReactiveList<LedData>();

            ulong key = 0;

            for(int i = 0; i < this.Data.Keys.Count; i++) {
                    key = this.Data.Keys[i];
                    LedData data = new LedData(key, DebugLedMode.Num);
                    if(this.Data?[key]?.LedDelta != null) {
                        if(this.Data?[key]?.LedDelta.Count > 0) {
                            foreach(var pair in this.Data[key].LedDelta) {
                                SensorLEDValues ledData = new SensorLEDValues((byte)pair.Key);
                                if(pair.Value.LedDelta != null) {
                                    for(int k = 0; k < pair.Value.LedDelta.Count; k++) {
                                        ledData.LEDs.Add(pair.Value.LedDelta[k]);
                                    }
                                    data.Sensors.Add(ledData);
                                }
                            }

                            injectionDataList.Add(data);
                        }
                    }
            }
            return injectionDataList;
        }

        /// <summary>
        /// A transition table: the outer switch picks the target mode and the inner switch looks at
        /// the current Mode. A return of false leaves Mode and PreviousMode unchanged. On success,
        /// both are updated at the end.
        /// </summary>
        public async Task<bool> SetPlaybackMode(PlayMode playbackMode) {
            return await Task.Run(async () => {
                switch(playbackMode) {
                    // Going back to following the log drops file or replay data that cannot
                    // continue live. It restores the live device model saved in
                    // TempLiveDeviceModel.json, and ReloadPreviousDeviceModel still sees the old
                    // Mode at that point.
                    case PlayMode.FollowLog: {
                            switch(this.Mode) {
                                case PlayMode.File: {
                                        ClearData();
                                        await ReloadPreviousDeviceModel(true);
                                        break;
                                    }
                                case PlayMode.Buffer: {
                                        await ReloadPreviousDeviceModel(true);
                                        // clear data when transitioning to following log from playback
                                        // becasue replay data will not generate angle keyframes
                                        if(this.PreviousMode == PlayMode.AnglePlayback || this.PreviousMode == PlayMode.LEDPlayback) {
                                            ClearData();
                                        }
                                        break;
                                    }
                                case PlayMode.AnglePlayback:
                                case PlayMode.LEDPlayback:
                                case PlayMode.PlaybackPaused: {
                                        ClearData();
                                        break;
                                    }
                                default: break;
                            }

                            // Runs after the reloads, which read the temp files first. The files
                            // are removed only once they have been used.
                            DeleteTempFiles();
                            this.Paused = false;
                            break;
                        }
                    // The buffer view cannot be entered from File or None. From a playback mode,
                    // it restores the model and data that existed before playback. From FollowLog,
                    // it only records the live LED mode. Any other current mode just pauses.
                    case PlayMode.Buffer: {
                            switch(this.Mode) {
                                case PlayMode.File:
                                case PlayMode.None:
                                    return false;
                                case PlayMode.AnglePlayback:
                                case PlayMode.LEDPlayback:
                                case PlayMode.PlaybackPaused:
                                    await ReloadPreviousDeviceModel();
                                    await ReloadPreviousDeviceData();
                                    break;
                                case PlayMode.FollowLog:
                                    PreviousLiveDebugLedMode = DeviceModel.DebugLedMode;
                                    break;
                            }

                            // Pausing first lets the following SetToLastIndex reach the
                            // CurrentIndex subscription, which shows the newest frame.
                            this.Paused = true;
                            SetToLastIndex();
                            break;
                        }
                    // From a playback mode, the pre-playback model and data are restored as for
                    // Buffer. From any other mode, the view only pauses.
                    case PlayMode.File: {
                            switch(Mode) {
                                case PlayMode.AnglePlayback:
                                case PlayMode.LEDPlayback:
                                case PlayMode.PlaybackPaused:
                                    await ReloadPreviousDeviceModel();
                                    await ReloadPreviousDeviceData();
                                    break;
                                default:
                                    break;
                            }
                            this.Paused = true;
                            break;
                        }
                    // From Buffer or File, the current model is written to TempDeviceModel.json so
                    // that a later move to Buffer or File can restore it. From FollowLog, only the
                    // previous mode is recorded.
                    case PlayMode.AnglePlayback: {
                            switch(this.Mode) {
                                case PlayMode.None:
                                    return false;
                                case PlayMode.FollowLog:
                                    PrePlaybackMode = this.Mode;
                                    break;
                                case PlayMode.Buffer:
                                case PlayMode.File:
                                    await SaveDeviceModel(2);
                                    PrePlaybackMode = this.Mode;
                                    break;
                                default:
                                    break;
                            }
                            this.Paused = false;
                            break;
                        }
                    case PlayMode.LEDPlayback: {
                            switch(this.Mode) {
                                case PlayMode.None:
                                    return false;
                                case PlayMode.FollowLog:
                                    PrePlaybackMode = this.Mode;
                                    break;
                                case PlayMode.Buffer:
                                case PlayMode.File:
                                    await SaveDeviceModel(2);
                                    PrePlaybackMode = this.Mode;
                                    break;
                                default:
                                    break;
                            }
                            this.Paused = false;
                            break;
                        }
                    // Accepted only when the current mode is not None, FollowLog, Buffer or File,
                    // for example during angle or LED playback. It then only pauses.
                    case PlayMode.PlaybackPaused: {
                            switch(this.Mode) {
                                case PlayMode.None:
                                case PlayMode.FollowLog:
                                case PlayMode.Buffer:
                                case PlayMode.File:
                                    return false;
                                default: {
                                        this.Paused = true;
                                        break;
                                    }
                            }
                            break;
                        }

                    // All other targets (None) pause and empty the buffer.
                    default: {
                            this.Paused = true;
                            ClearData();
                            break;
                        }
                }
                // PreviousMode must be read from Mode before Mode is overwritten, or both would
                // hold the new mode.
                this.PreviousMode = this.Mode;
                this.Mode = playbackMode;
                return true;
            });
        }

        /// <summary>
        /// Returns the key's position in sync-id order, or -1 when the key is not in the buffer.
        /// </summary>
        public int GetIndexOfKey(ulong key) {
            int index = -1;
            if(this.Data.ContainsKey(key)) {
                index = this.Data.IndexOfKey(key);
            }
            return index;
        }

        /// <summary>
        /// Reads the debug LED state from the device. A failed result or any exception leaves
        /// everything unchanged. On success, the monitor always takes the mode, but a model loaded
        /// from a file keeps its recorded mode.
        /// </summary>
        public async Task UpdateDebugLedMode() {
            try {
                var result = await monitor.Device.ReadToggleDebugLEDAsync();
                if(result.Failed) {
                    return;
                }

                monitor.DebugLed.Mode = result.Data.Mode;

                if(!DeviceModel.FromFile) {
                    DeviceModel.DebugLedMode = result.Data.Mode;
                }
            }
            catch(Exception) {
                return;
            }
        }

        /// <summary>
        /// Resets the device's rolling counter first, then zeroes each local count in place. The
        /// sensor and blob entries themselves stay in the list.
        /// </summary>
        public void ResetBlobCount() {
            this.monitor.Device.ResetRollingBlobCounter();

            for(int i = 0; i < SensorBlobCounts.Count; i++) {
                for(int j = 0; j < SensorBlobCounts[i].BlobCounts.Count; j++) {
                    SensorBlobCounts[i].BlobCounts[j].Count = 0;
                }
            }
        }

        /// <summary>
        /// Runs on the thread pool. It replaces BlobCount.json in the Logs folder with the current
        /// counts.
        /// </summary>
        public async Task<Unit> SaveBlobCountData() {
            return await Task.Run(async () => {
                string fileLocation = string.Empty;

                fileLocation = Path.Combine(logDirectory, "BlobCount.json");

                if(File.Exists(fileLocation)) {
                    File.Delete(fileLocation);
                }

                await JsonHelper.WriteToFileAsync(fileLocation, SensorBlobCounts);

                return Unit.Default;
            });
        }

        /// <summary>
        /// Returns key 0 first when it holds exception or CRC data, because those reports are
        /// always stored under key 0. It then adds, in ascending order, every key that holds any of
        /// the six per-frame BIT types.
        /// </summary>
        public List<ulong> getBITDataSyncIds() {
            List<ulong> bitSyncIds = new List<ulong>();
            if((Data.ContainsKey(0) && Data[0].BITException != null)
                || Data.ContainsKey(0) && Data[0].BITCRC != null) {
                bitSyncIds.Add(0);
            }

            bitSyncIds.AddRange(Data.Keys.Where((x)=> {
                return Data[x].BITOpticalRange != null || 
                       Data[x].BITLEDScore != null ||
                       Data[x].BITSensorScore != null ||
                       Data[x].BITSensorLinearity != null ||
                       Data[x].BITLEDStuckOn != null ||
                       Data[x].BITSensorNoise != null;
            }).ToList());

            return bitSyncIds;
        }

        /// <summary>
        /// Every subject joins disposables, so Dispose completes none of them but disposes all of
        /// them together with the object.
        /// </summary>
        private void CreateSubjects(){
            angleSubject = new Subject<SelbeVioAngle>().DisposeWith(disposables);
            ledDeltaSubject = new Subject<SelbeVioLedDelta>().DisposeWith(disposables);
            touchFrameSubject = new Subject<Dictionary<int, SelbeVioTouch>>().DisposeWith(disposables);
            shapeSubject = new Subject<Dictionary<int, SelbeVioShape>>().DisposeWith(disposables);

            bitOpticalRangeVBufferSubject = new Subject<BITOpticalRangeData>().DisposeWith(disposables);
            bitLEDScoreVBufferSubject = new Subject<BITLEDScoreData>().DisposeWith(disposables);
            bitSensorScoreVBufferSubject = new Subject<BITSensorScoreData>().DisposeWith(disposables);
            bitSensorLinearityVBufferSubject = new Subject<BITSensorLinearityData>().DisposeWith(disposables);
            bitLEDStuckOnVBufferSubject = new Subject<BITLEDStuckOnData>().DisposeWith(disposables);
            bitSensorNoiseVBufferSubject = new Subject<BITSensorNoiseData>().DisposeWith(disposables);
            bitExceptionVBufferSubject = new Subject<BITExceptionData>().DisposeWith(disposables);
            bitCRCVBufferSubject = new Subject<BITCRCData>().DisposeWith(disposables);

            cbitSummarySubject = new Subject<CBITSummaryReport>().DisposeWith(disposables);
            pbitSummarySubject = new Subject<PBITSummaryReport>().DisposeWith(disposables);
            ibitSummarySubject = new Subject<IBITSummaryReport>().DisposeWith(disposables);
        }

        /// <summary>
        /// Mirrors the monitor's device and configuration properties into DeviceModel. Each stream
        /// uses the same PauseModel SkipWhile, which holds values back only until the first one
        /// passes.
        /// </summary>
        private void CreateDeviceModelObservables(IReactiveDeviceMonitor monitor) {
            monitor.WhenAnyValue(d => d.Device.Name)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(d => {
                    this.DeviceModel.DeviceName = d;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(d => d.Device.Version)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(d => {
                    this.DeviceModel.DeviceVersion = d;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(h => h.DeviceHeightMM, w => w.DeviceWidthMM)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(observer => {
                    this.DeviceModel.FrameHeightMM = observer.Item1;
                    this.DeviceModel.FrameWidthMM = observer.Item2;
                    // Recomputed from both values whenever either one changes. For example, a
                    // width of 400 and a height of 200 give 2.
                    this.DeviceModel.FrameAspectRatio = DeviceModel.FrameWidthMM / DeviceModel.FrameHeightMM;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(c => c.DeviceConnectionType)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(c => {
                    this.DeviceModel.DeviceConnectionType = c;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(t => t.DeviceConfiguration.TotalLeds)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(t => {
                    this.DeviceModel.TotalNumLeds = t;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(v => v.DeviceConfiguration.TotalLedsVertical)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(v => {
                    this.DeviceModel.TotalVertLeds = v;
                }).DisposeWith(deviceDisposables);
            monitor.WhenAnyValue(o => o.DeviceConfiguration.LedBarOrientation)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(o => {
                    this.DeviceModel.LEDOrientation = o;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(r => r.DeviceConfiguration.Rows)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(r => {
                    this.DeviceModel.Rows = r;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(c => c.DeviceConfiguration.Columns)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(c => {
                    this.DeviceModel.Columns = c;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(t => t.DeviceConfiguration.TotalCameras)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(t => {
                    this.DeviceModel.NumTotalCameras = t;
                }).DisposeWith(deviceDisposables);

            monitor.WhenAnyValue(a => a.DeviceConfiguration.ActiveCameras)
                .SkipWhile(_ => DeviceModel.PauseModel)
                .Subscribe(a => {
                    this.DeviceModel.NumActiveCameras = a;
                }).DisposeWith(deviceDisposables);
        }

        /// <summary>
        /// Each handler queues its work with Task.Run, and the subscription does not wait for it,
        /// so several reports can be in flight at once. The SkipWhile on Paused only drops reports
        /// at the start. After that, each handler's own !Paused check does the gating.
        /// </summary>
        private void CreateLiveObservables(IReactiveDeviceMonitor monitor) {
            // Shape and Blob data observables
            monitor.TouchFrameReportObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => {
                    OnTouchFrameReport(x);
                }).DisposeWith(deviceDisposables);

            monitor.ShapeReportObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => {
                    OnShapeReport(x);
                }).DisposeWith(deviceDisposables);

            monitor.LedDeltaReportObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => {
                    OnLedDeltaReport(x);
                }).DisposeWith(deviceDisposables);

            monitor.AngleReportObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => {
                    OnAngleReport(x);
                }).DisposeWith(deviceDisposables);

            monitor.BITOpticalRangeDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnOpticalRangeReport(x)).DisposeWith(deviceDisposables);

            monitor.BITLEDScoreDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnLEDScoreReport(x)).DisposeWith(deviceDisposables);

            monitor.BITSensorScoreDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnSensorScoreReport(x)).DisposeWith(deviceDisposables);

            monitor.BITSensorLinearityDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnSensorLinearityReport(x)).DisposeWith(deviceDisposables);

            monitor.BITLEDStuckOnDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnLEDStuckOnReport(x)).DisposeWith(deviceDisposables);

            monitor.BITSensorNoiseDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnSensorNoiseReport(x)).DisposeWith(deviceDisposables);

            monitor.BITExceptionDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnExceptionReport(x)).DisposeWith(deviceDisposables);

            monitor.BITCRCDataMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnCRCReport(x)).DisposeWith(deviceDisposables);

            monitor.CBITSummaryMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnCBITSummaryReport(x)).DisposeWith(deviceDisposables);

            monitor.PBITSummaryMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnPBITSummaryReport(x)).DisposeWith(deviceDisposables);

            monitor.IBITSummaryMonitorObservable
                .SkipWhile(_ => Paused)
                .Subscribe(x => OnIBITSummaryReport(x)).DisposeWith(deviceDisposables);
        }

        /// <summary>
        /// Stores a JSON copy of the angle under its sync id cast to uint, then forwards the
        /// original report to the angle subject.
        /// </summary>
        private Task<Unit> OnAngleReport(SelbeVioAngle angle) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)angle.SyncId, (byte)DataGroup.Angle, new SelbeVioAngleJsonObject(angle));
                    angleSubject.OnNext(angle);
                }
                return Unit.Default;
            });
        }

        private Task<Unit> OnLedDeltaReport(SelbeVioLedDelta led) {
            return Task.Run(() => {
                if(!Paused) {
                    // Reports carrying more LED values than the model's TotalNumLeds are neither
                    // stored nor forwarded. For example, with 120 LEDs, a report with 130 values
                    // is dropped.
                    if(led.LedDelta.Count <= this.DeviceModel.TotalNumLeds) {
                        saveData((uint)led.SyncId, (byte)DataGroup.Led, led);
                        ledDeltaSubject.OnNext(led);
                    }
                }

                return Unit.Default;
            });
        }

        /// <summary>
        /// Combines single-shape reports into a full frame of active shapes. Under the shape lock,
        /// it updates shapesDictionary by shape Id and takes a snapshot of clones, so later updates
        /// do not change frames already stored or sent.
        /// </summary>
        private Task<Unit> OnShapeReport(SelbeVioShape shape) {
            return Task.Run(() => {
                if(!Paused) {
                    SelbeVioShape temp = shape.Clone();
                    Dictionary<int, SelbeVioShape> tempD = new Dictionary<int, SelbeVioShape>();
                    try {
                        shapeUpdateLock.EnterWriteLock();
                        if(!shapesDictionary.ContainsKey(temp.Id)) {
                            shapesDictionary.Add(temp.Id, temp);
                        }
                        else {
                            shapesDictionary[temp.Id] = temp;
                        }
                        foreach(var pair in shapesDictionary) {
                            tempD.Add(pair.Key, pair.Value.Clone());
                        }
                        // A shape that ends stays in this frame's snapshot and is then removed.
                        // For example, with shapes 1 and 2 active and shape 2 ceasing, the frame
                        // holds both, and the next frame holds only shape 1.
                        if(temp.State == ShapeState.Cease) {
                            shapesDictionary.Remove(temp.Id);
                        }
                    }
                    finally {
                        shapeUpdateLock.ExitWriteLock();
                    }
                    saveData((uint)temp.SyncId, (byte)DataGroup.Shape, tempD);
                    shapeSubject.OnNext(tempD);
                }

                return Unit.Default;
            });
        }

        /// <summary>
        /// Turns a touch frame into a dictionary keyed by touch Id and stores it under the sync id
        /// of its first touch. Dictionary.Add throws if two touches share an Id, which faults the
        /// queued task.
        /// </summary>
        private Task<Unit> OnTouchFrameReport(SelbeVioTouchFrame selbeVioTouches) {
            return Task.Run(() => {
                if(!Paused) {
                    Dictionary<int, SelbeVioTouch> tempD = new Dictionary<int, SelbeVioTouch>();
                    foreach(SelbeVioTouch t in selbeVioTouches) {
                        tempD.Add(t.Id, t);
                    }

                    saveData((uint)selbeVioTouches.FirstOrDefault().SyncId, (byte)DataGroup.Touches, tempD);
                    touchFrameSubject.OnNext(tempD);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnOpticalRangeReport(BITOpticalRangeData bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)bitData.SyncId, (byte)DataGroup.BITOpticalRange, bitData);
                    bitOpticalRangeVBufferSubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnLEDScoreReport(BITLEDScoreData bitLEDData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)bitLEDData.SyncId, (byte)DataGroup.BITLEDScore, bitLEDData);
                    bitLEDScoreVBufferSubject.OnNext(bitLEDData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnSensorScoreReport(BITSensorScoreData bitSensorData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)bitSensorData.SyncId, (byte)DataGroup.BITSensorScore, bitSensorData);
                    bitSensorScoreVBufferSubject.OnNext(bitSensorData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnSensorLinearityReport(BITSensorLinearityData bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)bitData.SyncId, (byte)DataGroup.BITSensorLinearity, bitData);
                    bitSensorLinearityVBufferSubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnLEDStuckOnReport(BITLEDStuckOnData bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)bitData.SyncId, (byte)DataGroup.BITLEDStuckOn, bitData);
                    bitLEDStuckOnVBufferSubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnSensorNoiseReport(BITSensorNoiseData bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData((uint)bitData.SyncId, (byte)DataGroup.BITSensorNoise, bitData);
                    bitSensorNoiseVBufferSubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        /// <summary>
        /// Exception data is always stored under key 0, not a sync id, so each new report replaces
        /// the previous one there. CRC reports below follow the same rule.
        /// </summary>
        private Task<Unit> OnExceptionReport(BITExceptionData bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData(0, (byte)DataGroup.BITException, bitData);
                    bitExceptionVBufferSubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnCRCReport(BITCRCData bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    saveData(0, (byte)DataGroup.BITCRC, bitData);
                    bitCRCVBufferSubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        /// <summary>
        /// Summary reports are forwarded only and never stored, so replaying the buffer cannot show
        /// them.
        /// </summary>
        private Task<Unit> OnCBITSummaryReport(CBITSummaryReport bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    cbitSummarySubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnPBITSummaryReport(PBITSummaryReport bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    pbitSummarySubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        private Task<Unit> OnIBITSummaryReport(IBITSummaryReport bitData) {
            return Task.Run(() => {
                if(!Paused) {
                    ibitSummarySubject.OnNext(bitData);
                }

                return Unit.Default;
            });
        }

        /// <summary>
        /// Re-keys a whole list in one pass, starting with no previous sync id and no rollover
        /// offset, and replaces the caller's list through ref.
        /// </summary>
        private void RemakeLogDataWithSyncIdKey(ref SortedList<ulong, VisualizationData> tempData) {
            ulong previousSyncId = 0;
            ulong rollOverOffset = 0;
            tempData = RemakeLogDataWithSyncIdKeyReturnNewSortedList(tempData, ref previousSyncId, ref rollOverOffset);
        }

        /// <summary>
        /// Re-keys entries built by the log parsers from their original keys to sync ids.
        /// previousSyncId and rollOverOffset are passed by ref so OnLogOnChanged can carry them
        /// from one chunk to the next.
        /// </summary>
        private SortedList<ulong, VisualizationData> RemakeLogDataWithSyncIdKeyReturnNewSortedList(SortedList<ulong, VisualizationData> tempData, ref ulong previousSyncId, ref ulong rollOverOffset) {
            SortedList<ulong, VisualizationData> result = new SortedList<ulong, VisualizationData>();

            ulong key;
            bool isBitData = false;
            bool isConverted = false;

            for(int j = 0; j < tempData.Count; j++) {
                isBitData = false;
                isConverted = false;
                // The sync id comes from the first populated source in this order: angles, first
                // touch, first LED delta, then the six per-frame BIT types. Exception and CRC
                // entries go to key 0, and an entry with none of these keeps its original key.
                if(tempData.Values[j].Angles != null) {
                    key = (ulong)tempData.Values[j].Angles.SyncId;
                }
                else if(tempData.Values[j].Touches?.Count > 0) {
                    key = (ulong)tempData.Values[j].Touches.FirstOrDefault().Value.SyncId;
                }
                else if(tempData.Values[j].LedDelta?.Count > 0) {
                    key = (ulong)tempData.Values[j].LedDelta.FirstOrDefault().Value.SyncId;
                }
                else if(tempData.Values[j].BITOpticalRange != null) {
                    isBitData = true;
                    key = (ulong)tempData.Values[j].BITOpticalRange.SyncId;
                }
                else if(tempData.Values[j].BITLEDScore != null) {
                    isBitData = true;
                    key = (ulong)tempData.Values[j].BITLEDScore.SyncId;
                }
                else if(tempData.Values[j].BITSensorScore != null) {
                    isBitData = true;
                    key = (ulong)tempData.Values[j].BITSensorScore.SyncId;
                }
                else if(tempData.Values[j].BITSensorLinearity != null) {
                    isBitData = true;
                    key = (ulong)tempData.Values[j].BITSensorLinearity.SyncId;
                }
                else if(tempData.Values[j].BITLEDStuckOn != null) {
                    isBitData = true;
                    key = (ulong)tempData.Values[j].BITLEDStuckOn.SyncId;
                }
                else if(tempData.Values[j].BITSensorNoise != null) {
                    isBitData = true;
                    key = (ulong)tempData.Values[j].BITSensorNoise.SyncId;
                }
                else if(tempData.Values[j].BITException != null) {
                    isBitData = true;
                    isConverted = true;
                    key = 0;
                }
                else if(tempData.Values[j].BITCRC != null) {
                    isBitData = true;
                    isConverted = true;
                    key = 0;
                }
                else {
                    key = tempData.Keys[j];
                }

                // A sync id lower than the previous key, once the offset is added, counts as a
                // wrap and adds 65536. For example, previous 65530 and next raw id 5 give offset
                // 65536 and key 65541. BIT entries never start a wrap.
                if(key + rollOverOffset < previousSyncId && !isBitData) {
                    rollOverOffset += 65536;
                }

                // Entries with exception or CRC data stay at key 0 without the offset. Every other
                // key is shifted by the offset built up so far.
                if(!isConverted) {
                    key += rollOverOffset;
                }

                // add or update data
                if(result.ContainsKey(key)) {
                    if(tempData.Values[j].Angles != null) {
                        result[key].Angles = tempData.Values[j].Angles;
                    }
                    if(tempData.Values[j].Touches?.Count > 0) {
                        foreach(var keyvalpair in tempData.Values[j].Touches) {
                            if(result[key].Touches.ContainsKey(keyvalpair.Key)) {
                                result[key].Touches[keyvalpair.Key] = keyvalpair.Value;
                            }
                            else {
                                result[key].Touches.Add(keyvalpair.Key, keyvalpair.Value);
                            }
                        }
                    }
                    if(tempData.Values[j].LedDelta?.Count > 0) {
                        foreach(var keyvalpair in tempData.Values[j].LedDelta) {
                            if(result[key].LedDelta.ContainsKey(keyvalpair.Key)) {
                                result[key].LedDelta[keyvalpair.Key] = keyvalpair.Value;
                            }
                            else {
                                result[key].LedDelta.Add(keyvalpair.Key, keyvalpair.Value);
                            }
                        }
                    }

                    if(tempData.Values[j].BITOpticalRange != null) {
                        result[key].BITOpticalRange = tempData.Values[j].BITOpticalRange;
                    }
                    if(tempData.Values[j].BITLEDScore != null) {
                        result[key].BITLEDScore = tempData.Values[j].BITLEDScore;
                    }
                    if(tempData.Values[j].BITSensorScore != null) {
                        result[key].BITSensorScore = tempData.Values[j].BITSensorScore;
                    }
                    if(tempData.Values[j].BITSensorLinearity != null) {
                        result[key].BITSensorLinearity = tempData.Values[j].BITSensorLinearity;
                    }
                    if(tempData.Values[j].BITLEDStuckOn != null) {
                        result[key].BITLEDStuckOn = tempData.Values[j].BITLEDStuckOn;
                    }
                    if(tempData.Values[j].BITSensorNoise != null) {
                        result[key].BITSensorNoise = tempData.Values[j].BITSensorNoise;
                    }
                    if(tempData.Values[j].BITException != null) {
                        result[key].BITException = tempData.Values[j].BITException;
                    }
                    if(tempData.Values[j].BITCRC != null) {
                        result[key].BITCRC = tempData.Values[j].BITCRC;
                    }
                }
                else {
                    // A new key takes the source entry object itself, so the source and result
                    // lists share it.
                    result.Add(key, tempData.Values[j]);
                }

                // Every entry's final key becomes the comparison point for the next entry,
                // including BIT entries and entries at key 0.
                previousSyncId = key;
            }
            return result;
        }

        /// <summary>
        /// The single write path into Data for live reports. The byte x picks the DataGroup slot of
        /// the frame for syncID, and the frame is created on first use. updateLock is a write lock
        /// around the whole update, and only this method takes it.
        /// </summary>
        private Task<Unit> saveData(uint syncID, byte x, object data) {
            return Task.Run(() => {
                try {
                updateLock.EnterWriteLock();
                // Set before the insert, so CurrentKey always names the frame the last report went
                // into, which SetToLastIndex relies on.
                CurrentKey = syncID;

                if(!Data.ContainsKey(syncID)) {
                    Data.Add(syncID, new VisualizationData());
                }

                switch(x) {
                        case (byte)DataGroup.Angle: {
                                Data[syncID].Angles = (SelbeVioAngleJsonObject)data;
                                break;
                            }
                        case (byte)DataGroup.Led: {
                                SelbeVioLedDelta tempLed = (SelbeVioLedDelta)data;
                                // LED deltas are kept per sensor id. A repeated sensor for the
                                // same sync id replaces the earlier delta, while other sensors are
                                // kept.
                                if(Data[syncID].LedDelta.ContainsKey(tempLed.SensorId)) {
                                    Data[syncID].LedDelta[tempLed.SensorId] = tempLed;
                                }
                                else {
                                    Data[syncID].LedDelta.Add(tempLed.SensorId, tempLed);
                                }
                                break;
                            }
                        case (byte)DataGroup.Shape: {
                                Data[syncID].Shapes = (Dictionary<int, SelbeVioShape>)data;
                                break;
                            }
                        case (byte)DataGroup.Touches: {
                                Dictionary<int, SelbeVioTouch> tempTouches = (Dictionary<int, SelbeVioTouch>)data;
                                // Only the first touch frame that arrives for a sync id is kept,
                                // and later ones for the same id are ignored.
                                if(Data[syncID].Touches.Count == 0) {
                                    Data[syncID].Touches = tempTouches;
                                }
                                break;
                            }
                        case (byte)DataGroup.BITOpticalRange: {
                                Data[syncID].BITOpticalRange = (BITOpticalRangeData)data;
                                break;
                            }
                        case (byte)DataGroup.BITLEDScore: {
                                Data[syncID].BITLEDScore = (BITLEDScoreData)data;
                                break;
                            }
                        case (byte)DataGroup.BITSensorScore: {
                                Data[syncID].BITSensorScore = (BITSensorScoreData)data;
                                break;
                            }
                        case (byte)DataGroup.BITSensorLinearity: {
                                Data[syncID].BITSensorLinearity = (BITSensorLinearityData)data;
                                break;
                            }
                        case (byte)DataGroup.BITLEDStuckOn: {
                                Data[syncID].BITLEDStuckOn = (BITLEDStuckOnData)data;
                                break;
                            }
                        case (byte)DataGroup.BITSensorNoise: {
                                Data[syncID].BITSensorNoise = (BITSensorNoiseData)data;
                                break;
                            }
                        case (byte)DataGroup.BITException: {
                                Data[syncID].BITException = (BITExceptionData)data;
                                break;
                            }
                        case (byte)DataGroup.BITCRC: {
                                Data[syncID].BITCRC = (BITCRCData)data;
                                break;
                            }
                        default: break;
                    }

                    // Once the buffer holds more than bufferSize frames, the 200 entries with the
                    // lowest keys are removed, repeated until it fits. For example, 1001 frames
                    // leave 801.
                    while(Data.Count > bufferSize) {
                        for(int i = 0; i < bufferSizeRemove; i++) {
                            Data.RemoveAt(0);
                        }
                    }
                }
                finally {
                    updateLock.ExitWriteLock();
                }


                return Unit.Default;
            });
        }

        /// <summary>
        /// Copies chunkSize entries starting at chunkStart when the list is larger than chunkSize,
        /// and otherwise copies everything. It then removes the copied entries when
        /// deleteCheckFromData is true.
        /// </summary>
        private SortedList<ulong, VisualizationData> getDataChunk(ref SortedList<ulong, VisualizationData> data, int chunkSize, int chunkStart = 0, bool deleteCheckFromData = true) {
            SortedList<ulong, VisualizationData> chunk = new SortedList<ulong, VisualizationData>();

            // A list of exactly chunkSize entries takes the else branch, so it is copied and
            // cleared as a whole.
            if(data.Count > chunkSize) {
                for(int k = chunkStart; k < chunkSize + chunkStart; k++) {
                    chunk.Add(data.Keys[k], data.Values[k]);
                }
            }
            else {
                for(int k = 0; k < data.Keys.Count; k++) {
                    chunk.Add(data.Keys[k], data.Values[k]);
                }
            }

            if(deleteCheckFromData) {
                if(data.Count > chunkSize) {
                    // Removes from the highest index down, so each RemoveAt leaves the lower
                    // indices still to be removed unchanged. For example, 1500 entries and a chunk
                    // of 1000 remove 999 down to 0 and leave 500.
                    for(int k = chunkSize + chunkStart; k > chunkStart; k--) {
                        data.RemoveAt(k - 1);
                    }
                }
                else {
                    data.Clear();
                }
            }

            return chunk;
        }

        private static string WildCardToRegular(string value) {
            // For example, "*DeviceModel.json" becomes "^.*DeviceModel\.json$": Regex.Escape
            // escapes every special character, and the escaped star is then turned back into ".*".
            // Path separators stay escaped, so the pattern must match the whole path.
            return "^" + Regex.Escape(value).Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// Publishes every part of the frame at the given position to its subject, and sends empty
        /// or null values for missing parts so each view drops the previous frame. The index must
        /// be in range for ElementAt, which the CurrentIndex clamp ensures.
        /// </summary>
        private void goToIndex(int index) {
            if(Data.Count > 0) {
                CurrentKey = Data.ElementAt(index).Key;

                if(Data[CurrentKey].Angles != null) {
                    angleSubject.OnNext(SelbeVioAngleJsonObject.ConvertAngleJsonObjectToSelbeVioAngle(Data[CurrentKey].Angles));
                }
                else {
                    // A frame without angles sends a fresh SelbeVioAngle(48) so the angle view
                    // does not keep the previous frame's angles.
                    angleSubject.OnNext(new SelbeVioAngle(48));
                }

                // Stored deltas are sent one per sensor. A frame without deltas, while a debug LED
                // mode is on, sends an all-zero delta for each sensor instead, so the LED view is
                // cleared.
                if(Data[CurrentKey].LedDelta != null && Data[CurrentKey].LedDelta.Count > 0) {

                    foreach(SelbeVioLedDelta val in Data[CurrentKey].LedDelta.Values.ToList()) {
                        ledDeltaSubject.OnNext(val);
                    }
                }
                else if(DeviceModel.DebugLedMode != DebugLedMode.None) {
                    // The same zeroLedDelta instance is sent NumSensors times, with SensorId
                    // changed between sends.
                    for(int i = 0; i < DeviceModel.NumSensors; i++) {
                        zeroLedDelta.SensorId = i;
                        // Only the low 16 bits of the key are sent. For example, key 65541 becomes
                        // sync id 5.
                        zeroLedDelta.SyncId = (int)(CurrentKey & 0xFFFF);
                        zeroLedDelta.FullDataTransfer = DeviceModel.FullLEDData;
                        zeroLedDelta.NumLeds = DeviceModel.TotalNumLeds;

                        // The zero list is rebuilt only when the model's LED count differs from
                        // the list's length, and is reused otherwise.
                        if(zeroLedDelta.LedDelta.Count != DeviceModel.TotalNumLeds) {
                            zeroLedDelta.LedDelta.Clear();
                            for(int j = 0; j < DeviceModel.TotalNumLeds; j++) {
                                zeroLedDelta.LedDelta.Add(0);
                            }
                        }
                        ledDeltaSubject.OnNext(zeroLedDelta);
                    }
                }

                if(Data[CurrentKey].Shapes != null && Data[CurrentKey].Shapes?.Count > 0) {
                    shapeSubject.OnNext(Data[CurrentKey].Shapes);
                }
                else {
                    shapeSubject.OnNext(new Dictionary<int, SelbeVioShape>());
                }

                // A stored touch dictionary is sent even when it is empty. Only a null one is
                // replaced by a new empty dictionary.
                if(Data[CurrentKey].Touches != null) {
                    touchFrameSubject.OnNext(Data[CurrentKey].Touches);
                }
                else {
                    touchFrameSubject.OnNext(new Dictionary<int, SelbeVioTouch>());
                }

                if(Data[CurrentKey].BITOpticalRange != null) {
                    bitOpticalRangeVBufferSubject.OnNext(Data[CurrentKey].BITOpticalRange);
                }
                else {
                    bitOpticalRangeVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITLEDScore != null) {
                    bitLEDScoreVBufferSubject.OnNext(Data[CurrentKey].BITLEDScore);
                }
                else {
                    bitLEDScoreVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITSensorScore != null) {
                    bitSensorScoreVBufferSubject.OnNext(Data[CurrentKey].BITSensorScore);
                }
                else {
                    bitSensorScoreVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITSensorLinearity != null) {
                    bitSensorLinearityVBufferSubject.OnNext(Data[CurrentKey].BITSensorLinearity);
                }
                else {
                    bitSensorLinearityVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITLEDStuckOn != null) {
                    bitLEDStuckOnVBufferSubject.OnNext(Data[CurrentKey].BITLEDStuckOn);
                }
                else {
                    bitLEDStuckOnVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITSensorNoise != null) {
                    bitSensorNoiseVBufferSubject.OnNext(Data[CurrentKey].BITSensorNoise);
                }
                else {
                    bitSensorNoiseVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITException != null) {
                    bitExceptionVBufferSubject.OnNext(Data[CurrentKey].BITException);
                }
                else {
                    bitExceptionVBufferSubject.OnNext(null);
                }

                if(Data[CurrentKey].BITCRC != null) {
                    bitCRCVBufferSubject.OnNext(Data[CurrentKey].BITCRC);
                }
                else {
                    bitCRCVBufferSubject.OnNext(null);
                }
            }
        }

        /// <summary>
        /// Restores the live model (TempLiveDeviceModel.json) or the pre-playback model
        /// (TempDeviceModel.json). If the read does not succeed, the current model stays in place.
        /// </summary>
        private Task<Unit> ReloadPreviousDeviceModel(bool liveDeviceModel = false) {
            return Task.Run(() => {
                string fileLocation = string.Empty;
                if(liveDeviceModel) {
                    fileLocation = Path.Combine(logDirectory, "TempLiveDeviceModel.json");
                }
                else {
                    fileLocation = Path.Combine(logDirectory, "TempDeviceModel.json");
                }

                using(var task = JsonHelper.ReadFromFileAsync<VisualizationDeviceModel>(fileLocation)) {
                    if(task.Result.Successful) {
                        if(task.Result.Data?.SensorsNeedsUpdating != null) {
                            task.Result.Data.SensorsNeedsUpdating = task.Result.Data.SensorsNeedsUpdating;
                        }
                        else {
                            task.Result.Data.SensorsNeedsUpdating = false;
                        }
                        this.DeviceModel = task.Result.Data;
                    }
                }
                // Mode still holds the mode being left when SetPlaybackMode calls this. For
                // example, leaving Buffer for FollowLog pushes the model's debug LED settings to
                // the device, while leaving File does not.
                if(this.DeviceModel != null) {
                    if(Mode == PlayMode.FollowLog || Mode == PlayMode.Buffer) {
                        monitor.DebugLed.Mode = this.DeviceModel.DebugLedMode;
                        monitor.DebugLed.SensorToggle = this.DeviceModel.SensorsLedDebugFlags;
                        // Execute returns a cold observable, and the empty Subscribe is what makes
                        // the toggle command run.
                        this.monitor.ToggleDebugLED.Execute().Subscribe();
                    }
                    this.DeviceModelChanged = true;
                    this.DeviceModel.SensorsNeedsUpdating = true;
                }
                return Unit.Default;
            });
        }

        /// <summary>
        /// Replaces Data with the list saved in TempLogData.json. If the read does not succeed, the
        /// current buffer stays unchanged.
        /// </summary>
        private Task<Unit> ReloadPreviousDeviceData() {
            return Task.Run(() => {
                using(var task = JsonHelper.ReadFromFileAsync<SortedList<ulong, VisualizationData>>(Path.Combine(logDirectory, "TempLogData.json"))) {
                    if(task.Result.Successful) {
                        this.Data = task.Result.Data;
                    }
                }
                return Unit.Default;
            });
        }

        /// <summary>
        /// Removes all three temp files, each only if it exists. SetPlaybackMode calls this after
        /// the FollowLog reloads have read them.
        /// </summary>
        private void DeleteTempFiles() {
            string fileLocation = string.Empty;

            fileLocation = Path.Combine(logDirectory, "TempLiveDeviceModel.json");
            if(File.Exists(fileLocation)) {
                File.Delete(fileLocation);
            }

            fileLocation = Path.Combine(logDirectory, "TempDeviceModel.json");
            if(File.Exists(fileLocation)) {
                File.Delete(fileLocation);
            }

            fileLocation = Path.Combine(logDirectory, "TempLogData.json");
            if(File.Exists(fileLocation)) {
                File.Delete(fileLocation);
            }
        }

        /// <summary>
        /// Computed again at each change of logging, so the Logs folder exists before anything is
        /// written into it.
        /// </summary>
        private string logDirectory;
        /// <summary>
        /// Set when logging starts and joined with the end time to name the log folder when logging
        /// stops.
        /// </summary>
        private string logStartTime;
        private string logEndTime;

        readonly int customMin = 10;
        readonly int customMax = 100;

        /// <summary>
        /// The buffer grows to at most 1000 frames before saveData trims it, and each trim removes
        /// 200.
        /// </summary>
        const int bufferSize = 1000; // for RTV
        const int bufferSizeRemove = 200; // for RTV

        /// <summary>
        /// True while the CurrentIndex handler clamps and shows a frame.
        /// </summary>
        private bool ProcessCurrentIndex;
        /// <summary>
        /// updateLock serialises saveData's changes to Data, and shapeUpdateLock guards
        /// shapesDictionary in OnShapeReport.
        /// </summary>
        private ReaderWriterLockSlim updateLock;
        private ReaderWriterLockSlim shapeUpdateLock;
        private Dictionary<int, SelbeVioShape> shapesDictionary;

        /// <summary>
        /// One reused object for the blank LED frames goToIndex sends. Its LED list is resized only
        /// when the LED count changes.
        /// </summary>
        SelbeVioLedDelta zeroLedDelta = new SelbeVioLedDelta();

        private bool disposed = false;

        /// <summary>
        /// Managed cleanup runs only from Dispose(): the blob list is dropped, then the device
        /// subscriptions, then the lifetime group with its subjects, locks and constructor
        /// subscriptions. The disposed flag keeps a second call from doing anything.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!this.disposed) {
                if(disposing) {
                    SensorBlobCounts?.Clear();
                    SensorBlobCounts = null;
                    deviceDisposables.Dispose();
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer path only marks the object as disposed and touches no managed objects.
        /// </summary>
        ~VisualizationBufferService() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Being async void, it returns to the LogOn subscription at its first await, and no caller
        /// can await its end. Both the start and stop branches end in ClearData.
        /// </summary>
        private async void OnLogOnChanged(bool x) {
            logDirectory = Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");
            if(!Directory.Exists(logDirectory)) {
                Directory.CreateDirectory(logDirectory);
            }

            // Logging starts: live capture resumes, DeviceModel.json records the model for this
            // log, the start time is taken for the folder name, and the blob counters start from
            // zero.
            if(x) {
                Paused = false;
                await SaveDeviceModel();
                logStartTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                if(SaveBlobCountWhenLogging) {
                    ResetBlobCount();
                }
            }
            else {
                // Stays true for the whole post-processing and is set back to false at the very
                // end.
                monitor.LogPostInProcess = true;
                logEndTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                // List of files to move over to logs location
                List<string> fileNames = new List<string>();
                // The order of this list matters, because the parsers below pick their source
                // files by index: 1 for angles, 4 for positions, 6 for LED deltas, and 11 to 18
                // for BIT data.
                fileNames.Add("DeviceModel.json");
                fileNames.Add("log_angle.csv");
                fileNames.Add("log_anglesEntryExitDebug.csv");
                fileNames.Add("log_anglesWidthDeflectionDebug.csv");
                fileNames.Add("log_position.csv");
                fileNames.Add("log_shapes.csv");
                fileNames.Add("log_LEDPercentDelta.csv");
                fileNames.Add("LogData.json");
                fileNames.Add("log_LEDDeltaInjectionData.csv");
                fileNames.Add("BlobCount.json");
                fileNames.Add("RS103Info.csv");
                fileNames.Add("BITOpticalRange.csv");
                fileNames.Add("BITLEDScoreData.csv");
                fileNames.Add("BITSensorScoreData.csv");
                fileNames.Add("BITSensorLinearityData.csv");
                fileNames.Add("BITLEDStuckOnData.csv");
                fileNames.Add("BITSensorNoiseData.csv");
                fileNames.Add("BITExceptionData.csv");
                fileNames.Add("BITCRCData.csv");
                fileNames.Add("BITSummaryData.csv");

                if(SaveBlobCountWhenLogging) {
                    await SaveBlobCountData();
                }


                SortedList<ulong, VisualizationData> logData = new SortedList<ulong, VisualizationData>();
                SortedList<ulong, VisualizationData> tempData = new SortedList<ulong, VisualizationData>();
                // Folder names take a counter suffix until an unused name is found. For example,
                // if "start-end" exists, the next is "start-end_1", then "start-end_2".
                string directoryName = logStartTime + "-" + logEndTime;
                string path = Path.Combine(logDirectory, directoryName);
                int duplicateRunCount = 1;
                while(Directory.Exists(path)) {
                    directoryName = logStartTime + "-" + logEndTime + string.Format("_{0}", duplicateRunCount);
                    path = Path.Combine(logDirectory, directoryName);
                    duplicateRunCount++;
                }
                Directory.CreateDirectory(path);

                // All parsers write into the same logData through ref, and each adds entries keyed
                // by tick through GetOrAddKey.
                angleLogParser angleParser = new angleLogParser(Path.Combine(logDirectory, fileNames[1]), ref logData);
                touchLogParser touchParser = new touchLogParser(Path.Combine(logDirectory, fileNames[4]), ref logData);
                ledLogParser ledParser = new ledLogParser(Path.Combine(logDirectory, fileNames[6]), deviceModel, ref logData);

                bool angleReaderDataRead = true;
                bool touchReaderDataRead = true;
                bool ledReaderDataRead = true;

                // A stream without a reader, because its file is absent, counts as already ended,
                // so it never blocks the end of the merge.
                bool angleReadEndOfStream = angleParser.LogReader == null ? true : angleParser.LogReader.EndOfStream;
                bool touchReadEndOfStream = touchParser.LogReader == null ? true : touchParser.LogReader.EndOfStream;
                bool ledReadEndOfStream = ledParser.LogReader == null ? true : ledParser.LogReader.EndOfStream;

                BITOpticalRangeLogParser bitOpticalRangeParser = null;
                bool isBITOpticalRangeRead = false;
                bool bitOpticalRangeReadEndOfStream = true;

                BITLEDScoreLogParser bitLEDScoreParser = null;
                bool isBITLEDScoreRead = false;
                bool bitLEDScoreReadEndOfStream = true;

                BITSensorScoreLogParser bitSensorScoreParser = null;
                bool isBITSensorScoreRead = false;
                bool bitSensorScoreReadEndOfStream = true;

                BITSensorLinearityLogParser bitSensorLinearityParser = null;
                bool isBITSensorLinearityRead = false;
                bool bitSensorLinearityReadEndOfStream = true;

                BITLEDStuckOnLogParser bitLEDStuckOnParser = null;
                bool isBITLEDStuckOnRead = false;
                bool bitLEDStuckOnReadEndOfStream = true;

                BITSensorNoiseLogParser bitSensorNoiseParser = null;
                bool isBITSensorNoiseRead = false;
                bool bitSensorNoiseReadEndOfStream = true;

                BITExceptionLogParser bitExceptionParser = null;
                bool isBITExceptionRead = false;
                bool bitExceptionReadEndOfStream = true;

                BITCRCLogParser bitCRCParser = null;
                bool isBITCRCRead = false;
                bool bitCRCReadEndOfStream = true;
                // Without BIT support, the BIT parsers stay null and their end flags stay true, so
                // the merge loop and its final check skip them.
                if(monitor.Device.Supports.BITData) {
                    bitOpticalRangeParser = new BITOpticalRangeLogParser(Path.Combine(logDirectory, fileNames[11]), ref logData);
                    isBITOpticalRangeRead = monitor.Device.Supports.BITData ? true : false;
                    bitOpticalRangeReadEndOfStream = bitOpticalRangeParser.LogReader == null ? true : bitOpticalRangeParser.LogReader.EndOfStream;

                    bitLEDScoreParser = new BITLEDScoreLogParser(Path.Combine(logDirectory, fileNames[12]), ref logData);
                    isBITLEDScoreRead = monitor.Device.Supports.BITData ? true : false;
                    bitLEDScoreReadEndOfStream = bitLEDScoreParser.LogReader == null ? true : bitLEDScoreParser.LogReader.EndOfStream;

                    bitSensorScoreParser = new BITSensorScoreLogParser(Path.Combine(logDirectory, fileNames[13]), ref logData);
                    isBITSensorScoreRead = monitor.Device.Supports.BITData ? true : false;
                    bitSensorScoreReadEndOfStream = bitSensorScoreParser.LogReader == null ? true : bitSensorScoreParser.LogReader.EndOfStream;

                    bitSensorLinearityParser = new BITSensorLinearityLogParser(Path.Combine(logDirectory, fileNames[14]), ref logData);
                    isBITSensorLinearityRead = monitor.Device.Supports.BITData ? true : false;
                    bitSensorLinearityReadEndOfStream = bitSensorLinearityParser.LogReader == null ? true : bitSensorLinearityParser.LogReader.EndOfStream;

                    bitLEDStuckOnParser = new BITLEDStuckOnLogParser(Path.Combine(logDirectory, fileNames[15]), ref logData);
                    isBITLEDStuckOnRead = monitor.Device.Supports.BITData ? true : false;
                    bitLEDStuckOnReadEndOfStream = bitLEDStuckOnParser.LogReader == null ? true : bitLEDStuckOnParser.LogReader.EndOfStream;

                    bitSensorNoiseParser = new BITSensorNoiseLogParser(Path.Combine(logDirectory, fileNames[16]), ref logData);
                    isBITSensorNoiseRead = monitor.Device.Supports.BITData ? true : false;
                    bitSensorNoiseReadEndOfStream = bitSensorNoiseParser.LogReader == null ? true : bitSensorNoiseParser.LogReader.EndOfStream;

                    bitExceptionParser = new BITExceptionLogParser(Path.Combine(logDirectory, fileNames[17]), ref logData);
                    isBITExceptionRead = monitor.Device.Supports.BITData ? true : false;
                    bitExceptionReadEndOfStream = bitExceptionParser.LogReader == null ? true : bitExceptionParser.LogReader.EndOfStream;

                    bitCRCParser = new BITCRCLogParser(Path.Combine(logDirectory, fileNames[18]), ref logData);
                    isBITCRCRead = monitor.Device.Supports.BITData ? true : false;
                    bitCRCReadEndOfStream = bitCRCParser.LogReader == null ? true : bitCRCParser.LogReader.EndOfStream;
                }
                

                bool dataConvert = false;
                SelbeVioAngle angle = null;
                Dictionary<int, SelbeVioTouch> touches = null;
                SelbeVioLedDelta led = null;
                BITOpticalRangeData bitOpticalRange = null;
                BITLEDScoreData bitLEDScore = null;
                BITSensorScoreData bitSensorScore = null;
                BITSensorLinearityData bitSensorLinearity = null;
                BITLEDStuckOnData bitLEDStuckOn = null;
                BITSensorNoiseData bitSensorNoise = null;
                BITExceptionData bitException = null;
                BITCRCData bitCRC = null;

                // only data available is angles, used for double hand gloves and otherwise no other data types, meaning no conversion of data needed
                bool onlyAnglesDataInLog = angleParser.LogReader != null & touchParser.LogReader == null & ledParser.LogReader == null;

                if(monitor.Device.Supports.BITData) {
                    onlyAnglesDataInLog = onlyAnglesDataInLog & bitOpticalRangeParser.LogReader == null & bitLEDScoreParser.LogReader == null &
                        bitSensorScoreParser.LogReader == null & bitSensorLinearityParser.LogReader == null & bitLEDStuckOnParser.LogReader == null &
                        bitSensorNoiseParser.LogReader == null & bitExceptionParser.LogReader == null & bitCRCParser.LogReader == null;
                }

                // logData is moved to tempData in chunks of 1000 once it holds more than 1000
                // entries. tempData is written as a LogData file in chunks of 2000 once it holds
                // more than 2000.
                int smallFileSize = 1000;
                int largeFileSize = 2000;
                int tempCount = 0;
                int counter = 0;
                ulong previousSyncId = 0;
                // added to log keys for new frames caused by a roll over events, allows smallFileSize to be decreased
                ulong rollOverOffset = 0;

                List<string> angleNextLine;
                List<string> angleTags;
                List<string> touchNextLine;
                List<string> ledNextLine;
                List<string> bitOpticalRangeNextLine;
                List<string> bitLEDScoreNextLine;
                List<string> bitSensorScoreNextLine;
                List<string> bitSensorLinearityNextLine;
                List<string> bitLEDStuckOnNextLine;
                List<string> bitSensorNoiseNextLine;
                List<string> bitExceptionNextLine;
                List<string> bitCRCNextLine;

                // A k-way merge by tick: each stream keeps one pending record, and its read flag
                // means "consumed, read the next one". Each pass reads where needed, finds the
                // smallest pending tick, stores every record at that tick and marks those streams
                // for reading.
                while(!dataConvert) {
                    if(angleReaderDataRead && !angleReadEndOfStream) {
                        angleReaderDataRead = false;
                        // At the end of the file, the pending angle becomes null and the stream
                        // counts as ended. The touch and LED readers below follow the same rule.
                        if(angleParser.GetNextAngleLogLine(out angleNextLine, out angleTags)) {
                            angle = angleParser.parseAngleLogLine(angleNextLine, angleTags);
                        }
                        else {
                            angle = null;
                            angleReadEndOfStream = true;
                        }
                    }
                    if(touchReaderDataRead && !touchReadEndOfStream) {
                        touchReaderDataRead = false;
                        if(touchParser.GetNextTouchLogLine(out touchNextLine)) {
                            touches = touchParser.parseTouchLogLine(touchNextLine);
                        }
                        else {
                            touches = null;
                            touchReadEndOfStream = true;
                        }
                    }
                    if(ledReaderDataRead && !ledReadEndOfStream) {
                        ledReaderDataRead = false;
                        if(ledParser.GetNextLedLogLine(out ledNextLine)) {
                            led = ledParser.parseLEDLogLine(ledNextLine);
                        }
                        else {
                            led = null;
                            ledReadEndOfStream = true;
                        }
                    }

                    
                    if(monitor.Device.Supports.BITData) {
                        if(isBITOpticalRangeRead && !bitOpticalRangeReadEndOfStream) {
                            isBITOpticalRangeRead = false;
                            if(bitOpticalRangeParser.GetNextLogLine(out bitOpticalRangeNextLine)) {
                                bitOpticalRange = bitOpticalRangeParser.parseLine(bitOpticalRangeNextLine, deviceModel.NumActiveCameras, deviceModel.TotalNumLeds);
                            }
                            else {
                                bitOpticalRange = null;
                                bitOpticalRangeReadEndOfStream = true;
                            }
                        }
                        if(isBITLEDScoreRead && !bitLEDScoreReadEndOfStream) {
                            isBITLEDScoreRead = false;
                            if(bitLEDScoreParser.GetNextLogLine(out bitLEDScoreNextLine)) {
                                bitLEDScore = bitLEDScoreParser.parseLine(bitLEDScoreNextLine, deviceModel.TotalNumLeds);
                            }
                            else {
                                bitLEDScore = null;
                                bitLEDScoreReadEndOfStream = true;
                            }
                        }
                        if(isBITSensorScoreRead && !bitSensorScoreReadEndOfStream) {
                            isBITSensorScoreRead = false;
                            if(bitSensorScoreParser.GetNextLogLine(out bitSensorScoreNextLine)) {
                                bitSensorScore = bitSensorScoreParser.parseLine(bitSensorScoreNextLine);
                            }
                            else {
                                bitSensorScore = null;
                                bitSensorScoreReadEndOfStream = true;
                            }
                        }
                        if(isBITSensorLinearityRead && !bitSensorLinearityReadEndOfStream) {
                            isBITSensorLinearityRead = false;
                            if(bitSensorLinearityParser.GetNextLogLine(out bitSensorLinearityNextLine)) {
                                bitSensorLinearity = bitSensorLinearityParser.parseLine(bitSensorLinearityNextLine);
                            }
                            else {
                                bitSensorLinearity = null;
                                bitSensorLinearityReadEndOfStream = true;
                            }
                        }
                        if(isBITLEDStuckOnRead && !bitLEDStuckOnReadEndOfStream) {
                            isBITLEDStuckOnRead = false;
                            if(bitLEDStuckOnParser.GetNextLogLine(out bitLEDStuckOnNextLine)) {
                                bitLEDStuckOn = bitLEDStuckOnParser.parseLine(bitLEDStuckOnNextLine);
                            }
                            else {
                                bitLEDStuckOn = null;
                                bitLEDStuckOnReadEndOfStream = true;
                            }
                        }
                        if(isBITSensorNoiseRead && !bitSensorNoiseReadEndOfStream) {
                            isBITSensorNoiseRead = false;
                            if(bitSensorNoiseParser.GetNextLogLine(out bitSensorNoiseNextLine)) {
                                bitSensorNoise = bitSensorNoiseParser.parseLine(bitSensorNoiseNextLine, deviceModel.NumActiveCameras, deviceModel.TotalNumLeds);
                            }
                            else {
                                bitSensorNoise = null;
                                bitSensorNoiseReadEndOfStream = true;
                            }
                        }
                        if(isBITExceptionRead && !bitExceptionReadEndOfStream) {
                            isBITExceptionRead = false;
                            if(bitExceptionParser.GetNextLogLine(out bitExceptionNextLine)) {
                                bitException = bitExceptionParser.parseLine(bitExceptionNextLine);
                            }
                            else {
                                bitException = null;
                                bitExceptionReadEndOfStream = true;
                            }
                        }
                        if(isBITCRCRead && !bitCRCReadEndOfStream) {
                            isBITCRCRead = false;
                            if(bitCRCParser.GetNextLogLine(out bitCRCNextLine)) {
                                bitCRC = bitCRCParser.parseLine(bitCRCNextLine);
                            }
                            else {
                                bitCRC = null;
                                bitCRCReadEndOfStream = true;
                            }
                        }
                    }

                    // get next frame to convert
                    long time = new List<long>() {
                        angle?.Tick ?? long.MaxValue,
                        touches?.Count > 0 ? touches.FirstOrDefault().Value.Tick : long.MaxValue,
                        led?.Tick ?? long.MaxValue,
                        bitOpticalRange?.Tick ?? long.MaxValue,
                        bitLEDScore?.Tick ?? long.MaxValue,
                        bitSensorScore?.Tick ?? long.MaxValue,
                        bitSensorLinearity?.Tick ?? long.MaxValue,
                        bitLEDStuckOn?.Tick ?? long.MaxValue,
                        bitSensorNoise?.Tick ?? long.MaxValue,
                        bitException?.Tick ?? long.MaxValue,
                        bitCRC?.Tick ?? long.MaxValue
                    }.Min();

                    // Only records whose tick equals the minimum are stored. For example, angle
                    // 100, touch 105 and LED 100 store the angle and the LED and keep the touch
                    // for a later pass.
                    if(angle?.Tick == time) {
                        angleParser.LogData[angleParser.GetOrAddKey(angle.Tick)].Angles = new SelbeVioAngleJsonObject(angle);
                        angleReaderDataRead = true;
                    }

                    // An empty touch frame is consumed at once and only becomes the parser's
                    // previous frame. A non-empty frame is stored under the parser's TouchTick
                    // key.
                    if(touches?.FirstOrDefault().Value?.Tick == time || touches?.Count == 0) {
                        if(touches.Count > 0) {
                            touchParser.LogData[touchParser.GetOrAddKey(touchParser.TouchTick)].Touches = touches;
                        }
                        touchParser.PreviousTouchFrame = touches;

                        touchReaderDataRead = true;
                    }

                    // LED lines for one tick (one per sensor) are collected into LedDataFrame.
                    // When a new tick begins, the frame is written under the previous tick. For
                    // example, tick 10 sensor 0, tick 10 sensor 1, then tick 12 saves sensors 0
                    // and 1 at tick 10.
                    if(led?.Tick == time) {

                        // handle grouped led data
                        if(ledParser.PreviousTick != ledParser.CurrentTick && ledParser.PreviousTick != -1) {
                            // if all data for a tick has been read we can save it.
                            ledParser.LogData[ledParser.GetOrAddKey(ledParser.PreviousTick)].LedDelta = ledParser.LedDataFrame;
                            ledParser.LedDataFrame = new Dictionary<int, SelbeVioLedDelta>();
                        }
                        // this will hold led data till the whole tick has been read
                        if(ledParser.LedDataFrame.ContainsKey(led.SensorId)) {
                            ledParser.LedDataFrame[led.SensorId] = led;
                        }
                        else {
                            ledParser.LedDataFrame.Add(led.SensorId, led);
                        }
                        ledParser.PreviousTick = ledParser.CurrentTick;
                        ledReaderDataRead = true;
                    }

                    // End of stream is checked again after this pass has consumed its records.
                    angleReadEndOfStream = angleParser.LogReader == null ? true : angleParser.LogReader.EndOfStream;
                    touchReadEndOfStream = touchParser.LogReader == null ? true : touchParser.LogReader.EndOfStream;
                    ledReadEndOfStream = ledParser.LogReader == null ? true : ledParser.LogReader.EndOfStream;

                    // Once a reader is at its end, the stream's pending record and read flag are
                    // cleared, so it no longer takes part in the tick minimum.
                    if(angleReadEndOfStream && angle != null) {
                        angle = null;
                        angleReaderDataRead = false;
                    }
                    if(touchReadEndOfStream && touches != null) {
                        touches = null;
                        touchReaderDataRead = false;
                    }
                    // The last collected LED frame is never followed by a new tick, so it is
                    // written here under PreviousTick when the LED stream ends.
                    if(ledReadEndOfStream && led != null) {
                        // handle grouped led data
                        ledParser.LogData[ledParser.GetOrAddKey(ledParser.PreviousTick)].LedDelta = ledParser.LedDataFrame;
                        led = null;
                        ledReaderDataRead = false;
                    }

                    // BIT records are stored as copies and cleared as soon as they match the
                    // minimum tick, and their streams are marked for reading again.
                    if(monitor.Device.Supports.BITData) {
                        if(bitOpticalRange?.Tick == time) {
                            bitOpticalRangeParser.LogData[bitOpticalRangeParser.GetOrAddKey(bitOpticalRange.Tick)].BITOpticalRange = new BITOpticalRangeData(bitOpticalRange);
                            bitOpticalRange = null;
                            isBITOpticalRangeRead = true;
                        }
                        if(bitLEDScore?.Tick == time) {
                            bitLEDScoreParser.LogData[bitLEDScoreParser.GetOrAddKey(bitLEDScore.Tick)].BITLEDScore = new BITLEDScoreData(bitLEDScore);
                            bitLEDScore = null;
                            isBITLEDScoreRead = true;
                        }
                        if(bitSensorScore?.Tick == time) {
                            bitSensorScoreParser.LogData[bitSensorScoreParser.GetOrAddKey(bitSensorScore.Tick)].BITSensorScore = new BITSensorScoreData(bitSensorScore);
                            bitSensorScore = null;
                            isBITSensorScoreRead = true;
                        }
                        if(bitSensorLinearity?.Tick == time) {
                            bitSensorLinearityParser.LogData[bitSensorLinearityParser.GetOrAddKey(bitSensorLinearity.Tick)].BITSensorLinearity = new BITSensorLinearityData(bitSensorLinearity);
                            bitSensorLinearity = null;
                            isBITSensorLinearityRead = true;
                        }
                        if(bitLEDStuckOn?.Tick == time) {
                            bitLEDStuckOnParser.LogData[bitLEDStuckOnParser.GetOrAddKey(bitLEDStuckOn.Tick)].BITLEDStuckOn = new BITLEDStuckOnData(bitLEDStuckOn);
                            bitLEDStuckOn = null;
                            isBITLEDStuckOnRead = true;
                        }
                        if(bitSensorNoise?.Tick == time) {
                            bitSensorNoiseParser.LogData[bitSensorNoiseParser.GetOrAddKey(bitSensorNoise.Tick)].BITSensorNoise = new BITSensorNoiseData(bitSensorNoise);
                            bitSensorNoise = null;
                            isBITSensorNoiseRead = true;
                        }
                        if(bitException?.Tick == time) {
                            bitExceptionParser.LogData[bitExceptionParser.GetOrAddKey(bitException.Tick)].BITException = new BITExceptionData(bitException);
                            bitException = null;
                            isBITExceptionRead = true;
                        }
                        if(bitCRC?.Tick == time) {
                            bitCRCParser.LogData[bitCRCParser.GetOrAddKey(bitCRC.Tick)].BITCRC = new BITCRCData(bitCRC);
                            bitCRC = null;
                            isBITCRCRead = true;
                        }


                        bitOpticalRangeReadEndOfStream = bitOpticalRangeParser.LogReader == null ? true : bitOpticalRangeParser.LogReader.EndOfStream;
                        bitLEDScoreReadEndOfStream = bitLEDScoreParser.LogReader == null ? true : bitLEDScoreParser.LogReader.EndOfStream;
                        bitSensorScoreReadEndOfStream = bitSensorScoreParser.LogReader == null ? true : bitSensorScoreParser.LogReader.EndOfStream;
                        bitSensorLinearityReadEndOfStream = bitSensorLinearityParser.LogReader == null ? true : bitSensorLinearityParser.LogReader.EndOfStream;
                        bitLEDStuckOnReadEndOfStream = bitLEDStuckOnParser.LogReader == null ? true : bitLEDStuckOnParser.LogReader.EndOfStream;
                        bitSensorNoiseReadEndOfStream = bitSensorNoiseParser.LogReader == null ? true : bitSensorNoiseParser.LogReader.EndOfStream;
                        bitExceptionReadEndOfStream = bitExceptionParser.LogReader == null ? true : bitExceptionParser.LogReader.EndOfStream;
                        bitCRCReadEndOfStream = bitCRCParser.LogReader == null ? true : bitCRCParser.LogReader.EndOfStream;

                        // An ended BIT stream only loses its read flag. A record still pending
                        // stays in the minimum until a later pass stores it.
                        if(bitOpticalRangeReadEndOfStream && bitOpticalRange != null) {
                            isBITOpticalRangeRead = false;
                        }
                        if(bitLEDScoreReadEndOfStream && bitLEDScore != null) {
                            isBITLEDScoreRead = false;
                        }
                        if(bitSensorScoreReadEndOfStream && bitSensorScore != null) {
                            isBITSensorScoreRead = false;
                        }
                        if(bitSensorLinearityReadEndOfStream && bitSensorLinearity != null) {
                            isBITSensorLinearityRead = false;
                        }
                        if(bitLEDStuckOnReadEndOfStream && bitLEDStuckOn != null) {
                            isBITLEDStuckOnRead = false;
                        }
                        if(bitSensorNoiseReadEndOfStream && bitSensorNoise != null) {
                            isBITSensorNoiseRead = false;
                        }
                        if(bitExceptionReadEndOfStream && bitException != null) {
                            isBITExceptionRead = false;
                        }
                        if(bitCRCReadEndOfStream && bitCRC != null) {
                            isBITCRCRead = false;
                        }
                    }


                    // The merge finishes only when every stream has ended, BIT streams included,
                    // which default to ended without BIT support.
                    if(angleReadEndOfStream && touchReadEndOfStream && ledReadEndOfStream && 
                       bitOpticalRangeReadEndOfStream && bitLEDScoreReadEndOfStream && bitSensorScoreReadEndOfStream && bitSensorLinearityReadEndOfStream &&
                       bitLEDStuckOnReadEndOfStream && bitSensorNoiseReadEndOfStream && bitExceptionReadEndOfStream && bitCRCReadEndOfStream) {
                        dataConvert = true;
                    }

                    // A final flush also runs once when the merge finishes, however few entries
                    // remain.
                    if(dataConvert || logData.Count > smallFileSize) {
                        var tempValues = getDataChunk(ref logData, smallFileSize);

                        // In angle-only mode the chunk is added to tempData as is, without re-keying.
                        if(onlyAnglesDataInLog) {
                            foreach(var keyVal in tempValues) {
                                tempData[keyVal.Key] = keyVal.Value;
                            }
                        }
                        else {
                            // previousSyncId and rollOverOffset continue from the previous chunk,
                            // so a wrap that falls between chunks still moves later keys past
                            // 65535.
                            var rekeyedChunk = RemakeLogDataWithSyncIdKeyReturnNewSortedList(tempValues, ref previousSyncId, ref rollOverOffset);
                            if(tempData.Count == 0) {
                                tempData = rekeyedChunk;
                            }
                            else {
                                // An incoming key already in tempData has its angles and touches
                                // replaced and its LED deltas merged per sensor. BIT parts of the
                                // new entry are not copied onto the existing one.
                                foreach(var keyVal in rekeyedChunk) {
                                    if(tempData.ContainsKey(keyVal.Key)) {
                                        if(keyVal.Value.Angles != null) {
                                            tempData[keyVal.Key].Angles = keyVal.Value.Angles;
                                        }
                                        if(keyVal.Value.Touches?.Count > 0) {
                                            tempData[keyVal.Key].Touches = keyVal.Value.Touches;
                                        }
                                        if(keyVal.Value.LedDelta?.Count > 0) {
                                            foreach(var keyVal1 in keyVal.Value.LedDelta) {
                                                if(tempData[keyVal.Key].LedDelta.ContainsKey(keyVal1.Key)) {
                                                    tempData[keyVal.Key].LedDelta[keyVal1.Key] = keyVal1.Value;
                                                }
                                                else {
                                                    tempData[keyVal.Key].LedDelta.Add(keyVal1.Key, keyVal1.Value);
                                                }
                                            }
                                        }

                                    }
                                    else {
                                        tempData.Add(keyVal.Key, keyVal.Value);
                                    }
                                }
                            }
                        }
                        // With debug output on, each raw chunk, before re-keying, is also written
                        // as a numbered tempData file. The number is increased until an unused
                        // name is found.
                        if(dashboardSettings.OutputLogDebugFiles) {
                            string tempSavedDirectory = string.Empty;

                            do {
                                tempSavedDirectory = Path.Combine(path, string.Format("{0}_tempData_{1}.json", directoryName, tempCount));
                                tempCount++;
                            } while(File.Exists(tempSavedDirectory));

                            await JsonHelper.WriteToFileAsync(tempSavedDirectory, tempValues);
                        }
                    }
                    // In angle-only mode, a tempData of exactly 2000 entries is also written.
                    // Files are numbered from 0 in the order they are written.
                    if(dataConvert || tempData.Count > largeFileSize || (tempData.Count == largeFileSize && onlyAnglesDataInLog)) {
                        var tempValues = getDataChunk(ref tempData, largeFileSize);

                        string savedDirectory;

                        do {
                            savedDirectory = Path.Combine(path, string.Format("{0}_LogData_{1}.json", directoryName, counter));
                            counter++;
                        } while(File.Exists(savedDirectory));

                        await JsonHelper.WriteToFileAsync(savedDirectory, tempValues);
                    }
                }
                // The parsers are disposed before the move below, which needs the source CSV files
                // to be closed.
                angleParser.Dispose();
                touchParser.Dispose();
                ledParser.Dispose();
                if(monitor.Device.Supports.BITData) {
                    bitOpticalRangeParser?.Dispose();
                    bitLEDScoreParser?.Dispose();
                    bitSensorScoreParser?.Dispose();
                    bitSensorLinearityParser?.Dispose();
                    bitLEDStuckOnParser?.Dispose();
                    bitSensorNoiseParser?.Dispose();
                    bitExceptionParser?.Dispose();
                    bitCRCParser?.Dispose();
                }

                // Each listed file that exists in the Logs folder is moved into the log folder
                // with the folder name as a prefix. For example, "log_angle.csv" becomes
                // "<folder>_log_angle.csv".
                for(int i = 0; i < fileNames.Count; i++) {
                    string srcFile = Path.Combine(logDirectory, fileNames[i]);
                    if(File.Exists(srcFile)) {
                        File.Move(srcFile, Path.Combine(path, directoryName + "_" + fileNames[i]));
                    }
                }

                // copy device config file to log files as well now

                await XmlHelper.WriteToFileAsync(
                    Path.Combine(path, monitor.DeviceName + ".xml"),
                    monitor.ExportDeviceMediaConfiguration(false));

                await XmlHelper.WriteToFileAsync(
                    Path.Combine(path, monitor.DeviceName + "_config.xml"),
                    monitor.DeviceSettings);
            }

            // Runs after both start and stop, so the live buffer is emptied at every change of
            // logging. The flag is cleared after all post-processing has finished.
            ClearData();
            monitor.LogPostInProcess = false;
        }
    }
}
