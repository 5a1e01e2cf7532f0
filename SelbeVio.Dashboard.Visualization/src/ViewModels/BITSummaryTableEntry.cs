/*
 * Holds the live state of one BIT summary row for a given BIT type and sensor count: tick and
 * per-test fault text, per-test fault counters, per-sensor result and data lists, error-bit values
 * and four fault-exception flags. The constructor sizes the seven per-sensor lists to the sensor
 * count and fills them with "-". ClearSummaryData later resets every value in place to the same
 * placeholders and zeros, and it relies on those lists still holding that many entries. The
 * LiveWatch cells share one CompositeDisposable. Dispose empties and drops the lists before
 * releasing the cells, after which the row must not be cleared again.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class BITSummaryTableEntry : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Captured once in the constructor and reused by ClearSummaryData as the loop bound. It is
        /// not updated when a list property is replaced, so any replacement list must hold at least
        /// this many entries.
        /// </summary>
        private int numberOfSensors;

        public BITSummaryTableEntry(string bitType, int numSensors)
        {
            // The disposables field is declared further down, but as a field initializer it
            // already exists at this point.
            this.bitType = bitType;
            numberOfSensors = numSensors;

            this.TickString = new LiveWatchString("-").DisposeWith(disposables);
            this.LinearityTestFault = new LiveWatchString("-").DisposeWith(disposables);
            this.RangeTestFault = new LiveWatchString("-").DisposeWith(disposables);
            this.CRCTestFault = new LiveWatchString("-").DisposeWith(disposables);            
            this.LEDStuckOnTestFault = new LiveWatchString("-").DisposeWith(disposables);
            this.SensorNoiseTestFault = new LiveWatchString("-").DisposeWith(disposables);
            this.ExceptionTestFault = new LiveWatchString("-").DisposeWith(disposables);

            // LiveWatchInt defaults to 0, which equals its stored previous value, so the counters
            // start without a highlight, unlike the "-" text cells.
            this.LinearityTestFaultCount = new LiveWatchInt().DisposeWith(disposables);
            this.RangeTestFaultCount = new LiveWatchInt().DisposeWith(disposables);
            this.CRCTestFaultCount = new LiveWatchInt().DisposeWith(disposables);
            this.LEDStuckOnTestFaultCount = new LiveWatchInt().DisposeWith(disposables);
            this.SensorNoiseTestFaultCount = new LiveWatchInt().DisposeWith(disposables);
            this.ExceptionTestFaultCount = new LiveWatchInt().DisposeWith(disposables);

            // These replace the single-entry lists made by the field initializers, and each setter
            // raises a change notification for the replacement.
            LinearityTestResults = new ReactiveList<string>();
            RangeTestResults = new ReactiveList<string>();
            RangeTestData = new ReactiveList<string>();
            LEDStuckOnTestResults = new ReactiveList<string>();
            LEDStuckOnTestData = new ReactiveList<string>();
            SensorNoiseTestResults = new ReactiveList<string>();
            SensorNoiseTestData = new ReactiveList<string>();

            // For numSensors = 3, each of the seven lists ends up with three "-" entries. Zero or
            // a negative count leaves them all empty.
            for (int i = 0; i < numSensors; i++)
            {
                this.LinearityTestResults.Add("-");
                this.RangeTestResults.Add("-");
                this.RangeTestData.Add("-");
                this.LEDStuckOnTestResults.Add("-");
                this.LEDStuckOnTestData.Add("-");
                this.SensorNoiseTestResults.Add("-");
                this.SensorNoiseTestData.Add("-");
            }
        }

        /// <summary>
        /// Resets the row to its freshly constructed look without creating new objects, so bindings
        /// to the cells and lists keep working. Text cells holding something other than "-", and
        /// counters that were non-zero, register a change and highlight for about 1.5 seconds.
        /// Cells already at their placeholder register no new change.
        /// </summary>
        public void ClearSummaryData()
        {
            this.TickString.WatchString = "-";
            this.LinearityTestFault.WatchString = "-";
            this.RangeTestFault.WatchString = "-";
            this.CRCTestFault.WatchString = "-";
            this.LEDStuckOnTestFault.WatchString = "-";
            this.SensorNoiseTestFault.WatchString = "-";
            this.ExceptionTestFault.WatchString = "-";
            this.LinearityTestFaultCount.WatchInt = 0;
            this.RangeTestFaultCount.WatchInt = 0;
            this.CRCTestFaultCount.WatchInt = 0;
            this.LEDStuckOnTestFaultCount.WatchInt = 0;
            this.SensorNoiseTestFaultCount.WatchInt = 0;
            this.ExceptionTestFaultCount.WatchInt = 0;
            LinearityErrorBits = BITSummaryErrorBits.NoErrors;
            RangeTestLEDScore = 0;
            RangeErrorBits = BITSummaryErrorBits.NoErrors;
            LEDStuckOnErrorBits = BITSummaryErrorBits.NoErrors;
            SensorNoiseErrorBits = BITSummaryErrorBits.NoErrors;
            HardFaultException = false;
            MemoryFaultException = false;
            BusFaultException = false;
            UsageFaultException = false;

            // Writes by index rather than clearing, so each list keeps its length. A list shorter
            // than numberOfSensors, or one set to null by Dispose, makes this throw.
            for (int i = 0; i < numberOfSensors; i++)
            {
                this.LinearityTestResults[i] = "-";
                this.RangeTestResults[i] = "-";
                this.RangeTestData[i] = "-";
                this.LEDStuckOnTestResults[i] = "-";
                this.LEDStuckOnTestData[i] = "-";
                this.SensorNoiseTestResults[i] = "-";
                this.SensorNoiseTestData[i] = "-";
            }
        }

        /// <summary>
        /// Filled only from the constructor argument, written straight to the field so no
        /// notification fires during construction.
        /// </summary>
        private string bitType;
        public string BITType
        {
            get { return bitType; }
            private set { this.RaiseAndSetIfChanged(ref bitType, value); }
        }

        public LiveWatchString TickString { get; set; }

        /// <summary>
        /// Text and count are separate objects, so each highlights on its own when ClearSummaryData
        /// or a caller changes it.
        /// </summary>
        public LiveWatchString LinearityTestFault { get; set; }

        public LiveWatchInt LinearityTestFaultCount { get; set; }

        public LiveWatchString RangeTestFault { get; set; }

        public LiveWatchInt RangeTestFaultCount { get; set; }

        public LiveWatchString CRCTestFault { get; set; }

        public LiveWatchInt CRCTestFaultCount { get; set; }

        public LiveWatchString LEDStuckOnTestFault { get; set; }

        public LiveWatchInt LEDStuckOnTestFaultCount { get; set; }

        public LiveWatchString SensorNoiseTestFault { get; set; }

        public LiveWatchInt SensorNoiseTestFaultCount { get; set; }

        public LiveWatchString ExceptionTestFault { get; set; }

        public LiveWatchInt ExceptionTestFaultCount { get; set; }

        /// <summary>
        /// The single "-" entry is only visible until the constructor replaces this list.
        /// </summary>
        private ReactiveList<string> linearityTestResults = new ReactiveList<string>() { "-" };
        public ReactiveList<string> LinearityTestResults
        {
            get { return linearityTestResults; }
            set { this.RaiseAndSetIfChanged(ref linearityTestResults, value); }
        }

        /// <summary>
        /// Starts at NoErrors, the same value ClearSummaryData restores, so a fresh row and a
        /// cleared row read the same.
        /// </summary>
        private BITSummaryErrorBits linearityErrorBits = BITSummaryErrorBits.NoErrors;
        public BITSummaryErrorBits LinearityErrorBits
        {
            get { return linearityErrorBits; }
            set { this.RaiseAndSetIfChanged(ref linearityErrorBits, value); }
        }

        private ReactiveList<string> rangeTestResults = new ReactiveList<string>() { "-" };
        public ReactiveList<string> RangeTestResults
        {
            get { return rangeTestResults; }
            set { this.RaiseAndSetIfChanged(ref rangeTestResults, value); }
        }

        /// <summary>
        /// After construction it has the same length as RangeTestResults, and ClearSummaryData
        /// resets both at each sensor index. The same holds for the LED stuck-on and sensor noise
        /// data lists.
        /// </summary>
        private ReactiveList<string> rangeTestData = new ReactiveList<string>() { "-" };
        public ReactiveList<string> RangeTestData
        {
            get { return rangeTestData; }
            set { this.RaiseAndSetIfChanged(ref rangeTestData, value); }
        }

        private uint rangeTestLEDScore = 0;
        public uint RangeTestLEDScore
        {
            get { return rangeTestLEDScore; }
            set { this.RaiseAndSetIfChanged(ref rangeTestLEDScore, value); }
        }

        private BITSummaryErrorBits rangeErrorBits = BITSummaryErrorBits.NoErrors;
        public BITSummaryErrorBits RangeErrorBits
        {
            get { return rangeErrorBits; }
            set { this.RaiseAndSetIfChanged(ref rangeErrorBits, value); }
        }

        private ReactiveList<string> ledStuckOnTestResults = new ReactiveList<string>() { "-" };
        public ReactiveList<string> LEDStuckOnTestResults
        {
            get { return ledStuckOnTestResults; }
            set { this.RaiseAndSetIfChanged(ref ledStuckOnTestResults, value); }
        }

        private ReactiveList<string> ledStuckOnTestData = new ReactiveList<string>() { "-" };
        public ReactiveList<string> LEDStuckOnTestData
        {
            get { return ledStuckOnTestData; }
            set { this.RaiseAndSetIfChanged(ref ledStuckOnTestData, value); }
        }

        private BITSummaryErrorBits ledStuckOnErrorBits = BITSummaryErrorBits.NoErrors;
        public BITSummaryErrorBits LEDStuckOnErrorBits
        {
            get { return ledStuckOnErrorBits; }
            set { this.RaiseAndSetIfChanged(ref ledStuckOnErrorBits, value); }
        }

        private ReactiveList<string> sensorNoiseTestResults = new ReactiveList<string>() { "-" };
        public ReactiveList<string> SensorNoiseTestResults
        {
            get { return sensorNoiseTestResults; }
            set { this.RaiseAndSetIfChanged(ref sensorNoiseTestResults, value); }
        }

        private ReactiveList<string> sensorNoiseTestData = new ReactiveList<string>() { "-" };
        public ReactiveList<string> SensorNoiseTestData
        {
            get { return sensorNoiseTestData; }
            set { this.RaiseAndSetIfChanged(ref sensorNoiseTestData, value); }
        }

        private BITSummaryErrorBits sensorNoiseErrorBits = BITSummaryErrorBits.NoErrors;
        public BITSummaryErrorBits SensorNoiseErrorBits
        {
            get { return sensorNoiseErrorBits; }
            set { this.RaiseAndSetIfChanged(ref sensorNoiseErrorBits, value); }
        }

        /// <summary>
        /// Set through its public setter. ClearSummaryData sets this flag and the other three
        /// exception flags back to false.
        /// </summary>
        private bool hardFaultException;
        public bool HardFaultException
        {
            get { return hardFaultException; }
            set { this.RaiseAndSetIfChanged(ref hardFaultException, value); }
        }

        private bool memoryFaultException;
        public bool MemoryFaultException
        {
            get { return memoryFaultException; }
            set { this.RaiseAndSetIfChanged(ref memoryFaultException, value); }
        }

        private bool busFaultException;
        public bool BusFaultException
        {
            get { return busFaultException; }
            set { this.RaiseAndSetIfChanged(ref busFaultException, value); }
        }

        private bool usageFaultException;
        public bool UsageFaultException
        {
            get { return usageFaultException; }
            set { this.RaiseAndSetIfChanged(ref usageFaultException, value); }
        }

        private bool disposed;
        private System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();
        /// <summary>
        /// Runs at most once because of the disposed flag. With disposing true, it empties each
        /// per-sensor list, then nulls it through its setter so bound views are notified of the
        /// null. Finally it disposes every LiveWatch cell, stopping their 100 ms timers. The
        /// null-conditional calls tolerate a list that a caller has already set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    LinearityTestResults?.Clear();
                    RangeTestResults?.Clear();
                    RangeTestData?.Clear();
                    LEDStuckOnTestResults?.Clear();
                    LEDStuckOnTestData?.Clear();
                    SensorNoiseTestResults?.Clear();
                    SensorNoiseTestData?.Clear();
                    LinearityTestResults = null;
                    RangeTestResults = null;
                    RangeTestData = null;
                    LEDStuckOnTestResults = null;
                    LEDStuckOnTestData = null;
                    SensorNoiseTestResults = null;
                    SensorNoiseTestData = null;
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Passes false, so the finalizer only marks the object disposed and touches none of the
        /// lists or cells.
        /// </summary>
        ~BITSummaryTableEntry()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        /// <summary>
        /// Suppressing finalization after a full dispose means the finalizer's limited path never
        /// runs later for this object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
