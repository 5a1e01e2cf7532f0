/*
 * Backs a panel that shows BIT results from the connected device: one entry per LED, one row per
 * sensor, a packet information table and CBIT, PBIT and IBIT summary rows. The constructor wires
 * reactive subscriptions. Each device change tears down the per-device state held in dDisposables.
 * Once the monitor reports setup complete for a device whose name matches the configuration, it
 * builds a BITModel, the LED list and the sensor table. Update copies the current BITModel
 * contents into the tables' watch strings and clears the model's needs-update flags it consumes.
 * CurrentSyncId and the buffer service's CurrentKey are kept in step while the service is paused,
 * and RefreshSyncIdList reloads the selectable ids.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// View model for the BIT panel; it is built once and outlives any single device, so everything
    /// tied to one device lives in dDisposables and is rebuilt on each device change.
    /// </summary>
    public class BITControlPanelViewModel : HostWindowViewModel, ISupportsActivation
    {
        private readonly IReactiveDeviceMonitor monitor;
        /// <summary>
        /// Reused by Update for each composed string (LED stuck-on total, exception list, CRC
        /// text), so it is cleared before each use.
        /// </summary>
        private StringBuilder stringBuilder;
        private VisualizationBufferService dataService;
        private bool bitSupported;
        private bool bitShowVisual;
        private bool debugFirmware;
        /// <summary>
        /// Starts true because bitShowVisual starts false; the BITShowVisual subscription keeps the
        /// two opposite from then on.
        /// </summary>
        private bool notbitShowVisual = true;
        private bool disposed;

        /// <summary>
        /// One row per active camera, refilled when setup completes for a device and emptied on
        /// every device change.
        /// </summary>
        public ReactiveList<BITSensorTableVisual> SensorTable { get; set; } = new ReactiveList<BITSensorTableVisual>();
        /// <summary>
        /// The "-" entry is a placeholder meaning no sync id; it is always first and is skipped
        /// when ids are copied into the data service.
        /// </summary>
        private ReactiveList<string> syncIdList = new ReactiveList<string>() { "-" };
        private string currentSyncId = "-";
        public ReactiveList<BITViewModel> BITLedList { get; set; } = new ReactiveList<BITViewModel>();
        public ReactiveList<BITPacketInformationTableEntry> BITPacketInformationTable { get; set; } = new ReactiveList<BITPacketInformationTableEntry>();
        /// <summary>
        /// A percentage: Update divides it by 100 before comparing it with the noise fractions, so
        /// the default 100 only flags values above 1.0.
        /// </summary>
        private double noiseFailureThreshold = 100;
        public ReactiveList<BITSummaryTableEntry> BITSummaryTable { get; set; } = new ReactiveList<BITSummaryTableEntry>();

        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        /// <summary>
        /// Holds what belongs to the current device (its BITModel, LED and sensor visuals, commands
        /// and setup subscription); cleared on each device change, while disposables lives as long
        /// as this view model.
        /// </summary>
        private CompositeDisposable dDisposables = new CompositeDisposable();
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Only builds fixed tables and subscriptions here; no device data is read until the
        /// monitor's Device and setup values fire.
        /// </summary>
        public BITControlPanelViewModel(IReactiveDeviceMonitor monitor, VisualizationBufferService dataService, SelbeVioSettings selbeVioSettings)
        {
            this.monitor = monitor;
            DataService = dataService;
            stringBuilder = new StringBuilder();

            // Update finds each packet row by casting its BITPacketInformationTableTypes value to
            // int and using it as a list index, so the order of these adds must line up with those
            // values.
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.opticalRange, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITOpticalRangeStatus))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.ledScore, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITLEDScore))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.sensorScore, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITSensorScore))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.sensorLinearity, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITSensorLinearity))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.ledStuckOn, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITLEDStuckOn))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.sensorNoise, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITSensorNoise))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.exceptions, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITException))).DisposeWith(disposables));
            BITPacketInformationTable.Add(new BITPacketInformationTableEntry((int)BITPacketInformationTableTypes.crc, LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITCRC))).DisposeWith(disposables));

            // Rows are again found by position through BITSummaryTableTypes; the 6 sizes each
            // row's result and data arrays, which Update fills with a loop of exactly 6.
            BITSummaryTable.Add(new BITSummaryTableEntry("CBIT", 6).DisposeWith(disposables));
            BITSummaryTable.Add(new BITSummaryTableEntry("PBIT", 6).DisposeWith(disposables));
            BITSummaryTable.Add(new BITSummaryTableEntry("IBIT", 6).DisposeWith(disposables));

            // When device is updated, we need to re-adjust leds
            monitor.WhenAnyValue(x => x.Device).Subscribe(x =>
            {
                // Clearing disposes the previous device's BITModel, visuals, commands and setup
                // subscription before anything new is built, so late callbacks from the old device
                // stop.
                dDisposables.Clear();
                SensorTable.Clear();
                BITLedList.Clear();
                // BITSupported is dropped first so Update does nothing while the new device is
                // being set up or when it has no BIT support.
                BITSupported = false;
                BITShowVisual = false;
                // Only the three summary rows exist, so the bound of 3 matches the rows added
                // above.
                for (int i=0; i<3; i++)
                {
                    BITSummaryTable[i].ClearSummaryData();
                }

                if (x != null)
                {
                    // A device that does not report BIT support, or a null Supports, leaves the
                    // panel unsupported and gets no commands.
                    if (x.Supports?.BITData == true)
                    {
                        // Combines two values into a tuple: Item1 is the monitor's setup-complete
                        // flag and Item2 the LED orientation, so a later orientation change also
                        // rebuilds the LED list.
                        this.WhenAnyValue(c => c.monitor.RequestSetupComplete,
                                 s => s.DataService.DeviceModel.LEDOrientation)
                                .Subscribe(async observer =>
                                {
                                    if (observer.Item1 == true)
                                    {
                                        // Only builds when the configuration belongs to this
                                        // device; a mismatched name leaves the tables as they were
                                        // and BITSupported unchanged.
                                        if (monitor.Device.Name == monitor.DeviceConfiguration.DeviceName)
                                        {
                                            var tempNumSensors = monitor.DeviceConfiguration.ActiveCameras;
                                            var tempNumLeds = monitor.DeviceConfiguration.TotalLeds;
                                            var tempNumVertLeds = monitor.DeviceConfiguration.TotalLedsVertical;
                                            var tempOrientation = observer.Item2;

                                            // The new model is sized from the configuration and
                                            // owned by dDisposables, so the next device change
                                            // disposes it.
                                            BitModel = new BITModel(tempNumSensors, tempNumLeds).DisposeWith(dDisposables);

                                            // Awaited so the LED list exists before the sensor
                                            // table is filled and BITSupported is raised.
                                            await InitBITLedList(tempNumSensors, tempNumLeds, tempNumVertLeds, tempOrientation);

                                            // Init sensor table
                                            await UIThreadHelper.RunAsync(() =>
                                            {
                                                // Cleared again on the UI thread because this
                                                // callback can run again for the same device when
                                                // the orientation changes.
                                                SensorTable.Clear();
                                                for (int i = 0; i < tempNumSensors; i++)
                                                {
                                                    SensorTable.Add(new BITSensorTableVisual(i).DisposeWith(dDisposables));
                                                }
                                            });
                                            // NumSensors is only read by Update for placeholder
                                            // LED entries, so it is set after the tables are in
                                            // place.
                                            NumSensors = tempNumSensors;

                                            // Raised last: on first setup Update sees BITSupported
                                            // true only after BitModel, the LED list and the
                                            // sensor table have all been built.
                                            BITSupported = true;
                                        }
                                    }
                                }).DisposeWith(dDisposables);

                        // Commands capture monitor.Device at execution time, not the device that
                        // existed when they were created.
                        RequestIBIT = ReactiveCommand.CreateFromTask(async () =>
                        {
                            await monitor.Device.RequestIBITTestAsync();
                        }).DisposeWith(dDisposables);

                        RequestPBIT = ReactiveCommand.CreateFromTask(async () =>
                        {
                            await monitor.Device.RequestPBITTestAsync();
                        }).DisposeWith(dDisposables);

                        // Clears the three summary rows, the same reset done on a device change,
                        // without touching the packet or sensor tables.
                        RefreshSummaryData = ReactiveCommand.Create(() =>
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                BITSummaryTable[i].ClearSummaryData();
                            }
                        }).DisposeWith(dDisposables);

                        // Reads BitModel when run; before setup completes BitModel may still be
                        // the previous device's value or null.
                        RefreshDebugData = ReactiveCommand.Create(() =>
                        {
                            BitModel.ClearDebugData();
                        }).DisposeWith(dDisposables);
                    }
                }
            }).DisposeWith(disposables);

            // Sync Ids
            this.WhenAnyValue(x => x.CurrentSyncId)
                .SkipWhile(_ => !DataService.Paused)
                .Subscribe(x =>
                    {
                        // Only numeric ids reach DataService: "-" and the blank selection set by
                        // the CurrentKey subscription are ignored. SkipWhile stops skipping for
                        // good after the first value seen while paused, so later values pass even
                        // when not paused.
                        if (!string.IsNullOrEmpty(x) && !string.Equals(x, "-"))
                        {
                            // List entries come from UInt64.ToString in Update and
                            // RefreshSyncIdList, so they parse back to the same key.
                            DataService.CurrentKey = Convert.ToUInt64(CurrentSyncId);
                        }
                    })
                    .DisposeWith(disposables);

            // The reverse direction: when the buffer's key moves while paused, the selection
            // follows. Setting CurrentSyncId to the value it already holds raises no change, so
            // this pair of subscriptions does not loop.
            DataService.WhenAnyValue(x => x.CurrentKey)
                .SkipWhile(_ => !DataService.Paused)
                .Subscribe(async x =>
                {
                    string xString = x.ToString();
                    // Example: CurrentKey 42 with "42" in the list selects "42"; the forward
                    // subscription then writes 42 back to CurrentKey, which ends the round trip.
                    if (SyncIdList.Contains(xString))
                    {
                        await UIThreadHelper.RunAsync(() =>
                        {
                            CurrentSyncId = xString;
                        });
                    }
                    else if (!string.Equals(xString, CurrentSyncId))
                    {
                        // A key that has no BIT entry in the list gives a blank selection rather
                        // than keeping a stale id.
                        await UIThreadHelper.RunAsync(() =>
                        {
                            CurrentSyncId = "";
                        });
                    }
                })
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.BITShowVisual)
                .Subscribe(x =>
                {
                    // Keeps the inverse property in step so a view can bind visibility to either
                    // without a converter.
                    NotBITShowVisual = !x;
                })
                .DisposeWith(disposables);

            selbeVioSettings.WhenAnyValue(x => x.CompilerOptions)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(x =>
                                {
                                    // Both sides of the equality are masked with the same flag, so
                                    // DebugFirmware is true only when the HidDebug bits are all
                                    // set, whatever other options are present.
                                    DebugFirmware = (x & CompilerState.HidDebug) == CompilerState.HidDebug;

                                }).DisposeWith(disposables);

            // Activation registers an empty disposable; the real subscriptions live in disposables
            // and dDisposables.
            this.WhenActivated(localDisposable =>
            {
                Disposable.Create(() =>
                {
                }).DisposeWith(localDisposable);
            });
        }

        // The commands are made anew for each device, so a view bound earlier is told of them.
        private ReactiveCommand<Unit, Unit> requestIBIT;
        /// <summary>
        /// Backing fields of the per-device commands; they stay null until a device with BIT
        /// support is seen.
        /// </summary>
        private ReactiveCommand<Unit, Unit> requestPBIT;
        private ReactiveCommand<Unit, Unit> refreshSummaryData;
        private ReactiveCommand<Unit, Unit> refreshDebugData;
        /// <summary>
        /// The setters are protected and raise change notification, so a binding made before any
        /// device sees the command when it appears.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RequestIBIT { get => requestIBIT; protected set => this.RaiseAndSetIfChanged(ref requestIBIT, value); }
        public ReactiveCommand<Unit, Unit> RequestPBIT { get => requestPBIT; protected set => this.RaiseAndSetIfChanged(ref requestPBIT, value); }
        public ReactiveCommand<Unit, Unit> RefreshSummaryData { get => refreshSummaryData; protected set => this.RaiseAndSetIfChanged(ref refreshSummaryData, value); }
        public ReactiveCommand<Unit, Unit> RefreshDebugData { get => refreshDebugData; protected set => this.RaiseAndSetIfChanged(ref refreshDebugData, value); }

        /// <summary>
        /// Copies the state of BitModel into the watch strings of every table. It does nothing
        /// unless BIT is supported and a model exists. Flags on BitModel such as
        /// BITExceptionNeedsUpdate and CBITNeedsUpdating gate the costlier rows and are reset here
        /// once consumed, so each new report is shown once.
        /// </summary>
        public void Update()
        {
            if (BITSupported)
            {
                if (BitModel != null)
                {
                    string tempStr = null;

                    // For each packet type the row shows the sync id and tick, or "-" when the
                    // model has none, and any new id is appended to SyncIdList so it can be chosen
                    // as a key.
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.opticalRange].SyncIdString.WatchString = BitModel.OpticalRangeSyncId != null ? BitModel.OpticalRangeSyncId.ToString() : "-"; ;
                    tempStr = BitModel.OpticalRangeSyncId != null ? BitModel.OpticalRangeSyncId.ToString() : "-";
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.opticalRange].TickString.WatchString = BitModel.OpticalRangeTick != null ? BitModel.OpticalRangeTick.ToString() : "-";
                    // Contains keeps the list free of duplicates; "-" is already the first entry
                    // and is never added again.
                    if (!string.IsNullOrEmpty(tempStr) && !string.Equals(tempStr, "-") && !SyncIdList.Contains(tempStr))
                    {
                        SyncIdList.Add(tempStr);
                    }

                    // The chained assignment sets both the cell and tempStr in one step, which the
                    // following check then uses.
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.ledScore].SyncIdString.WatchString = tempStr = BitModel.LEDScoreSyncId != null ? BitModel.LEDScoreSyncId.ToString() : "-";
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.ledScore].TickString.WatchString = BitModel.LEDScoreTick != null ? BitModel.LEDScoreTick.ToString() : "-";
                    if (!string.IsNullOrEmpty(tempStr) && !string.Equals(tempStr, "-") && !SyncIdList.Contains(tempStr))
                    {
                        SyncIdList.Add(tempStr);
                    }

                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.sensorScore].SyncIdString.WatchString = tempStr = BitModel.SensorScoreSyncId != null ? BitModel.SensorScoreSyncId.ToString() : "-";
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.sensorScore].TickString.WatchString = BitModel.SensorScoreTick != null ? BitModel.SensorScoreTick.ToString() : "-";
                    if (!string.IsNullOrEmpty(tempStr) && !string.Equals(tempStr, "-") && !SyncIdList.Contains(tempStr))
                    {
                        SyncIdList.Add(tempStr);
                    }

                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.sensorLinearity].SyncIdString.WatchString = tempStr = BitModel.SensorLinearitySyncId != null ? BitModel.SensorLinearitySyncId.ToString() : "-";
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.sensorLinearity].TickString.WatchString = BitModel.SensorLinearityTick != null ? BitModel.SensorLinearityTick.ToString() : "-";
                    if (!string.IsNullOrEmpty(tempStr) && !string.Equals(tempStr, "-") && !SyncIdList.Contains(tempStr))
                    {
                        SyncIdList.Add(tempStr);
                    }

                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.ledStuckOn].SyncIdString.WatchString = tempStr = BitModel.LEDStuckOnSyncId != null ? BitModel.LEDStuckOnSyncId.ToString() : "-";
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.ledStuckOn].TickString.WatchString = BitModel.LEDStuckOnTick != null ? BitModel.LEDStuckOnTick.ToString() : "-";
                    if (!string.IsNullOrEmpty(tempStr) && !string.Equals(tempStr, "-") && !SyncIdList.Contains(tempStr))
                    {
                        SyncIdList.Add(tempStr);
                    }
                    // Example: a total of 7 shows "Reading Total: 7"; a null total clears the
                    // extra text.
                    if (BitModel.LEDStuckOnTotal != null)
                    {
                        stringBuilder.Clear();
                        stringBuilder.Append("Reading Total: ");
                        stringBuilder.Append(BitModel.LEDStuckOnTotal);
                        BITPacketInformationTable[(int)BITPacketInformationTableTypes.ledStuckOn].AdditionalInfoString.WatchString = stringBuilder.ToString();
                    }
                    else
                    {
                        BITPacketInformationTable[(int)BITPacketInformationTableTypes.ledStuckOn].AdditionalInfoString.WatchString = string.Empty;
                    }

                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.sensorNoise].SyncIdString.WatchString = tempStr = BitModel.SensorNoiseSyncId != null ? BitModel.SensorNoiseSyncId.ToString() : "-";
                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.sensorNoise].TickString.WatchString = BitModel.SensorNoiseTick != null ? BitModel.SensorNoiseTick.ToString() : "-";
                    if (!string.IsNullOrEmpty(tempStr) && !string.Equals(tempStr, "-") && !SyncIdList.Contains(tempStr))
                    {
                        SyncIdList.Add(tempStr);
                    }

                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.exceptions].TickString.WatchString = BitModel.ExceptionTick != null ? BitModel.ExceptionTick.ToString() : "-";

                    // A null list clears the text. A non-null list is rebuilt only when the model
                    // flags it, so an unchanged list leaves the text as last written.
                    if (BitModel.Exceptions != null)
                    {
                        if (BitModel.BITExceptionNeedsUpdate == true)
                        {
                            stringBuilder.Clear();
                            // Joins with ", " between items but not after the last, e.g. three
                            // exceptions a, b, c give "a, b, c".
                            for (int j = 0; j < BitModel.Exceptions.Count(); j++)
                            {
                                stringBuilder.Append(BitModel.Exceptions[j]);
                                if (j < BitModel.Exceptions.Count() - 1)
                                    stringBuilder.Append(", ");
                            }
                            BITPacketInformationTable[(int)BITPacketInformationTableTypes.exceptions].AdditionalInfoString.WatchString = stringBuilder.ToString();
                            BitModel.BITExceptionNeedsUpdate = false;
                        }
                    }
                    else
                    {
                        BITPacketInformationTable[(int)BITPacketInformationTableTypes.exceptions].AdditionalInfoString.WatchString = string.Empty;
                    }

                    BITPacketInformationTable[(int)BITPacketInformationTableTypes.crc].TickString.WatchString = BitModel.CRCTick != null ? BitModel.CRCTick.ToString() : "-";
                    // Shows the saved and calculated values on two lines separated by "\n", with
                    // localized labels.
                    if (BitModel.CRCSaved != null)
                    {
                        if (BitModel.BITCRCNeedsUpdate == true)
                        {
                            stringBuilder.Clear();
                            stringBuilder.Append(LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITCRCSaved)));
                            stringBuilder.Append(": ");
                            stringBuilder.Append(BitModel.CRCSaved);
                            stringBuilder.Append("\n");
                            stringBuilder.Append(LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.VisualizationBITCRCCalculated)));
                            stringBuilder.Append(": ");
                            stringBuilder.Append(BitModel.CRCCalculated);
                            BITPacketInformationTable[(int)BITPacketInformationTableTypes.crc].AdditionalInfoString.WatchString = stringBuilder.ToString();
                        }
                        // The flag is reset whenever a saved value exists, whether or not the text
                        // was rebuilt.
                        BitModel.BITCRCNeedsUpdate = false;
                    }
                    else
                    {
                        BITPacketInformationTable[(int)BITPacketInformationTableTypes.crc].AdditionalInfoString.WatchString = string.Empty;
                    }

                    // Copy the following 3 arrays locally
                    List<int>  tempSensorScore = null;
                    // Each copy is used both for the Count check and for the read that follows, so
                    // both see the same contents.
                    List<bool> tempSensorLinearity = null;
                    List<int>  tempLedStuckOn = null;

                    if (BitModel.SensorScore != null)
                        tempSensorScore = new List<int>(BitModel.SensorScore);
                    if (BitModel.SensorLinearity != null)
                        tempSensorLinearity = new List<bool>(BitModel.SensorLinearity);
                    if (BitModel.LEDStuckOn != null)
                        tempLedStuckOn = new List<int>(BitModel.LEDStuckOn);

                    // Walks the sensor rows, not the data; a sensor with no matching entry in a
                    // copied list shows "-".
                    for (int i = 0; i < SensorTable.Count; i++)
                    {
                        if (tempSensorScore != null && tempSensorScore.Count > i)
                        {
                            SensorTable[i].SensorScoreString.WatchString = tempSensorScore[i].ToString();
                        }
                        else
                        {
                            SensorTable[i].SensorScoreString.WatchString = "-";
                        }
                        if (tempSensorLinearity != null && tempSensorLinearity.Count > i)
                        {
                            SensorTable[i].SensorLinearityPassedString.WatchString = tempSensorLinearity[i].ToString();
                        }
                        else
                        {
                            SensorTable[i].SensorLinearityPassedString.WatchString = "-";
                        }
                        if (tempLedStuckOn != null && tempLedStuckOn.Count > i)
                        {
                            SensorTable[i].LEDStuckOnReadingString.WatchString = tempLedStuckOn[i].ToString();
                        }
                        else
                        {
                            SensorTable[i].LEDStuckOnReadingString.WatchString = "-";
                        }

                        // Values above -1 are divided by 1024.0 and shown with P2. Example: 512
                        // gives 0.5, shown as 50.00 % in an invariant-style format, and with
                        // NoiseFailureThreshold 40 it fails because 0.5 > 0.40. A value of -1
                        // shows "-" and never fails.
                        double? tempMinVal = (BitModel.SensorNoiseSensorMin[i] > -1) ? (double?)((double)BitModel.SensorNoiseSensorMin[i]/ 1024.0) : null;
                        SensorTable[i].SensorNoiseMinString.WatchString = tempMinVal != null ? string.Format("{0:P2}", tempMinVal) : "-";
                        SensorTable[i].SensorNoiseMinFailsThreshold = tempMinVal != null ? (tempMinVal > (NoiseFailureThreshold/100.0)) : false;

                        double? tempMaxVal = (BitModel.SensorNoiseSensorMax[i] > -1) ? (double?)((double)BitModel.SensorNoiseSensorMax[i] / 1024.0) : null;
                        SensorTable[i].SensorNoiseMaxString.WatchString = tempMaxVal != null ? string.Format("{0:P2}", tempMaxVal) : "-";
                        SensorTable[i].SensorNoiseMaxFailsThreshold = tempMaxVal != null ? (tempMaxVal > (NoiseFailureThreshold/100.0)) : false;

                        // Same handling as min and max, for the average.
                        double? tempAvgVal = (BitModel.SensorNoiseSensorAverage[i] > -1 ) ? (double?)(BitModel.SensorNoiseSensorAverage[i] / 1024.0) : null;
                        SensorTable[i].SensorNoiseAverageString.WatchString = tempAvgVal != null ? string.Format("{0:P2}", tempAvgVal) : "-";
                        SensorTable[i].SensorNoiseAverageFailsThreshold = tempAvgVal != null ? (tempAvgVal > (NoiseFailureThreshold / 100.0)) : false;
                        // Shown as a raw count with no "-" substitution.
                        SensorTable[i].SensorNoiseCountString.WatchString = BitModel.SensorNoiseSensorAverageGotDataCount[i].ToString();
                    }

                    // Copied so every LED entry in this pass reads from one snapshot of the
                    // model's list.
                    List<BITLEDScoreStatusAndNoise> tempBitData = null;
                    if (BitModel.BITData != null)
                        tempBitData = new List<BITLEDScoreStatusAndNoise>(BitModel.BITData);

                    // Led Tables
                    for (int i = 0; i < BITLedList.Count; i++)
                    {
                        // With no data yet, each LED gets an entry with zero score, marked neither
                        // dead, expected nor received, so the view resets instead of keeping old
                        // values.
                        if (BitModel.BITData != null)
                        {
                            BITLedList[i].Update(tempBitData[i], NoiseFailureThreshold);
                        }
                        else
                        {
                            BITLedList[i].Update(new BITLEDScoreStatusAndNoise(i, NumSensors)
                            {
                                LedScore = 0,
                                IsLedDead = false,
                                WasDataExpected = false,
                                WasDataReceived = false
                            }, NoiseFailureThreshold);
                        }
                    }

                    // Summary Table
                    if (BitModel.CBITNeedsUpdating == true)
                    {
                        // The CBIT row is rewritten only when the model flags a new report; it
                        // covers the range, LED stuck-on and sensor noise tests.
                        BITSummaryTable[(int)BITSummaryTableTypes.cbit].TickString.WatchString = BitModel.CBITTick != null ? BitModel.CBITTick.ToString() : "-";

                        BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestFault.WatchString = BitModel.CBITOutOfRangeFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnTestFault.WatchString = BitModel.CBITLEDStuckOnFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseTestFault.WatchString = BitModel.CBITSensorNoiseFault.ToString();
                        // ForceWatchStringChanged notifies even when the text is "True" again, so
                        // a repeated fault is still shown; the count increases once per flagged
                        // report with that fault.
                        if (BitModel.CBITOutOfRangeFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeErrorBits = BitModel.CBITOutOfRangeErrorBits;
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestLEDScore = BitModel.CBITOutOfRangeLEDScore;
                        }   
                        else
                        {
                            // A passing test resets error bits and LED score so an earlier fault's
                            // details are not left on screen.
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeErrorBits = BITSummaryErrorBits.None;
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestLEDScore = 0;
                        }
                        if (BitModel.CBITLEDStuckOnFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnErrorBits = BitModel.CBITLEDStuckOnErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnErrorBits = BITSummaryErrorBits.None;
                        }

                        if (BitModel.CBITSensorNoiseFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseErrorBits = BitModel.CBITSensorNoiseErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseErrorBits = BITSummaryErrorBits.None;
                        }

                        // The six result and data cells show "-" for a test that did not fault;
                        // for a faulted test they are filled from the model's arrays, which must
                        // hold at least six items.
                        for (int i = 0; i < 6; i++)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestResults[i] = BitModel.CBITOutOfRangeFault == false ? "-" : BitModel.CBITOutOfRangeResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].RangeTestData[i] = BitModel.CBITOutOfRangeFault == false ? "-" : BitModel.CBITOutOfRangeScore[i].ToString();

                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnTestResults[i] = BitModel.CBITLEDStuckOnFault == false ? "-" : BitModel.CBITLEDStuckOnResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].LEDStuckOnTestData[i] = BitModel.CBITLEDStuckOnFault == false ? "-" : BitModel.CBITLEDStuckOnADC[i].ToString();

                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseTestResults[i] = BitModel.CBITSensorNoiseFault == false ? "-" : BitModel.CBITSensorNoiseResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.cbit].SensorNoiseTestData[i] = BitModel.CBITSensorNoiseFault == false ? "-" : BitModel.CBITSensorNoiseValue[i].ToString();
                        }

                        // Cleared so the next Update leaves this row alone until the model flags a
                        // new CBIT report.
                        BitModel.CBITNeedsUpdating = false;
                    }

                    if (BitModel.PBITNeedsUpdating == true)
                    {
                        // PBIT adds linearity, CRC and exception tests to the CBIT set.
                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].TickString.WatchString = BitModel.PBITTick != null ? BitModel.PBITTick.ToString() : "-";

                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].LinearityTestFault.WatchString = BitModel.PBITLinearityFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestFault.WatchString = BitModel.PBITOutOfRangeFault.ToString();
                        // The CRC fault is only shown as text; it has no counter, error bits or
                        // forced notification.
                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].CRCTestFault.WatchString = BitModel.PBITCRCFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnTestFault.WatchString = BitModel.PBITLEDStuckOnFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseTestFault.WatchString = BitModel.PBITFSensorNoiseFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.pbit].ExceptionTestFault.WatchString = BitModel.PBITExceptionFault.ToString();

                        if (BitModel.PBITLinearityFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LinearityTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LinearityTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LinearityErrorBits = BitModel.PBITLinearityErrorBits;
                        } 
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LinearityErrorBits = BITSummaryErrorBits.None;
                        }
                        if (BitModel.PBITOutOfRangeFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeErrorBits = BitModel.PBITOutOfRangeErrorBits;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestLEDScore = BitModel.PBITOutOfRangeLEDScore;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeErrorBits = BITSummaryErrorBits.None;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestLEDScore = 0;
                        }
                        if (BitModel.PBITLEDStuckOnFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnErrorBits = BitModel.PBITLEDStuckOnErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnErrorBits = BITSummaryErrorBits.None;
                        }

                        if (BitModel.PBITFSensorNoiseFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseErrorBits = BitModel.PBITSensorNoiseErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseErrorBits = BITSummaryErrorBits.None;
                        }

                        if (BitModel.PBITExceptionFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].ExceptionTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].ExceptionTestFaultCount.WatchInt += 1;
                            // Each known fault kind is shown by membership in the model's PBIT
                            // exception list.
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].HardFaultException = BitModel.PBITExceptions.Contains(BITExceptionTypes.hardFault);
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].MemoryFaultException = BitModel.PBITExceptions.Contains(BITExceptionTypes.memFault);
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].BusFaultException = BitModel.PBITExceptions.Contains(BITExceptionTypes.busFault);
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].UsageFaultException = BitModel.PBITExceptions.Contains(BITExceptionTypes.usageFault);
                        }
                        else
                        {
                            // Without an exception fault all four kinds are cleared, whatever the
                            // list still holds.
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].HardFaultException = false;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].MemoryFaultException = false;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].BusFaultException = false;
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].UsageFaultException = false;
                        }
                        

                        // Same six-cell rule as CBIT, plus linearity results; CRC and exceptions
                        // have no per-cell data.
                        for (int i = 0; i < 6; i++)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LinearityTestResults[i] = BitModel.PBITLinearityFault == false ? "-" : BitModel.PBITLinearityResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestResults[i] = BitModel.PBITOutOfRangeFault == false ? "-" : BitModel.PBITOutOfRangeResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].RangeTestData[i] = BitModel.PBITOutOfRangeFault == false ? "-" : BitModel.PBITOutOfRangeScore[i].ToString();

                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnTestResults[i] = BitModel.PBITLEDStuckOnFault == false ? "-" : BitModel.PBITLEDStuckOnResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].LEDStuckOnTestData[i] = BitModel.PBITLEDStuckOnFault == false ? "-" : BitModel.PBITLEDStuckOnADC[i].ToString();

                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseTestResults[i] = BitModel.PBITFSensorNoiseFault == false ? "-" : BitModel.PBITSensorNoiseResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.pbit].SensorNoiseTestData[i] = BitModel.PBITFSensorNoiseFault == false ? "-" : BitModel.PBITSensorNoiseValue[i].ToString();
                        }

                        // Consumed, so the PBIT row changes only on the next flagged report.
                        BitModel.PBITNeedsUpdating = false;
                    }

                    if (BitModel.IBITNeedsUpdating == true)
                    {
                        // IBIT covers linearity, range, LED stuck-on and sensor noise, with no CRC
                        // or exception tests.
                        BITSummaryTable[(int)BITSummaryTableTypes.ibit].TickString.WatchString = BitModel.IBITTick != null ? BitModel.IBITTick.ToString() : "-";

                        BITSummaryTable[(int)BITSummaryTableTypes.ibit].LinearityTestFault.WatchString = BitModel.IBITLinearityFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestFault.WatchString = BitModel.IBITOutOfRangeFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnTestFault.WatchString = BitModel.IBITLEDStuckOnFault.ToString();
                        BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseTestFault.WatchString = BitModel.IBITFSensorNoiseFault.ToString();

                        if (BitModel.IBITLinearityFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LinearityTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LinearityTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LinearityErrorBits = BitModel.IBITLinearityErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LinearityErrorBits = BITSummaryErrorBits.None;
                        }
                        if (BitModel.IBITOutOfRangeFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeErrorBits = BitModel.IBITOutOfRangeErrorBits;
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestLEDScore = BitModel.IBITOutOfRangeLEDScore;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeErrorBits = BITSummaryErrorBits.None;
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestLEDScore = 0;
                        }
                        if (BitModel.IBITLEDStuckOnFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnErrorBits = BitModel.IBITLEDStuckOnErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnErrorBits = BITSummaryErrorBits.None;
                        }
                        if (BitModel.IBITFSensorNoiseFault == true)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseTestFault.ForceWatchStringChanged();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseTestFaultCount.WatchInt += 1;
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseErrorBits = BitModel.IBITSensorNoiseErrorBits;
                        }
                        else
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseErrorBits = BITSummaryErrorBits.None;
                        }


                        // Same six-cell rule as PBIT without the CRC and exception parts.
                        for (int i = 0; i < 6; i++)
                        {
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LinearityTestResults[i] = BitModel.IBITLinearityFault == false ? "-" : BitModel.IBITLinearityResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestResults[i] = BitModel.IBITOutOfRangeFault == false ? "-" : BitModel.IBITOutOfRangeResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].RangeTestData[i] = BitModel.IBITOutOfRangeFault == false ? "-" : BitModel.IBITOutOfRangeScore[i].ToString();

                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnTestResults[i] = BitModel.IBITLEDStuckOnFault == false ? "-" : BitModel.IBITLEDStuckOnResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].LEDStuckOnTestData[i] = BitModel.IBITLEDStuckOnFault == false ? "-" : BitModel.IBITLEDStuckOnADC[i].ToString();

                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseTestResults[i] = BitModel.IBITFSensorNoiseFault == false ? "-" : BitModel.IBITSensorNoiseResults[i].ToString();
                            BITSummaryTable[(int)BITSummaryTableTypes.ibit].SensorNoiseTestData[i] = BitModel.IBITFSensorNoiseFault == false ? "-" : BitModel.IBITSensorNoiseValue[i].ToString();
                        }
                        // Consumed, so the IBIT row changes only on the next flagged report.
                        BitModel.IBITNeedsUpdating = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list on the UI thread from the buffer service, keeping "-" first so the
        /// no-selection entry survives a refresh.
        /// </summary>
        public async Task RefreshSyncIdList()
        {
            await UIThreadHelper.RunAsync(() =>
            {
                SyncIdList.Clear();
                SyncIdList.Add("-");
                // Ids are converted with ToString, matching the text the CurrentSyncId
                // subscription parses back with Convert.ToUInt64.
                List<UInt64> tempIdList = dataService.getBITDataSyncIds();
                for (int i = 0; i < tempIdList.Count; i++)
                {
                    SyncIdList.Add(tempIdList[i].ToString());
                }
            });
        }

        /// <summary>
        /// Builds one BITViewModel per LED on the UI thread and gives each a zone and the starting
        /// index of that zone, taken from the vertical count at each end of the bar.
        /// </summary>
        private async Task InitBITLedList(int numSensors, int totalNumLEDs, int totalVertLEDs, LedBarOrientation orientation)
        {
            // Init Table
            await UIThreadHelper.RunAsync(() =>
            {
                BITLedList.Clear();
                for (int i = 0; i < totalNumLEDs; i++)
                {
                    LedBarZone zone;
                    // LEDs split into a vertical run at the start, a middle run and a vertical run
                    // at the end. Example: 20 LEDs with 4 vertical gives 0–3 Zone1, 4–15 Zone2 and
                    // 16–19 Zone3.
                    if (i < totalVertLEDs)
                        zone = LedBarZone.Zone1;
                    else if (i >= totalVertLEDs && i < totalNumLEDs - totalVertLEDs)
                        zone = LedBarZone.Zone2;
                    else
                        zone = LedBarZone.Zone3;

                    // localIndex is the first index of the LED's zone: 0 for Zone1, totalVertLEDs
                    // for Zone2 and totalNumLEDs - totalVertLEDs for Zone3 (0, 4 and 16 in the
                    // example above).
                    int localIndex = 0;
                    if (zone == LedBarZone.Zone1 || zone == LedBarZone.Zone3)
                    {
                        if (zone == LedBarZone.Zone3)
                            localIndex = totalNumLEDs - totalVertLEDs;
                    }
                    else
                    {
                        localIndex = totalVertLEDs;
                    }

                    // Owned by dDisposables, so each entry is disposed on the next device change.
                    BITLedList.Add(new BITViewModel(i, zone, orientation, localIndex, numSensors).DisposeWith(dDisposables));
                }
            });
        }

        #region Properties
        /// <summary>
        /// Setter is private and raising, because the setup subscription watches
        /// DataService.DeviceModel through this property.
        /// </summary>
        public VisualizationBufferService DataService
        {
            get => dataService;
            private set => this.RaiseAndSetIfChanged(ref dataService, value);
        }

        /// <summary>
        /// Set during device setup and read by Update and the RefreshDebugData command; it raises
        /// no change notification.
        /// </summary>
        public BITModel BitModel { get; set; }

        /// <summary>
        /// Number of active cameras from the configuration, used only to size the placeholder LED
        /// entries in Update.
        /// </summary>
        public int NumSensors { get; set; }

        /// <summary>
        /// Gates Update; set true only after device setup completes and false on every device
        /// change.
        /// </summary>
        public bool BITSupported
        {
            get => bitSupported;
            private set => this.RaiseAndSetIfChanged(ref bitSupported, value);
        }

        public bool BITShowVisual
        {
            get => bitShowVisual;
            set => this.RaiseAndSetIfChanged(ref bitShowVisual, value);
        }

        public bool NotBITShowVisual
        {
            get => notbitShowVisual;
            set => this.RaiseAndSetIfChanged(ref notbitShowVisual, value);
        }

        /// <summary>
        /// Bound as the list of selectable ids; Update and RefreshSyncIdList add to it, and Dispose
        /// sets it to null.
        /// </summary>
        public ReactiveList<string> SyncIdList
        {
            get => syncIdList;
            set => this.RaiseAndSetIfChanged(ref syncIdList, value);
        }

        /// <summary>
        /// Holds "-" for no selection, "" when the buffer key has no listed id, or a numeric id as
        /// text.
        /// </summary>
        public string CurrentSyncId
        {
            get => currentSyncId;
            set => this.RaiseAndSetIfChanged(ref currentSyncId, value);
        }

        /// <summary>
        /// Percent value; Update compares noise fractions against it divided by 100 and passes it
        /// unchanged to each LED entry.
        /// </summary>
        public double NoiseFailureThreshold
        {
            get => noiseFailureThreshold;
            set => this.RaiseAndSetIfChanged(ref noiseFailureThreshold, value);
        }

        /// <summary>
        /// Mirrors whether the HidDebug compiler option is set, so the view can show debug-only
        /// parts.
        /// </summary>
        public bool DebugFirmware
        {
            get => debugFirmware;
            set => this.RaiseAndSetIfChanged(ref debugFirmware, value);
        }
        #endregion

        #region Disposable
        /// <summary>
        /// The disposed flag makes repeated calls do nothing here, while base.Dispose is still
        /// called each time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Lists are emptied before being set to null; the null-conditional calls let
                    // this run when a property is already null.
                    SensorTable?.Clear();
                    SyncIdList?.Clear();
                    BITLedList?.Clear();
                    BITPacketInformationTable?.Clear();

                    SensorTable = null;
                    SyncIdList = null;
                    BITLedList = null;
                    BITPacketInformationTable = null;

                    // Disposes per-device items first, then the subscriptions that live as long as
                    // the view model.
                    dDisposables.Dispose();
                    disposables.Dispose();
                }
                disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
