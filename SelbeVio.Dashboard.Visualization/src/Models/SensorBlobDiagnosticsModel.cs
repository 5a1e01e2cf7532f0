/*
 * Holds blob diagnostics for one sensor: its id, whether it is active, and one BlobCount for each
 * shape slot. The constructor fills the counts once, and SensorId and ActiveSensor cannot be
 * changed after construction.
 */
using Newtonsoft.Json;
using ReactiveUI;
using SelbeVio.Dashboard.Visualization.ViewModels;

namespace SelbeVio.Dashboard.Visualization.Models
{
    [JsonObject]
    public class SensorBlobDiagnosticsModel : ReactiveObject
    {
        public SensorBlobDiagnosticsModel(int sensorId, bool isActive)
        {
            // Fields are assigned directly here, so no change notification fires during
            // construction.
            this.sensorId = sensorId;
            this.activeSensor = isActive;
            this.ResetBlobCount();
        }

        private int sensorId;
        public int SensorId
        {
            get => sensorId;
            private set => this.RaiseAndSetIfChanged(ref sensorId, value);
        }

        private bool activeSensor;
        public bool ActiveSensor
        {
            get => activeSensor;
            private set => this.RaiseAndSetIfChanged(ref activeSensor, value);
        }

        private ReactiveList<BlobCount> blobCounts;
        public ReactiveList<BlobCount> BlobCounts
        {
            get => blobCounts;
            set => this.RaiseAndSetIfChanged(ref blobCounts, value);
        }

        private void ResetBlobCount()
        {
            this.blobCounts = new ReactiveList<BlobCount>();

            // Creates MAX_SHAPES entries with BlobId 0 to MAX_SHAPES - 1, so each list index
            // equals that entry's BlobId; assigning the field directly skips the change
            // notification.
            for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; i++)
                this.blobCounts.Add(new BlobCount(i));
        }       
    }
}
