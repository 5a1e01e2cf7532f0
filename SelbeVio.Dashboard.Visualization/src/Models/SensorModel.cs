/*
 * Keeps the observable state for one sensor on the dashboard and builds its child models. The
 * constructor fills BlobList with maxShapes blob slots tagged with this sensor's id and creates
 * the debug LED collection from the device model, registering each with the owned
 * CompositeDisposable. Every property setter uses RaiseAndSetIfChanged, so bound views update only
 * on real changes. Dispose clears and drops both blob lists before disposing the registered
 * children.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    /// <summary>
    /// Dashboard state for one sensor: positions, a fixed set of blob slots, an Beldaza blob list that
    /// starts empty, and the debug LED collection. All of these are owned and disposed here.
    /// </summary>
    public class SensorModel : ReactiveObject, IDisposable
    {       
        /// <summary>
        /// Fixes the number of blob slots; nothing here resizes BlobList afterwards.
        /// </summary>
        int maxShapes;

        int sensorId;
        int actualXPos;
        int actualYPos;
        int screenXPos;
        int screenYPos;
        ReactiveList<BlobModel> blobList;
        ReactiveList<BlobModel> beldazaBlobList;
        DebugLedCollectionModel debugLedCollection;
        bool debugLedToggleEnabled;
        bool beldazaToggleEnabled;
        /// <summary>
        /// Blobs are shown by default, while debug LEDs and Beldaza start hidden.
        /// </summary>
        bool blobToggleEnabled = true;
        bool isUsed;

        bool initialized;

        public SensorModel(int id, int maxShapes, VisualizationDeviceModel deviceModel)
        {
            // sensorId must be set before the blobs and debug collection are built, because they
            // read SensorId; assigning it later would tag them all with 0.
            sensorId = id;
            initialized = false;
            this.maxShapes = maxShapes;

            // Initialize our blobs lists.  
            BlobList = new ReactiveList<BlobModel>();
            // Created empty; only BlobList is filled in this constructor.
            BeldazaBlobList = new ReactiveList<BlobModel>();

            // Slots are numbered 0 to maxShapes - 1; a maxShapes of 0 or less leaves BlobList
            // empty.
            for (int x = 0; x < this.maxShapes; x++)
            {
                BlobList.Add(new BlobModel(SensorId, x).DisposeWith(disposables));
            }

            DebugLedCollection = new DebugLedCollectionModel(SensorId, deviceModel).DisposeWith(disposables);
        }

        /// <summary>
        /// Changing SensorId later does not update the ParentId of existing blobs or the debug
        /// collection's SensorId, which were copied at construction.
        /// </summary>
        public int SensorId
        {
            get { return sensorId; }
            set { this.RaiseAndSetIfChanged(ref sensorId, value); }
        }

        /// <summary>
        /// Actual and screen positions are stored separately; no conversion between them happens
        /// here.
        /// </summary>
        public int ActualXPos
        {
            get { return actualXPos; }
            set { this.RaiseAndSetIfChanged(ref actualXPos, value); }
        }

        public int ActualYPos
        {
            get { return actualYPos; }
            set { this.RaiseAndSetIfChanged(ref actualYPos, value); }
        }
        
        public int ScreenXPos
        {
            get {return screenXPos;}
            set { this.RaiseAndSetIfChanged(ref screenXPos, value);}
        }

        public int ScreenYPos
        {
            get { return screenYPos;}
            set { this.RaiseAndSetIfChanged(ref screenYPos, value);}
        }

        public ReactiveList<BlobModel> BlobList
        {
            get { return blobList; }
            set { this.RaiseAndSetIfChanged(ref blobList, value); }
        }

        public ReactiveList<BlobModel> BeldazaBlobList
        {
            get { return beldazaBlobList; }
            set { this.RaiseAndSetIfChanged(ref beldazaBlobList, value); }
        }

        public DebugLedCollectionModel DebugLedCollection
        {
            get { return debugLedCollection; }
            set { this.RaiseAndSetIfChanged(ref debugLedCollection, value); }
        }

        public bool BlobToggleEnabled
        {
            get { return blobToggleEnabled; }
            set { this.RaiseAndSetIfChanged(ref blobToggleEnabled, value); }
        }

        public bool DebugLedToggleEnabled
        {
            get { return debugLedToggleEnabled; }
            set { this.RaiseAndSetIfChanged(ref debugLedToggleEnabled, value); }
        }

        public bool BeldazaToggleEnabled
        {
            get { return beldazaToggleEnabled; }
            set { this.RaiseAndSetIfChanged(ref beldazaToggleEnabled, value); }
        }

        public bool IsUsed
        {
            get { return isUsed; }
            set { this.RaiseAndSetIfChanged(ref isUsed, value); }
        }

        /// <summary>
        /// Starts false from the constructor; nothing in this class sets it to true.
        /// </summary>
        public bool Initialized
        {
            get { return initialized; }
            set { this.RaiseAndSetIfChanged(ref initialized, value); }
        }

        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// DebugLedCollection is not nulled here, but it is disposed along with the blobs through
        /// the CompositeDisposable; the flag keeps a second call from disposing again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of large objects.
                    BlobList?.Clear();
                    BeldazaBlobList?.Clear();

                    BlobList = null;
                    BeldazaBlobList = null;

                    // Dispose of owned disposables.
                    disposables.Dispose();
                }

                // Call last: Indicate that we're finished.
                disposed = true;
            }
        }


        /// <summary>
        /// Runs only if Dispose was never called, and passes false so the children are left to
        /// their own finalizers.
        /// </summary>
        ~SensorModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
