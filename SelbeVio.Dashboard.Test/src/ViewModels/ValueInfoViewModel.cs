/*
 * Holds a measured value and its display state for a camera id and LED id pair, both fixed at
 * construction. All other members are settable properties that raise ReactiveUI change
 * notifications. Nothing in the class derives one property from another, so whatever sets them
 * drives the bound view directly. Dispose releases a CompositeDisposable once, and the finalizer
 * only marks the object as disposed.
 */
using ReactiveUI;
using SelbeVio.Models;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// Important: Must call Dispose method to remove item event handlers and prevent memory leaks.
    /// </summary>
    public class ValueInfoViewModel : ReactiveObject, IDisposable
    {
        private int val;
        /// <summary>
        /// Minimum and Maximum start at the full Int32 range, so until they are set every Value
        /// lies within them; nothing here checks Value against them.
        /// </summary>
        private int minimum = Int32.MinValue;
        private int maximum = Int32.MaxValue;
        private bool visibility;
        private bool groupVisibility;

        private LedVisibilityStatus status;
        private StatusType statusType;
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string errorMessage = string.Empty;
        /// <summary>
        /// SkyBlue is the background until another brush is set; members of Brushes are frozen, so
        /// this shared brush can be read from any thread.
        /// </summary>
        private System.Windows.Media.Brush statusBackgroundBrush = System.Windows.Media.Brushes.SkyBlue;

        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        // ************************************************************************

        public ValueInfoViewModel(int cameraId, int ledId)
        {
            CameraId = cameraId;
            LedId = ledId;
        }

        public int CameraId { get; }
        public int LedId { get; }

        public int Value { get { return val; } set { this.RaiseAndSetIfChanged(ref val, value); } }
        public int Minimum { get { return minimum; } set { this.RaiseAndSetIfChanged(ref minimum, value); } }
        public int Maximum { get { return maximum; } set { this.RaiseAndSetIfChanged(ref maximum, value); } }
        public bool Visibility { get { return visibility; } set { this.RaiseAndSetIfChanged(ref visibility, value); } }
        public bool GroupVisibility { get { return groupVisibility; } set { this.RaiseAndSetIfChanged(ref groupVisibility, value); } }
        public LedVisibilityStatus Status { get { return status; } set { this.RaiseAndSetIfChanged(ref status, value); } }
        public StatusType StatusType { get { return statusType; } set { this.RaiseAndSetIfChanged(ref statusType, value); } }
        public string ErrorMessage { get { return errorMessage; } set { this.RaiseAndSetIfChanged(ref errorMessage, value); } }
        public Brush StatusBackgroundBrush { get { return statusBackgroundBrush; } set { this.RaiseAndSetIfChanged(ref statusBackgroundBrush, value); } }

        /// <summary>
        /// Formats the ids first and the values last; e.g. CameraId 2, LedId 15, Value 40 give
        /// "ValueInfoViewModel { CameraId=2, LedId=15, ... Value=40, ..." with the remaining
        /// properties in between.
        /// </summary>
        public override string ToString() => $"ValueInfoViewModel {{ CameraId={CameraId}, LedId={LedId}" +
                                                                  $", Status={Status}, StatusType={StatusType}, ErrorMessage={ErrorMessage}" +
                                                                  $", Value={Value}, Minimum={Minimum}, Maximum={Maximum}, Visibility={Visibility}, GroupVisibility={GroupVisibility} }}";

        /// <summary>
        /// Managed cleanup runs only on the path from Dispose(); the flag turns repeat calls into
        /// no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it never touches disposables, which may already have been
        /// finalized.
        /// </summary>
        ~ValueInfoViewModel() { Dispose(disposing: false); }

        public void Dispose()
        {
            Dispose(disposing: true);
            // The finalizer is suppressed because cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
