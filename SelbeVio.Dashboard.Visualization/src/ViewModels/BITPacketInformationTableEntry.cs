/*
 * Holds one row of a packet information table: a fixed order number and packet name, plus three
 * LiveWatchString cells that views can bind to for a change highlight. The constructor creates the
 * cells and registers them with a shared CompositeDisposable, so calling Dispose tears down each
 * cell's subscriptions and timer.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class BITPacketInformationTableEntry : ReactiveObject, IDisposable
    {
        private int order;
        private string packetName = String.Empty;

        private bool disposed;
        /// <summary>
        /// Owns the three cells built in the constructor. A cell assigned later through a public
        /// setter is not added here, so Dispose would not reach it.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        public BITPacketInformationTableEntry(int order, string packetName)
        {
            this.order = order;
            this.packetName = packetName;
            // A new cell remembers an empty previous value, so starting at "-" counts as a change
            // and the cell comes up highlighted. The empty AdditionalInfoString does not.
            this.SyncIdString = new LiveWatchString("-").DisposeWith(disposables);
            this.TickString = new LiveWatchString("-").DisposeWith(disposables);
            this.AdditionalInfoString = new LiveWatchString(string.Empty).DisposeWith(disposables);
        }

        public int Order
        {
            get { return order; }
            private set { this.RaiseAndSetIfChanged(ref order, value); }
        }

        public string PacketName
        {
            get { return packetName; }
            private set { this.RaiseAndSetIfChanged(ref packetName, value); }
        }

        public LiveWatchString SyncIdString { get; set; }

        public LiveWatchString TickString { get; set; }

        public LiveWatchString AdditionalInfoString { get; set; }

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

        ~BITPacketInformationTableEntry()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
