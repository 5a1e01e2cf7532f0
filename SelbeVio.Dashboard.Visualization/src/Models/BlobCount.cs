/*
 * Tracks a count for one blob id, with a separate VisualCount kept alongside it; both raise change
 * notifications when set.
 */
using Newtonsoft.Json;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    [JsonObject]
    public class BlobCount : ReactiveObject
    {
        public BlobCount(int blobId)
        {
            this.blobId = blobId;
        }

        private int blobId;
        public int BlobId
        {
            get => blobId;
            private set => this.RaiseAndSetIfChanged(ref blobId, value);
        }

        private ulong count;
        public ulong Count
        {
            get => count;
            set => this.RaiseAndSetIfChanged(ref count, value);
        }

        private ulong visualCount;
        /// <summary>
        /// Excluded from JSON, so serialized output carries BlobId and Count but not VisualCount.
        /// </summary>
        [JsonIgnore]
        public ulong VisualCount
        {
            get => visualCount;
            set => this.RaiseAndSetIfChanged(ref visualCount, value);
        }
    }
}
