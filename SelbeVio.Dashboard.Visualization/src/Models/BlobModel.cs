/*
 * Observable view state for one blob slot of a sensor: parent sensor id, slot id, transparency,
 * width, entry and exit angles with validity flags, and visibility and persistence flags. Each
 * setter goes through ReactiveUI's RaiseAndSetIfChanged, so bound views are notified only when a
 * value actually changes. The constructor writes the two ids straight into the fields, so no
 * change notification is raised for them. Every other value starts at 0 or false, which leaves a
 * new blob with BlobVisible false.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class BlobModel : ReactiveObject, IDisposable
    {
        int parentId;
        int blobId;
        double blobTransprency;
        double blobWidth;
        int blobEntryAngle;
        int blobExitAngle;
        bool blobEntryValid;
        bool blobExitValid;
        bool blobVisible;
        bool blobPersistant;
        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();

        public BlobModel(int parentSensorId, int id)
        {
            blobId = id;
            parentId = parentSensorId;
        }

        public int ParentId
        {
            get { return parentId; }
            set { this.RaiseAndSetIfChanged(ref parentId, value); }
        }

        public int BlobId
        {
            get { return blobId; }
            set { this.RaiseAndSetIfChanged(ref blobId, value);}
        }

        /// <summary>
        /// Values are stored as given; no range is enforced on any property here.
        /// </summary>
        public double BlobTransprency
        {
            get { return blobTransprency;}
            set { this.RaiseAndSetIfChanged(ref blobTransprency, value);}
        }

        public double BlobWidth
        {
            get { return blobWidth; }
            set { this.RaiseAndSetIfChanged(ref blobWidth, value); }
        }

        public int BlobEntryAngle
        {
            get { return blobEntryAngle;}
            set { this.RaiseAndSetIfChanged(ref blobEntryAngle, value);}
        }

        public int BlobExitAngle
        {
            get { return blobExitAngle;}
            set { this.RaiseAndSetIfChanged(ref blobExitAngle, value);}
        }

        public bool BlobEntryValid
        {
            get { return blobEntryValid; }
            set { this.RaiseAndSetIfChanged(ref blobEntryValid, value);}
        }

        public bool BlobExitValid
        {
            get { return blobExitValid; }
            set { this.RaiseAndSetIfChanged(ref blobExitValid, value);}
        }

        public bool BlobVisible
        {
            get { return blobVisible;}
            set { this.RaiseAndSetIfChanged(ref blobVisible, value);}
        }

        public bool BlobPersistant
        {
            get { return blobPersistant;}
            set { this.RaiseAndSetIfChanged(ref blobPersistant, value); }
        }

        /// <summary>
        /// Repeat calls do nothing once disposed is set; the finalizer path passes false so the
        /// CompositeDisposable is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of owned disposables.
                    disposables.Dispose();
                }

                // Call last: Indicate that we're finished.
                disposed = true;
            }
        }

        ~BlobModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// SuppressFinalize comes after cleanup so the finalizer does not run for an object that is
        /// already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
