namespace SelbeVio.Dashboard.Visualization.Models
{
    using ReactiveUI;
    using SelbeVio.Dashboard.Diagnostics.ViewModels;
    using SelbeVio.Dashboard.Visualization.Services;
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using static SelbeVio.Dashboard.Visualization.ViewModels.VisualizationViewModel;
    using Splat;

    /// <summary>
    /// Defines the <see cref="SensorModelCollection" />
    /// </summary>
    public class SensorModelCollection : ReactiveObject, IDisposable
    {
        #region Fields

        private readonly IReactiveDeviceMonitor monitor;

        /// <summary>
        /// Defines the gotAngleData
        /// </summary>
        private bool gotAngleData = true;

        /// <summary>
        /// Defines a value indicating whether gotLedData
        /// </summary>
        private bool gotLedData = true;

        /// <summary>
        /// Defines the sensorList
        /// </summary>
        private ReactiveList<SensorModel> sensorList = new ReactiveList<SensorModel>();

        /// <summary>
        /// Defines the keepSensorDataOnScreen
        /// </summary>
        private bool keepSensorDataOnScreen;

        /// <summary>
        /// Defines the keepDebugLedDataOnScreen
        /// </summary>
        private bool keepDebugLedDataOnScreen;

        /// <summary>
        /// Defines the keepDebugLedVisualOnScreen
        /// </summary>
        private bool keepDebugLedVisualOnScreen;

        /// <summary>
        /// Defines the sensorListUpdating
        /// </summary>
        private bool sensorListUpdating;

        private CompositeDisposable disposables = new CompositeDisposable();
        private CompositeDisposable deviceDisposables = new CompositeDisposable();

        /// <summary>
        /// Defines the disposed
        /// </summary>
        private bool disposed;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorModelCollection"/> class.
        /// </summary>
        public SensorModelCollection(VisualizationBufferService bufferService)
        {
            // Only a service resolved here is added to disposables and disposed with this
            // collection. A service passed in is left to its owner.
            DataService = bufferService ?? ((IDependencyResolver)Locator.CurrentMutable).GetService<VisualizationBufferService>().DisposeWith(disposables);

            monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();

            DataService.WhenAnyValue(d => d.DeviceModel.SensorsNeedsUpdating)
            .Subscribe(d =>
            {
                if (d)
                {
                    // The flag is cleared before anything else, so a later true from the device
                    // model raises a fresh change and triggers another pass. The false this write
                    // produces is ignored by the check above.
                    DataService.DeviceModel.SensorsNeedsUpdating = false;

                    //Make sure we have an updated device model.
                    if (DataService.DeviceModel.SensorDictionary != null)
                    {
                        // An empty dictionary leaves the sensor list as it is. The update flag has
                        // already been cleared.
                        if (DataService.DeviceModel.SensorDictionary?.Count > 0)
                        {
                            //Update the sensorlist to the proper size if not done so already.
                            var maxSens = DataService.DeviceModel.NumTotalCameras;
                            // The list is rebuilt only when the sensor count differs or the model
                            // was flagged as changed. Otherwise the existing SensorModel instances
                            // and their blob state are kept.
                            if (SensorList.Count != maxSens || DataService.DeviceModelChanged == true)
                            {
                                // This is cleared before the rebuild, so the rebuild is not
                                // repeated on the next pass unless the model is flagged again.
                                DataService.DeviceModelChanged = false;
                                try
                                {
                                    // While this is true, OnAngleReport and OnLedDeltaReport skip
                                    // their updates, so they never index a list that is being
                                    // cleared and refilled. The finally block resets it even if a
                                    // SensorModel constructor throws.
                                    SensorListUpdating = true;
                                    SensorList.Clear();
                                    for (var x = 0; x < maxSens; x++)
                                    {
                                        SensorList.Add(new SensorModel(x, MAX_SHAPES, DataService.DeviceModel));
                                    }

                                    // Only indices present in the dictionary are activated and
                                    // positioned. Other slots keep the defaults from the
                                    // SensorModel constructor, and keys at or above maxSens are
                                    // ignored.
                                    for (var x = 0; x < maxSens; x++)
                                    {
                                        if (DataService.DeviceModel.SensorDictionary.ContainsKey(x))
                                        {
                                            //Activate and bless the sensors.
                                            SensorList[x].IsUsed = true;
                                            // If X or Y carries a fraction, the cast truncates
                                            // toward zero, so 12.7 becomes 12.
                                            SensorList[x].ScreenXPos = (int)DataService.DeviceModel.SensorDictionary[x].X;
                                            SensorList[x].ScreenYPos = (int)DataService.DeviceModel.SensorDictionary[x].Y;
                                            // SensorsLedDebugFlags is indexed by sensor number, so
                                            // it needs an entry for every dictionary key below
                                            // maxSens.
                                            SensorList[x].DebugLedToggleEnabled = DataService.DeviceModel.SensorsLedDebugFlags[x] != 0 ? true : false;
                                        }
                                    }
                                }
                                finally
                                {
                                    SensorListUpdating = false;
                                }
                            }

                            //BELDAZA MOD*
                            //Update the sensors current blob locations
                            if (DataService.DeviceModel.BELDAZABlobs != null)
                            {
                                if ((DataService.DeviceModel.BELDAZABlobs)?.Sensors.Count > 0)
                                {
                                    for (int s = 0; s < DataService.DeviceModel.BELDAZABlobs.Sensors.Count; s++)
                                    {
                                        //Make sure we don't update before its initialized
                                        if (s > SensorList.Count - 1)
                                        {
                                            break;
                                        }
                                        // The blob models are rebuilt from scratch on each pass,
                                        // so the list size always equals the report's blob count
                                        // for that sensor.
                                        SensorList[s].BeldazaBlobList.Clear();
                                        for (int b = 0; b < DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs.Count; b++)
                                        {
                                            SensorList[s].BeldazaBlobList.Add(new BlobModel(s, b));
                                            SensorList[s].BeldazaBlobList[b].BlobId = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].BlobId;
                                            SensorList[s].BeldazaBlobList[b].BlobTransprency = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].Transparency;
                                            SensorList[s].BeldazaBlobList[b].BlobEntryAngle = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].EntryAngle;
                                            SensorList[s].BeldazaBlobList[b].BlobExitAngle = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].ExitAngle;
                                            SensorList[s].BeldazaBlobList[b].BlobEntryValid = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].EntryValid;
                                            SensorList[s].BeldazaBlobList[b].BlobExitValid = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].ExitValid;
                                            SensorList[s].BeldazaBlobList[b].BlobWidth = DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].BlobWidth;
                                            // A blob with both angles zero is kept in the list but
                                            // hidden.
                                            if (DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].EntryAngle == 0 && DataService.DeviceModel.BELDAZABlobs.Sensors[s].Blobs[b].ExitAngle == 0) //BELDAZA MOD*
                                            {
                                                SensorList[s].BeldazaBlobList[b].BlobVisible = false;
                                            }
                                            else
                                            {
                                                SensorList[s].BeldazaBlobList[b].BlobVisible = true;
                                            }
                                        }

                                    }
                                }
                            }

                        }
                    }
                }
            }).DisposeWith(disposables);

            // Set up subscriptions.
            DataService
                .BufferAngleReportObservable
                .Subscribe(x =>
                {
                    // An exception thrown inside an Rx subscriber ends the subscription, so it is
                    // swallowed to keep later reports flowing.
                    try
                    {
                        OnAngleReport(x);
                    }
                    catch { }
                })
                .DisposeWith(disposables);

            DataService
                .BufferLedDeltaReportObservable
                .Subscribe(x =>
                {
                    // Swallowed for the same reason as the angle handler, so one bad LED report
                    // does not stop all later ones.
                    try
                    {
                        OnLedDeltaReport(x);
                    }
                    catch { }
                })
                .DisposeWith(disposables);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the DataService
        /// </summary>
        private VisualizationBufferService DataService { get; set; }

        /// <summary>
        /// Gets or sets the SensorList
        /// </summary>
        public ReactiveList<SensorModel> SensorList
        {
            get { return sensorList; }
            set { this.RaiseAndSetIfChanged(ref sensorList, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether KeepSensorDataOnScreen
        /// </summary>
        public bool KeepSensorDataOnScreen
        {
            get { return keepSensorDataOnScreen; }
            set { this.RaiseAndSetIfChanged(ref keepSensorDataOnScreen, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether KeepDebugLedDataOnScreen
        /// </summary>
        public bool KeepDebugLedDataOnScreen
        {
            get { return keepDebugLedDataOnScreen; }
            set { this.RaiseAndSetIfChanged(ref keepDebugLedDataOnScreen, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether KeepDebugLedVisualOnScreen
        /// </summary>
        public bool KeepDebugLedVisualOnScreen
        {
            get { return keepDebugLedVisualOnScreen; }
            set { this.RaiseAndSetIfChanged(ref keepDebugLedVisualOnScreen, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SensorListUpdating
        /// </summary>
        public bool SensorListUpdating
        {
            get { return sensorListUpdating; }
            set { this.RaiseAndSetIfChanged(ref sensorListUpdating, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The ClearVisibleProperties
        /// </summary>
        /// <param name="MarkInsteadOfClearPersistantBlobs">The MarkInsteadOfClearPersistantBlobs<see cref="bool"/></param>
        public void ClearVisibleProperties(bool MarkInsteadOfClearPersistantBlobs = false)
        {
            if (SensorList != null)
            {
                for (int s = 0; s < SensorList.Count; s++)
                {
                    // The got flags are set by incoming reports and reset at the end of every
                    // call. So each call only sees whether data arrived since the previous call.
                    // Both start true, so the first call never hides anything.
                    if (!gotLedData)
                    {
                        SensorList[s].DebugLedCollection.Visibility = false;
                    }

                    for (int b = 0; b < SensorList[s].BlobList.Count; b++)
                    {
                        // Only clear blobs on screen if we didn't get new ones
                        // Or if we are told to clear them.
                        if (!gotAngleData)
                        {
                            // With no fresh angle data, blobs are either kept and marked
                            // persistent or hidden, depending on the caller. Only BlobList is
                            // touched here, not BeldazaBlobList.
                            if (MarkInsteadOfClearPersistantBlobs)
                            {
                                //Mark the blob persistant so it doesn't dissapear next time the buffer gets checked and clears all blobs.
                                SensorList[s].BlobList[b].BlobPersistant = true;
                            }
                            else
                            {
                                SensorList[s].BlobList[b].BlobVisible = false;
                            }
                        }
                        else
                        {
                            //By default- blobs are persistant, its up to the sensor data to determine if they are not to be persistant.
                            //This is useful for - for example - only showing one blob that moves between two sensors... not two.
                            SensorList[s].BlobList[b].BlobPersistant = false;
                        }
                    }
                }
            }
            // This reset must come after the loop, because the loop reads both flags.
            gotAngleData = false;
            gotLedData = false;
        }

        /// <summary>
        /// The OnAngleReport
        /// </summary>
        /// <param name="anglesReport">The anglesReport<see cref="SelbeVio.Models.SelbeVioAngle"/></param>
        private void OnAngleReport(SelbeVio.Models.SelbeVioAngle anglesReport)
        {
            // This is set even when the report is skipped during a rebuild. ClearVisibleProperties
            // then treats it as fresh data and does not hide or mark blobs.
            gotAngleData = true;

            if (!SensorListUpdating)
            {
                // An empty report means no blobs anywhere, so every blob is hidden without
                // touching positions.
                if (anglesReport.Sensors.Count == 0)
                {
                    for (var a = 0; a < SensorList.Count; a++)
                    {
                        for (var b = 0; b < SensorList[a].BlobList.Count; b++)
                        {
                            SensorList[a].BlobList[b].BlobVisible = false;
                        }
                    }
                }
                else
                {
                    // A report whose sensor count differs from the list is ignored whole, because
                    // its indices may not match the current layout.
                    if (anglesReport.Sensors.Count == SensorList.Count)
                    {
                        for (var i = 0; i < anglesReport.Sensors.Count; i++)
                        {
                            //update the actual x,y positions
                            SensorList[i].ActualXPos = anglesReport.Sensors[i].ActualXPos;
                            SensorList[i].ActualYPos = anglesReport.Sensors[i].ActualYPos;
                            SensorList[i].ScreenXPos = anglesReport.Sensors[i].ScreenXPos;
                            SensorList[i].ScreenYPos = anglesReport.Sensors[i].ScreenYPos;


                            // Slots beyond the report's blob count are hidden, and report blobs
                            // beyond BlobList's size are dropped. For example, with 4 slots and 2
                            // reported blobs, slots 0 and 1 are shown and slots 2 and 3 are
                            // hidden.
                            for (var b = 0; b < SensorList[i].BlobList.Count; b++)
                            {
                                if (b < (anglesReport.Sensors[i]?.Blobs.Count ?? 0))
                                {
                                    SensorList[i].BlobList[b].BlobVisible = true;
                                    SensorList[i].BlobList[b].BlobId = anglesReport.Sensors[i].Blobs[b].BlobId;
                                    SensorList[i].BlobList[b].BlobTransprency = anglesReport.Sensors[i].Blobs[b].Transparency;
                                    SensorList[i].BlobList[b].BlobWidth = anglesReport.Sensors[i].Blobs[b].BlobWidth;
                                    SensorList[i].BlobList[b].BlobEntryAngle = anglesReport.Sensors[i].Blobs[b].EntryAngle;
                                    SensorList[i].BlobList[b].BlobExitAngle = anglesReport.Sensors[i].Blobs[b].ExitAngle;
                                    SensorList[i].BlobList[b].BlobEntryValid = anglesReport.Sensors[i].Blobs[b].EntryValid;
                                    SensorList[i].BlobList[b].BlobExitValid = anglesReport.Sensors[i].Blobs[b].ExitValid;
                                }
                                else
                                {
                                    SensorList[i].BlobList[b].BlobVisible = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The OnLedDeltaReport
        /// </summary>
        /// <param name="ledDeltaReport">The ledDeltaReport<see cref="SelbeVio.Models.SelbeVioLedDelta"/></param>
        private void OnLedDeltaReport(SelbeVio.Models.SelbeVioLedDelta ledDeltaReport)
        {
            //Make sure we are not updating the sensor list anywhere, if so do not update.
            if (ledDeltaReport.LedDelta.Count > 0)
            {
                // An LED report with no deltas does not count as LED data, so
                // ClearVisibleProperties can still hide the LED views.
                gotLedData = true;
                //Make sure we are not updating anywhere
                if (ledDeltaReport.SensorId < SensorList.Count && !SensorListUpdating)
                {
                    // The first report for a sensor turns its debug toggle on once. After that,
                    // the toggle is left to the user.
                    if (!SensorList[ledDeltaReport.SensorId].Initialized)
                    {
                        SensorList[ledDeltaReport.SensorId].Initialized = true;
                        if (!SensorList[ledDeltaReport.SensorId].DebugLedToggleEnabled)
                        {
                            SensorList[ledDeltaReport.SensorId].DebugLedToggleEnabled = true;
                        }
                    }
                    // Only the reported sensor's LED view stays visible, so at most one is shown
                    // at a time.
                    for (int x = 0; x < SensorList.Count; x++)
                    {
                        if (x == ledDeltaReport.SensorId)
                        {
                            SensorList[x].DebugLedCollection.UpdateData(ledDeltaReport);
                            SensorList[x].DebugLedCollection.Visibility = true; //only update visibility of the report we are showing.
                        }
                        else
                        {
                            SensorList[x].DebugLedCollection.Visibility = false;
                        }
                    }

                    if (DataService?.DeviceModel != null)
                    {
                        // The device model keeps the last report's full-transfer state.
                        DataService.DeviceModel.FullLEDData = ledDeltaReport.FullDataTransfer;
                    }
                }
            }
        }

        #endregion
        
        #region Destructors

        /// <summary>
        /// The Dispose
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!disposed)
            {
                if (disposing)
                {
                    SensorList?.Clear();
                    // Setting the list to null raises a property change, so bound views drop the
                    // list.
                    SensorList = null;

                    deviceDisposables.Dispose();
                    // This ends the device-model and report subscriptions and disposes a service
                    // resolved in the constructor.
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Releases the resources used by the <see cref="SensorModelCollection"/>.
        /// </summary>
        ~SensorModelCollection()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
