/*
 * Keeps a per-LED and per-sensor snapshot of built-in-test results, fed by the observables of a
 * buffer service. The constructor sizes every list from the sensor and LED counts, plus fixed
 * six-entry lists for the CBIT, PBIT and IBIT summaries, and only then subscribes one handler per
 * report stream. Each detail handler passes a clone of a non-null report to a private On... method
 * that overwrites the matching fields, and treats a null report as a reset of those fields.
 * Summary handlers ignore nulls and raise a public NeedsUpdating flag that the class itself never
 * lowers. All subscriptions and per-LED objects share one CompositeDisposable, which Dispose
 * releases.
 */
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Visualization;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Models;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class BITModel : IDisposable
    {
        // Model from which this object gets data and adds them to the buffer
        private VisualizationBufferService dataService = Locator.Current.GetService<VisualizationBufferService>();

        /// <summary>
        /// Fixed at construction. These counts bound every per-sensor and per-LED loop, so each
        /// incoming report list must hold at least this many entries or indexing throws.
        /// </summary>
        private int numSensors;
        private int numLEDs;

        /// <summary>
        /// Per-LED defaults that are never written after construction. The null-report handlers
        /// copy their values back into BITData to reset it.
        /// </summary>
        private List<BITLEDScoreStatusAndNoise> emptyBitData;
        /// <summary>
        /// numSensors zeros, used to rebuild SensorScore when a report arrives after the list was
        /// set to null.
        /// </summary>
        private List<int> emptySensorScoreData;

        #region BIT model variables
        /// <summary>
        /// One entry per LED, created in index order with the LED index and the sensor count.
        /// Report handlers write into these entries in place and never replace the list.
        /// </summary>
        public List<BITLEDScoreStatusAndNoise> BITData { get; set; }

        /// <summary>
        /// One score per sensor. It becomes null after a null sensor-score report or ClearDebugData
        /// and is recreated on the next report.
        /// </summary>
        public List<int> SensorScore { get; set; }

        /// <summary>
        /// One flag per sensor. Like SensorScore, it can be null between a reset and the next
        /// linearity report.
        /// </summary>
        public List<bool> SensorLinearity { get; set; }

        /// <summary>
        /// One reading per sensor. It can be null between a reset and the next stuck-on report.
        /// </summary>
        public List<int> LEDStuckOn { get; set; }

        /// <summary>
        /// Not created in the constructor, so it stays null until the first exception report and
        /// again after a null one.
        /// </summary>
        public List<BITExceptionTypes> Exceptions { get; set; }

        /// <summary>
        /// Lowest qualifying noise reading seen for each sensor across all LEDs in the latest
        /// report, or -1 when no reading qualified.
        /// </summary>
        public List<int> SensorNoiseSensorMin { get; set; }

        public List<int> SensorNoiseSensorMax { get; set; }

        /// <summary>
        /// Holds a running sum while a noise report is being processed and the mean once it
        /// finishes.
        /// </summary>
        public List<double> SensorNoiseSensorAverage { get; set; }

        /// <summary>
        /// Number of qualifying readings per sensor. The average is only divided when this is above
        /// zero.
        /// </summary>
        public List<int> SensorNoiseSensorAverageGotDataCount { get; set; }
        #endregion

        #region BIT Reports Tick Numbers and Syc Numbers
        /// <summary>
        /// The SyncId and Tick pairs below come from the latest report of each kind. They are null
        /// before the first report, after a null report and after ClearDebugData.
        /// </summary>
        public int? OpticalRangeSyncId { get; private set; }

        public long? OpticalRangeTick { get; private set; }

        public int? LEDScoreSyncId { get; private set; }

        public long? LEDScoreTick { get; private set; }

        public int? SensorScoreSyncId { get; private set; }

        public long? SensorScoreTick { get; private set; }

        public int? SensorLinearitySyncId { get; private set; }

        public long? SensorLinearityTick { get; private set; }

        public int? LEDStuckOnSyncId { get; private set; }

        public long? LEDStuckOnTick { get; private set; }

        /// <summary>
        /// Total count taken from the stuck-on report. It is reset together with the stuck-on sync
        /// id and tick.
        /// </summary>
        public int? LEDStuckOnTotal { get; private set; }

        public int? SensorNoiseSyncId { get; private set; }

        public long? SensorNoiseTick { get; private set; }

        public long? ExceptionTick { get; private set; }

        public long? CRCTick { get; private set; }

        /// <summary>
        /// Both CRC values have public setters, yet the CRC handler also writes them and a null CRC
        /// report sets them to null.
        /// </summary>
        public uint? CRCSaved { get; set; }

        public uint? CRCCalculated { get; set; }

        /// <summary>
        /// Set to true on every exception emission, null or not, and never set back to false by
        /// this class.
        /// </summary>
        public bool BITExceptionNeedsUpdate { get; set; }
         
        /// <summary>
        /// Set to true on every CRC emission, null or not, and never lowered here.
        /// </summary>
        public bool BITCRCNeedsUpdate { get; set; }

        /// <summary>
        /// Null until the first CBIT summary. Null summaries are ignored, so every CBIT value keeps
        /// the last report's data.
        /// </summary>
        public long? CBITTick { get; private set; }

        public bool CBITOutOfRangeFault { get; private set; }

        public bool CBITLEDStuckOnFault { get; private set; }

        public bool CBITSensorNoiseFault { get; private set; }

        public bool CBITExceptionFault { get; private set; }

        /// <summary>
        /// Error bits are copied as whole values from the report sections.
        /// </summary>
        public BITSummaryErrorBits CBITOutOfRangeErrorBits { get; private set; }

        public BITSummaryErrorBits CBITLEDStuckOnErrorBits { get; private set; }

        public BITSummaryErrorBits CBITSensorNoiseErrorBits { get; private set; }

        /// <summary>
        /// The CBIT, PBIT and IBIT result lists each hold exactly six entries, fixed in the
        /// constructor and independent of numSensors.
        /// </summary>
        public List<bool> CBITOutOfRangeResults { get; private set; }

        public List<uint> CBITOutOfRangeScore { get; private set; }

        public List<bool> CBITLEDStuckOnResults { get; private set; }

        public List<uint> CBITLEDStuckOnADC { get; private set; }

        public List<bool> CBITSensorNoiseResults { get; private set; }

        public List<uint> CBITSensorNoiseValue { get; private set; }

        /// <summary>
        /// Taken from the out-of-range section's TotalLEDScore.
        /// </summary>
        public uint CBITOutOfRangeLEDScore { get; private set; }

        /// <summary>
        /// Raised after each CBIT summary is applied. Only the public setter can lower it.
        /// </summary>
        public bool CBITNeedsUpdating { get; set; }

        /// <summary>
        /// Null until the first PBIT summary. As with CBIT, later null summaries leave every PBIT
        /// value as it was.
        /// </summary>
        public long? PBITTick { get; private set; }

        public bool PBITLinearityFault { get; private set; }

        public bool PBITOutOfRangeFault { get; private set; }

        public bool PBITCRCFault { get; private set; }

        public bool PBITLEDStuckOnFault { get; private set; }

        public bool PBITFSensorNoiseFault { get; private set; }

        public bool PBITExceptionFault { get; private set; }

        public BITSummaryErrorBits PBITLinearityErrorBits { get; private set; }

        public BITSummaryErrorBits PBITOutOfRangeErrorBits { get; private set; }

        public BITSummaryErrorBits PBITLEDStuckOnErrorBits { get; private set; }

        public BITSummaryErrorBits PBITSensorNoiseErrorBits { get; private set; }

        public List<bool> PBITLinearityResults { get; private set; }

        public List<bool> PBITOutOfRangeResults { get; private set; }

        public List<uint> PBITOutOfRangeScore { get; private set; }

        public List<bool> PBITLEDStuckOnResults { get; private set; }

        public List<uint> PBITLEDStuckOnADC { get; private set; }

        public List<bool> PBITSensorNoiseResults { get; private set; }

        public List<uint> PBITSensorNoiseValue { get; private set; }

        public uint PBITOutOfRangeLEDScore { get; private set; }

        /// <summary>
        /// Not preallocated. It holds the list taken from the latest PBIT summary clone, so it is
        /// null until one arrives.
        /// </summary>
        public List<BITExceptionTypes> PBITExceptions { get; private set; }
        
        /// <summary>
        /// Raised after each PBIT summary is applied and never lowered here.
        /// </summary>
        public bool PBITNeedsUpdating { get; set; }

        /// <summary>
        /// Null until the first IBIT summary. IBIT carries no CRC or exception indicators, unlike
        /// PBIT.
        /// </summary>
        public long? IBITTick { get; private set; }

        public bool IBITLinearityFault { get; private set; }

        public bool IBITOutOfRangeFault { get; private set; }

        public bool IBITLEDStuckOnFault { get; private set; }

        public bool IBITFSensorNoiseFault { get; private set; }

        public BITSummaryErrorBits IBITLinearityErrorBits { get; private set; }

        public BITSummaryErrorBits IBITOutOfRangeErrorBits { get; private set; }

        public BITSummaryErrorBits IBITLEDStuckOnErrorBits { get; private set; }

        public BITSummaryErrorBits IBITSensorNoiseErrorBits { get; private set; }

        public List<bool> IBITLinearityResults { get; private set; }

        public List<bool> IBITOutOfRangeResults { get; private set; }

        public List<uint> IBITOutOfRangeScore { get; private set; }

        public List<bool> IBITLEDStuckOnResults { get; private set; }

        public List<uint> IBITLEDStuckOnADC { get; private set; }

        public List<bool> IBITSensorNoiseResults { get; private set; }

        public List<uint> IBITSensorNoiseValue { get; private set; }

        public uint IBITOutOfRangeLEDScore { get; private set; }

        /// <summary>
        /// Raised after each IBIT summary is applied and never lowered here.
        /// </summary>
        public bool IBITNeedsUpdating { get; set; }
        #endregion

        #region Dispose Support
        // Flag: Has Dispose already been called?
        private bool disposed = false;
        /// <summary>
        /// Owns every subscription and every BITLEDScoreStatusAndNoise created in the constructor,
        /// including the template entries.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing after the first.
            if (!disposed)
            {
                // On the finalizer path, disposing is false, so no managed objects are touched and
                // only the flag is set.
                if (disposing)
                {
                    // Dispose of any managed resources
                    emptyBitData?.Clear();
                    emptySensorScoreData?.Clear();

                    // Each list is cleared before its reference is dropped, so any other holder of
                    // the same list instance also sees it empty.
                    BITData?.Clear();
                    SensorScore?.Clear();
                    SensorLinearity?.Clear();
                    LEDStuckOn?.Clear();
                    Exceptions?.Clear();
                    SensorNoiseSensorMin?.Clear();
                    SensorNoiseSensorMax?.Clear();
                    SensorNoiseSensorAverage?.Clear();
                    SensorNoiseSensorAverageGotDataCount?.Clear();

                    CBITOutOfRangeResults?.Clear();
                    CBITOutOfRangeScore?.Clear();
                    CBITLEDStuckOnResults?.Clear();
                    CBITLEDStuckOnADC?.Clear();
                    CBITSensorNoiseResults?.Clear();
                    CBITSensorNoiseValue?.Clear();

                    PBITLinearityResults?.Clear();
                    PBITOutOfRangeResults?.Clear();
                    PBITOutOfRangeScore?.Clear();
                    PBITLEDStuckOnResults?.Clear();
                    PBITLEDStuckOnADC?.Clear();
                    PBITSensorNoiseResults?.Clear();
                    PBITSensorNoiseValue?.Clear();

                    IBITLinearityResults?.Clear();
                    IBITOutOfRangeResults?.Clear();
                    IBITOutOfRangeScore?.Clear();
                    IBITLEDStuckOnResults?.Clear();
                    IBITLEDStuckOnADC?.Clear();
                    IBITSensorNoiseResults?.Clear();
                    IBITSensorNoiseValue?.Clear();

                    emptyBitData = null;
                    emptySensorScoreData = null;

                    BITData = null;
                    SensorScore = null;
                    SensorLinearity = null;
                    LEDStuckOn = null;
                    Exceptions = null;
                    SensorNoiseSensorMin = null;
                    SensorNoiseSensorMax = null;
                    SensorNoiseSensorAverage = null;
                    SensorNoiseSensorAverageGotDataCount = null;

                    CBITOutOfRangeResults = null;
                    CBITOutOfRangeScore = null;
                    CBITLEDStuckOnResults = null;
                    CBITLEDStuckOnADC = null;
                    CBITSensorNoiseResults = null;
                    CBITSensorNoiseValue = null;

                    PBITLinearityResults = null;
                    PBITOutOfRangeResults = null;
                    PBITOutOfRangeScore = null;
                    PBITLEDStuckOnResults = null;
                    PBITLEDStuckOnADC = null;
                    PBITSensorNoiseResults = null;
                    PBITSensorNoiseValue = null;

                    IBITLinearityResults = null;
                    IBITOutOfRangeResults = null;
                    IBITOutOfRangeScore = null;
                    IBITLEDStuckOnResults = null;
                    IBITLEDStuckOnADC = null;
                    IBITSensorNoiseResults = null;
                    IBITSensorNoiseValue = null;

                    // Disposing last ends every report subscription, so no handler can run against
                    // the nulled lists afterwards.
                    disposables.Dispose();
                }
                // Set on both paths, so a later finalizer call also does nothing.
                disposed = true;
            }
        }

        // Destructor calls dispose. See link on why it's here:
        // https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
        ~BITModel()
        {
            // Passing false keeps the finalizer away from managed objects, which may already be
            // finalized.
            Dispose(false);
        }

        // Implement IDisposable.
        public void Dispose()
        {
            // Managed cleanup runs first. Finalization is then suppressed because nothing is left
            // for the finalizer to do.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// Constructer of the BIT Model
        /// </summary>
        public BITModel(int numSensors, int numLEDs)
        {
            // Both counts must be stored before any list is sized or any subscription is made,
            // because the handlers index by them.
            this.numSensors = numSensors;
            this.numLEDs = numLEDs;

            // The template entries are built the same way as BITData, so each LED index has a
            // matching default.
            emptyBitData = new List<BITLEDScoreStatusAndNoise>();
            // Populating the empty BIT data
            for (int i = 0; i < this.numLEDs; i++)
            {
                // DisposeWith registers each entry with the shared CompositeDisposable.
                emptyBitData.Add(new BITLEDScoreStatusAndNoise(i, this.numSensors).DisposeWith(disposables));
            }

            // A separate set of objects from the templates. Resets copy values from the templates,
            // so the two lists never share an entry.
            BITData = new List<BITLEDScoreStatusAndNoise>();

            // Populating the data
            for (int i = 0; i < this.numLEDs; i++)
            {
                // One live entry per LED index, also owned by the shared disposables.
                BITData.Add(new BITLEDScoreStatusAndNoise(i, this.numSensors).DisposeWith(disposables));
            }

            // For example, with numSensors = 4 this becomes [0, 0, 0, 0].
            emptySensorScoreData = new List<int>();
            for (int i = 0; i < this.numSensors; i++)
            {
                emptySensorScoreData.Add(0);
            }

            // A new int array is zero-filled, so each per-sensor list starts with numSensors
            // default entries that can be written by index.
            SensorScore = new List<int>(new int[numSensors]);
            SensorLinearity = new List<bool>(new bool[numSensors]);
            LEDStuckOn = new List<int>(new int[numSensors]);

            // Populating Sensor Noise for Each Sensor
            SensorNoiseSensorMin = new List<int>(new int[numSensors]);
            // The noise statistics start at zero, not at the -1 "no data" marker, until the first
            // noise report or reset.
            SensorNoiseSensorMax = new List<int>(new int[numSensors]);
            SensorNoiseSensorAverage = new List<double>(new double[numSensors]);
            SensorNoiseSensorAverageGotDataCount = new List<int>(new int[numSensors]);


            // Initializing CBIT model variables
            CBITOutOfRangeResults = new List<bool>(new bool[6]);
            // Six fixed slots, matching the loops to 6 in the summary handlers.
            CBITOutOfRangeScore = new List<uint>(new uint[6]);
            CBITLEDStuckOnResults = new List<bool>(new bool[6]);
            CBITLEDStuckOnADC = new List<uint>(new uint[6]);
            CBITSensorNoiseResults = new List<bool>(new bool[6]);
            CBITSensorNoiseValue = new List<uint>(new uint[6]);


            // Initializing PBIT model variables
            PBITLinearityResults = new List<bool>(new bool[6]);
            PBITOutOfRangeResults = new List<bool>(new bool[6]);
            PBITOutOfRangeScore = new List<uint>(new uint[6]);
            PBITLEDStuckOnResults = new List<bool>(new bool[6]);
            PBITLEDStuckOnADC = new List<uint>(new uint[6]);
            PBITSensorNoiseResults = new List<bool>(new bool[6]);
            PBITSensorNoiseValue = new List<uint>(new uint[6]);


            // Initializing IBIT model variables
            IBITLinearityResults = new List<bool>(new bool[6]);
            IBITOutOfRangeResults = new List<bool>(new bool[6]);
            IBITOutOfRangeScore = new List<uint>(new uint[6]);
            IBITLEDStuckOnResults = new List<bool>(new bool[6]);
            IBITLEDStuckOnADC = new List<uint>(new uint[6]);
            IBITSensorNoiseResults = new List<bool>(new bool[6]);
            IBITSensorNoiseValue = new List<uint>(new uint[6]);

            // Observing changes from the Data Buffer to set defaults
            // This replaces the buffer data with cloned data
            dataService.BITOpticalRangeVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITOpticalRangeReport(x.Clone());
                    else
                    {
                        // A null optical-range report clears the ids and restores each LED's
                        // status list from its template.
                        OpticalRangeSyncId = null;
                        OpticalRangeTick = null;
                        // Loops over BITData.Count, which equals numLEDs, so emptyBitData[i]
                        // always exists.
                        for (int i = 0; i < BITData.Count; i++)
                        {
                            // A new list copies the template elements. Later writes by index
                            // therefore change only BITData's list and never the template.
                            BITData[i].OpticalRangeStatus = new List<BITOpticalRangeType>(emptyBitData[i].OpticalRangeStatus);
                        }
                    }
                    
                }).DisposeWith(disposables);

            // Each LED's score fields are set directly to zero and false on reset, not copied from
            // the template.
            dataService.BITLEDScoreVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITLEDScoreReport(x.Clone());
                    else
                    {
                        // Only the LED score fields are reset here. Optical range and noise data
                        // on the same BITData entries are left alone.
                        LEDScoreSyncId = null;
                        LEDScoreTick = null;

                        // Each LED is reset in place. The BITData entries themselves are kept.
                        for (int i = 0; i < BITData.Count; i++)
                        {
                            BITData[i].LedScore = 0;
                            BITData[i].IsLedDead = false;
                            BITData[i].WasDataExpected = false;
                            BITData[i].WasDataReceived = false;
                        }
                    }
                }).DisposeWith(disposables);

            // A null report drops the whole SensorScore list. OnBITSensorScoreReport recreates it
            // from the zero template.
            dataService.BITSensorScoreVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITSensorScoreReport(x.Clone());
                    else
                    {
                        SensorScoreSyncId = null;
                        SensorScoreTick = null;
                        // Clearing before nulling empties the list for any reader that still holds
                        // it.
                        SensorScore?.Clear();
                        SensorScore = null;
                    }

                }).DisposeWith(disposables);

            // A null report drops SensorLinearity without clearing it first, unlike SensorScore.
            dataService.BITSensorLinearityVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITSensorLinearityReport(x.Clone());
                    else
                    {
                        SensorLinearitySyncId = null;
                        SensorLinearityTick = null;
                        // OnBITSensorLinearityReport rebuilds the list as numSensors false values
                        // when the next report arrives.
                        SensorLinearity = null;
                    }

                }).DisposeWith(disposables);



            // A null report clears the stuck-on ids and total and drops the readings list.
            dataService.BITLEDStuckOnVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITLEDStuckOnReport(x.Clone());
                    else
                    {
                        LEDStuckOnSyncId = null;
                        LEDStuckOnTick = null;
                        LEDStuckOnTotal = null;
                        // OnBITLEDStuckOnReport recreates this list as zeros before filling it.
                        LEDStuckOn = null;
                    }

                }).DisposeWith(disposables);

            // A null noise report restores each LED's noise list and statistics from its template
            // and marks every per-sensor statistic as having no data.
            dataService.BITSensorNoiseVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITSensorNoiseReport(x.Clone());
                    else
                    {
                        SensorNoiseSyncId = null;
                        SensorNoiseTick = null;
                        // Each per-LED noise list is copied from its template so that in-place
                        // writes never reach the template.
                        for (int i = 0; i < BITData.Count; i++)
                        {
                            BITData[i].SensorNoise = new List<SensorNoiseType>(emptyBitData[i].SensorNoise);
                            BITData[i].SensorNoiseLEDMin = emptyBitData[i].SensorNoiseLEDMin;
                            BITData[i].SensorNoiseLEDMax = emptyBitData[i].SensorNoiseLEDMax;
                            BITData[i].SensorNoiseLEDAverage = emptyBitData[i].SensorNoiseLEDAverage;
                            BITData[i].SensorNoiseLEDCount = emptyBitData[i].SensorNoiseLEDCount;
                        }

                        // Reseting recalculated values
                        for (int i = 0; i < this.numSensors; i++)
                        {
                            // The per-sensor lists are overwritten in place, not replaced, so
                            // their length stays numSensors.
                            SensorNoiseSensorAverageGotDataCount[i] = 0;
                            SensorNoiseSensorMin[i] = -1;
                            SensorNoiseSensorMax[i] = -1;
                            SensorNoiseSensorAverage[i] = -1; // Denotes N/A
                        }

                    }

                }).DisposeWith(disposables);

            // Exceptions are replaced on a report and set to null on an empty buffer.
            dataService.BITExceptionVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITExceptionReport(x.Clone());
                    else
                    {
                        ExceptionTick = null;
                        Exceptions = null;
                    }
                    // Raised after either branch, so consumers are signalled on a reset as well as
                    // on new data.
                    BITExceptionNeedsUpdate = true;
                }).DisposeWith(disposables);

            // Same pattern as exceptions: overwrite or null the CRC values, then raise the flag.
            dataService.BITCRCVBufferObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnBITCRCReport(x.Clone());
                    else
                    {
                        CRCTick = null;
                        CRCSaved = null;
                        CRCCalculated = null;
                    }
                    // Raised even when the values were just set to null.
                    BITCRCNeedsUpdate = true;
                }).DisposeWith(disposables);

            // Null CBIT summaries are skipped, so the previous summary stays visible.
            dataService.CBITSummaryObservable
                .Subscribe((x) =>
                {
                    if (x != null)
                        OnCBITSummaryObservable(x.Clone());
                }).DisposeWith(disposables);

            // PBIT follows the same skip-on-null rule as CBIT.
            dataService.PBITSummaryObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnPBITSummaryObservable(x.Clone());
                }).DisposeWith(disposables);

            // IBIT follows the same skip-on-null rule, so IBIT values survive an empty buffer.
            dataService.IBITSummaryObservable
                .Subscribe((x) =>
                {
                    // Updates existing model variables
                    if (x != null)
                        OnIBITSummaryObservable(x.Clone());
                }).DisposeWith(disposables);

        }

        /// <summary>
        /// Returns the detail (non-summary) data to its "no data" state without touching CBIT,
        /// PBIT, IBIT, CRC values or Exceptions, and without any subscription being involved.
        /// </summary>
        public void ClearDebugData()
        {
            // Only the ids and ticks are nulled here. CRCSaved, CRCCalculated and Exceptions keep
            // their values.
            OpticalRangeSyncId = null;
            OpticalRangeTick = null;

            LEDScoreSyncId = null;
            LEDScoreTick = null;

            SensorScoreSyncId = null;
            SensorScoreTick = null;

            SensorLinearitySyncId = null;
            SensorLinearityTick = null;

            LEDStuckOnSyncId = null;
            LEDStuckOnTick = null;
            LEDStuckOnTotal = null;

            SensorNoiseSyncId = null;
            SensorNoiseTick = null;

            ExceptionTick = null;
            CRCTick = null;

            // The null checks allow a second call, or a call after a null report already dropped
            // the list.
            if (SensorScore != null)
            {
                SensorScore.Clear();
                SensorScore = null;
            }

            if (SensorLinearity != null)
            {
                SensorLinearity.Clear();
                SensorLinearity = null;
            }

            if (LEDStuckOn != null)
            {
                LEDStuckOn.Clear();
                LEDStuckOn = null;
            }


            // Indexing by numSensors is possible because the noise statistics lists are never set
            // to null except in Dispose.
            for (int i = 0; i < numSensors; i++)
            {
                SensorNoiseSensorMin[i] = -1;
                SensorNoiseSensorMax[i] = -1;
                SensorNoiseSensorAverage[i] = -1; // Denotes N/A
                SensorNoiseSensorAverageGotDataCount[i] = 0;
            }

            // Each LED entry resets its own state. The entries themselves stay in place.
            for (int i = 0; i < numLEDs; i++)
            {
                BITData[i].Reset();
            }

        }


        /// <summary>
        /// Transposes a sensor-major table into per-LED lists.
        /// </summary>
        private void OnBITOpticalRangeReport(BITOpticalRangeData x)
        {
            // The report is cloned again here, on top of the clone made by the subscription.
            var data = x.Clone();

            OpticalRangeSyncId = data.SyncId;
            OpticalRangeTick = data.Tick;

            // Every LED and sensor index must exist in the report table and in each BITData status
            // list.
            for (int i = 0; i < numLEDs; i++)
            {
                for (int j = 0; j < numSensors; j++)
                {
                    // The report is indexed [sensor][LED]. For example,
                    // data.BITOpticalRangeList[1][2] becomes BITData[2].OpticalRangeStatus[1].
                    BITData[i].OpticalRangeStatus[j] = data.BITOpticalRangeList[j][i];
                }
            }
        }

        /// <summary>
        /// Copies four fields per LED from the report's LED list, which is indexed by LED.
        /// </summary>
        private void OnBITLEDScoreReport(BITLEDScoreData x)
        {
            LEDScoreSyncId = x.SyncId;
            LEDScoreTick = x.Tick;

            // The report's list must hold at least numLEDs entries. Extra entries are ignored.
            for (int i = 0; i < numLEDs; i++)
            {
                BITData[i].LedScore = x.LEDScoreList[i].LEDScore;
                BITData[i].IsLedDead = x.LEDScoreList[i].IsLEDDead;
                BITData[i].WasDataExpected = x.LEDScoreList[i].DataExpected;
                BITData[i].WasDataReceived = x.LEDScoreList[i].DataReceived;
            }
        }

        /// <summary>
        /// Copies numSensors scores into SensorScore, first recreating the list from zeros if a
        /// reset had nulled it.
        /// </summary>
        private void OnBITSensorScoreReport(BITSensorScoreData x)
        {
            // The ids are updated before the list is checked, so they change even if the copy
            // below throws on a short report list.
            SensorScoreSyncId = x.SyncId;
            SensorScoreTick = x.Tick;

            // This comes only once, so if this is null, first initialize to the empty data
            if (SensorScore == null)
                SensorScore = new List<int>(emptySensorScoreData);

            // Now update the sensor ordering
            for (int i = 0; i < numSensors; i++)
                SensorScore[i] = x.SensorScoreList[i];

        }

        /// <summary>
        /// Rebuilds SensorLinearity when a reset had nulled it, then copies one flag per sensor.
        /// </summary>
        private void OnBITSensorLinearityReport(BITSensorLinearityData x)
        {

            SensorLinearitySyncId = x.SyncId;
            SensorLinearityTick = x.Tick;

            // A new bool array gives numSensors false values, so the loop below can assign by
            // index.
            if (SensorLinearity == null)
                SensorLinearity = new List<bool>(new bool[numSensors]);

            // Only the first numSensors entries of the report list are read.
            for (int i = 0; i < numSensors; i++)
            {
                SensorLinearity[i] = x.SensorLinearityList[i];
            }
        }

        /// <summary>
        /// Stores the total and copies one stuck-on reading per sensor, recreating the list as
        /// zeros if it was dropped.
        /// </summary>
        private void OnBITLEDStuckOnReport(BITLEDStuckOnData x)
        {
            LEDStuckOnSyncId = x.SyncId;
            LEDStuckOnTick = x.Tick;
            // The total is taken as reported and is not recomputed from the per-sensor readings.
            LEDStuckOnTotal = x.SensorLEDStuckOnTotal;

            // This comes only once, so if this is null, first initialize to the empty data
            if (LEDStuckOn == null)
                LEDStuckOn = new List<int>(new int[numSensors]);

            // Now update the sensor ordering
            for (int i = 0; i < numSensors; i++)
                LEDStuckOn[i] = x.SensorLEDStuckOnReadingsList[i];
        }

        /// <summary>
        /// Copies the sensor-major noise table into per-LED lists and computes statistics from
        /// qualifying readings only: readings without the absolute flag that both got data and were
        /// expected. Min, max and average are kept for each LED across its sensors and for each
        /// sensor across all LEDs.
        /// </summary>
        private void OnBITSensorNoiseReport(BITSensorNoiseData x)
        {
            // Noise values are read from this extra clone, while the ids come from the report
            // passed in.
            var data = x.Clone();

            SensorNoiseSyncId = x.SyncId;
            SensorNoiseTick = x.Tick;

            // Resetting Sensor Noise for Each Sensor
            for (int i = 0; i < numSensors; i++)
            {
                // Statistics are rebuilt from scratch on every report, so nothing from a previous
                // report carries over. The minimum starts above any reading, so the first
                // qualifying reading sets it.
                SensorNoiseSensorMin[i] = int.MaxValue;
                // The maximum starts at zero and the average starts as a sum of zero, ready for
                // accumulation.
                SensorNoiseSensorMax[i] = 0;
                SensorNoiseSensorAverage[i] = 0;
                SensorNoiseSensorAverageGotDataCount[i] = 0;
            }

            // Example with numSensors = 2: if LED 0 has qualifying readings 5 and 7, its count is
            // 2, its min 5, its max 7 and its average 6.
            for (int i = 0; i < numLEDs; i++)
            {
                // Processing Sensor Noise for Each LED
                List<int> FilteredNoiseValue = new List<int>();
                // Builds the per-LED list and the per-sensor accumulators in a single pass over
                // the table.
                for (int j = 0; j < numSensors; j++)
                {

                    // The report is indexed [sensor][LED], as in the optical range table.
                    this.BITData[i].SensorNoise[j] = data.SensorNoiseList[j][i];

                    // Check if the values are not absolute. Exclude if absolute because it can skew the values
                    if (!this.BITData[i].SensorNoise[j].AbsoluteNoiseValueFlag && BITData[i].SensorNoise[j].GotData &&
                        BITData[i].SensorNoise[j].DataExpected)
                    {
                        // Only readings that pass the filter feed both the per-LED list and the
                        // per-sensor accumulators.
                        FilteredNoiseValue.Add(BITData[i].SensorNoise[j].NoiseValue);
                        // Minimum Sensor Noise per LED
                        if (SensorNoiseSensorMin[j] > this.BITData[i].SensorNoise[j].NoiseValue)
                        {
                            SensorNoiseSensorMin[j] = BITData[i].SensorNoise[j].NoiseValue;
                        }

                        // Maximum Sensor Noise per LED
                        if (SensorNoiseSensorMax[j] < this.BITData[i].SensorNoise[j].NoiseValue)
                        {
                            SensorNoiseSensorMax[j] = BITData[i].SensorNoise[j].NoiseValue;
                        }

                        // Calculate Average Sensor Noise per LED
                        SensorNoiseSensorAverage[j] += BITData[i].SensorNoise[j].NoiseValue;
                        SensorNoiseSensorAverageGotDataCount[j]++;

                    }
                }

                // Set Values for EachLED in LEDx Sensor Noise
                this.BITData[i].SensorNoiseLEDCount = FilteredNoiseValue.Count;
                // LINQ Min, Max and Average throw on an empty sequence, so they are only called
                // when at least one reading qualified.
                if (BITData[i].SensorNoiseLEDCount > 0)
                {
                    this.BITData[i].SensorNoiseLEDMin = FilteredNoiseValue.Min();
                    this.BITData[i].SensorNoiseLEDMax = FilteredNoiseValue.Max();
                    this.BITData[i].SensorNoiseLEDAverage = FilteredNoiseValue.Average();
                }
                else
                {
                    // Null marks an LED with no qualifying readings. This differs from the -1 used
                    // for per-sensor statistics.
                    this.BITData[i].SensorNoiseLEDMin = null;
                    this.BITData[i].SensorNoiseLEDMax = null;
                    this.BITData[i].SensorNoiseLEDAverage = null;
                }
            }

            // Complete Sensor Average Processing
            for (int i = 0; i < numSensors; i++)
            {

                // Example: if sensor 0 got qualifying readings 5 and 3 from two LEDs and an
                // absolute-flagged 9 from a third, its min is 3, its max 5, and its sum of 8 over
                // a count of 2 gives an average of 4.
                if (this.SensorNoiseSensorAverageGotDataCount[i] > 0)
                {
                    // Preventing 0 Division error
                    SensorNoiseSensorAverage[i] = this.SensorNoiseSensorAverage[i] / SensorNoiseSensorAverageGotDataCount[i];
                }
                else
                {
                    // Reset Minimum and Maximum Values
                    SensorNoiseSensorMin[i] = -1;
                    // With no qualifying reading, the int.MaxValue and 0 starting values are
                    // replaced by -1 so they are not shown as real data.
                    SensorNoiseSensorMax[i] = -1;
                    SensorNoiseSensorAverage[i] = -1; // Denotes N/A
                }
            }
        }

        /// <summary>
        /// Replaces the exception list with the report's entries and keeps the same list instance
        /// once one exists.
        /// </summary>
        private void OnBITExceptionReport(BITExceptionData x)
        {
            ExceptionTick = x.Tick;

            // The first report, or the first after a null one, creates the list. Later reports
            // refill it in place.
            if (Exceptions == null)
                Exceptions = new List<BITExceptionTypes>(x.ExceptionList);
            else
            {
                // Clear then AddRange leaves exactly the new report's entries, with no leftovers
                // from the previous report.
                Exceptions.Clear();
                Exceptions.AddRange(x.ExceptionList);
            }
        }
        /// <summary>
        /// Stores the tick and both CRC values as reported. No comparison of the two is made here.
        /// </summary>
        private void OnBITCRCReport(BITCRCData x)
        {
            CRCTick = x.Tick;
            CRCSaved = x.CRCSaved; 
            CRCCalculated = x.CRCCalculated;
        }

        /// <summary>
        /// Maps a CBIT summary onto booleans and six-entry lists and then raises CBITNeedsUpdating.
        /// </summary>
        private void OnCBITSummaryObservable(CBITSummaryReport x)
        {
            CBITTick = x.Tick;

            // Bits
            CBITOutOfRangeFault = (x.BitIndicators.OutOfRangeIndicator == BITSummaryFaultEnum.Fault);
            // Each fault flag is true only when its indicator equals Fault. Any other enum value
            // gives false.
            CBITLEDStuckOnFault = (x.BitIndicators.LEDStuckOnIndicator == BITSummaryFaultEnum.Fault);
            CBITSensorNoiseFault = (x.BitIndicators.SensorNoiseIndicator == BITSummaryFaultEnum.Fault);
            CBITExceptionFault = (x.BitIndicators.ExceptionFaultIndicator == BITSummaryFaultEnum.Fault);

            // Error bits come from each result section of the report, not from the indicators.
            CBITOutOfRangeErrorBits = x.OutOfRangeData.ErrorBits;
            CBITLEDStuckOnErrorBits = x.LEDStuckOnData.ErrorBits;
            CBITSensorNoiseErrorBits = x.SensorNoiseData.ErrorBits;

            // Reads six entries from every result list in the report, which therefore need at
            // least six each.
            for (int i = 0; i < 6; i++)
            {
                // Result entries become booleans by the same equals-Fault test as the indicators.
                CBITOutOfRangeResults[i] = (x.OutOfRangeData.OutRangeResultList[i] == BITSummaryFaultEnum.Fault);
                CBITOutOfRangeScore[i] = x.OutOfRangeData.OutRangeScoreList[i];

                CBITLEDStuckOnResults[i] = (x.LEDStuckOnData.LEDStuckOnResultList[i] == BITSummaryFaultEnum.Fault);
                CBITLEDStuckOnADC[i] = x.LEDStuckOnData.LEDStuckOnADCList[i];

                CBITSensorNoiseResults[i] = (x.SensorNoiseData.SensorNoiseResultList[i] == BITSummaryFaultEnum.Fault);
                CBITSensorNoiseValue[i] = x.SensorNoiseData.SensorNoiseValueList[i];
            }

            // The total LED score is a single value, separate from the six per-entry scores.
            CBITOutOfRangeLEDScore = x.OutOfRangeData.TotalLEDScore;
            // Raised only after every field has been written.
            CBITNeedsUpdating = true;
        }

        /// <summary>
        /// Same mapping as CBIT with two more sections, linearity and CRC, plus the exception list.
        /// </summary>
        private void OnPBITSummaryObservable(PBITSummaryReport x)
        {
            PBITTick = x.Tick;

            // Bits
            PBITLinearityFault = (x.BitIndicators.LinearityTestIndicator == BITSummaryFaultEnum.Fault);
            PBITOutOfRangeFault = (x.BitIndicators.OutOfRangeIndicator == BITSummaryFaultEnum.Fault);
            PBITCRCFault = (x.BitIndicators.CRCIndicator == BITSummaryFaultEnum.Fault);
            PBITLEDStuckOnFault = (x.BitIndicators.LEDStuckOnIndicator == BITSummaryFaultEnum.Fault);
            PBITFSensorNoiseFault = (x.BitIndicators.SensorNoiseIndicator == BITSummaryFaultEnum.Fault);
            PBITExceptionFault = (x.BitIndicators.ExceptionFaultIndicator == BITSummaryFaultEnum.Fault);

            // Linearity error bits exist only for PBIT and IBIT.
            PBITLinearityErrorBits = x.SensorLinearityData.ErrorBits;
            PBITOutOfRangeErrorBits = x.OutOfRangeData.ErrorBits;
            PBITLEDStuckOnErrorBits = x.LEDStuckOnData.ErrorBits;
            PBITSensorNoiseErrorBits = x.SensorNoiseData.ErrorBits;

            // Six entries are read from each of the seven report lists, including linearity.
            for (int i = 0; i < 6; i++)
            {
                PBITLinearityResults[i] = (x.SensorLinearityData.LinearityResultsList[i] == BITSummaryFaultEnum.Fault);
                PBITOutOfRangeResults[i] = (x.OutOfRangeData.OutRangeResultList[i] == BITSummaryFaultEnum.Fault);
                PBITOutOfRangeScore[i] = x.OutOfRangeData.OutRangeScoreList[i];

                PBITLEDStuckOnResults[i] = (x.LEDStuckOnData.LEDStuckOnResultList[i] == BITSummaryFaultEnum.Fault);
                PBITLEDStuckOnADC[i] = x.LEDStuckOnData.LEDStuckOnADCList[i];

                PBITSensorNoiseResults[i] = (x.SensorNoiseData.SensorNoiseResultList[i] == BITSummaryFaultEnum.Fault);
                PBITSensorNoiseValue[i] = x.SensorNoiseData.SensorNoiseValueList[i];
            }

            PBITOutOfRangeLEDScore = x.OutOfRangeData.TotalLEDScore;
            // The list from the cloned report is stored itself, not copied into a list made in the
            // constructor.
            PBITExceptions = x.BitExceptionsList;
            // Raised after all PBIT fields, including the exceptions, have been set.
            PBITNeedsUpdating = true;
        }

        /// <summary>
        /// Maps an IBIT summary the same way as PBIT, but without CRC or exception data.
        /// </summary>
        private void OnIBITSummaryObservable(IBITSummaryReport x)
        {
            IBITTick = x.Tick;

            // Bits
            IBITLinearityFault = (x.BitIndicators.LinearityTestIndicator == BITSummaryFaultEnum.Fault);
            IBITOutOfRangeFault = (x.BitIndicators.OutOfRangeIndicator == BITSummaryFaultEnum.Fault);
            IBITLEDStuckOnFault = (x.BitIndicators.LEDStuckOnIndicator == BITSummaryFaultEnum.Fault);
            IBITFSensorNoiseFault = (x.BitIndicators.SensorNoiseIndicator == BITSummaryFaultEnum.Fault);

            // Four error-bit values, one per IBIT section.
            IBITLinearityErrorBits = x.SensorLinearityData.ErrorBits;
            IBITOutOfRangeErrorBits = x.OutOfRangeData.ErrorBits;
            IBITLEDStuckOnErrorBits = x.LEDStuckOnData.ErrorBits;
            IBITSensorNoiseErrorBits = x.SensorNoiseData.ErrorBits;

            // Reads six entries from each list, as the CBIT and PBIT handlers do.
            for (int i = 0; i < 6; i++)
            {
                IBITLinearityResults[i] = (x.SensorLinearityData.LinearityResultsList[i] == BITSummaryFaultEnum.Fault);
                IBITOutOfRangeResults[i] = (x.OutOfRangeData.OutRangeResultList[i] == BITSummaryFaultEnum.Fault);
                IBITOutOfRangeScore[i] = x.OutOfRangeData.OutRangeScoreList[i];

                IBITLEDStuckOnResults[i] = (x.LEDStuckOnData.LEDStuckOnResultList[i] == BITSummaryFaultEnum.Fault);
                IBITLEDStuckOnADC[i] = x.LEDStuckOnData.LEDStuckOnADCList[i];

                IBITSensorNoiseResults[i] = (x.SensorNoiseData.SensorNoiseResultList[i] == BITSummaryFaultEnum.Fault);
                IBITSensorNoiseValue[i] = x.SensorNoiseData.SensorNoiseValueList[i];
            }

            // Taken from the out-of-range section's TotalLEDScore.
            IBITOutOfRangeLEDScore = x.OutOfRangeData.TotalLEDScore;
            // Raised last, after every IBIT field has been updated.
            IBITNeedsUpdating = true;

        }
    }
}
