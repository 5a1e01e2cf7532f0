/*
 * Groups the blob data for one sensor id with a selection flag that starts true, so each new
 * sensor begins selected. Setting any property raises a ReactiveUI change notification.
 */
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class SensorAngleData : ReactiveObject
    {
        public SensorAngleData(int id)
        {
            SensorId = id;
            SensorSelected = true;
        }

        private bool sensorSelected;
        public bool SensorSelected
        {
            get => sensorSelected;
            set => this.RaiseAndSetIfChanged(ref sensorSelected, value);
        }

        private int sensorId;
        public int SensorId
        {
            get => sensorId;
            set => this.RaiseAndSetIfChanged(ref sensorId, value);
        }

        /// <summary>
        /// Starts empty, so Blobs is non-null until a caller replaces it.
        /// </summary>
        private ReactiveList<BlobData> blobs = new ReactiveList<BlobData>();
        public ReactiveList<BlobData> Blobs
        {
            get => blobs;
            set => this.RaiseAndSetIfChanged(ref blobs, value);
        }
    }
}
