/*
 * Holds one angle log entry for display: the full log sync id and its 16-bit short form, a
 * selection flag, a selector-visibility flag, per-sensor angle data and an optional playback
 * position. Every property setter goes through RaiseAndSetIfChanged, so views bound to these
 * values update when a value changes.
 */
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class AngleData : ReactiveObject
    {
        /// <summary>
        /// Several log ids can share one short id because only the low 16 bits are kept: an id of
        /// 70000 gives AngleSyncId 70000 &amp; 0xFFFF = 4464.
        /// </summary>
        public AngleData(ulong id, bool showAngleSelector = true)
        {
            AngleLogSyncId = id;                                           // store ulong value of log sync id
            AngleSyncId = (int)id & 0xFFFF;                                // store sync id (lower 16 bits of log sync id)
            ShowAngleSelector = showAngleSelector;
        }

        private ulong angleLogSyncId;
        public ulong AngleLogSyncId
        {
            get => angleLogSyncId;
            private set => this.RaiseAndSetIfChanged(ref angleLogSyncId, value);
        }

        private int angleSyncId;
        public int AngleSyncId
        {
            get => angleSyncId;
            private set => this.RaiseAndSetIfChanged(ref angleSyncId, value);
        }

        private bool angleSelected;
        public bool AngleSelected
        {
            get => angleSelected;
            set => this.RaiseAndSetIfChanged(ref angleSelected, value);
        }

        private bool showAngleSelector;
        public bool ShowAngleSelector
        {
            get => showAngleSelector;
            set => this.RaiseAndSetIfChanged(ref showAngleSelector, value);
        }

        /// <summary>
        /// Starts as an empty list, so Sensors is non-null unless a caller assigns null.
        /// </summary>
        private ReactiveList<SensorAngleData> sensors = new ReactiveList<SensorAngleData>();
        public ReactiveList<SensorAngleData> Sensors
        {
            get => sensors;
            set => this.RaiseAndSetIfChanged(ref sensors, value);
        }

        /// <summary>
        /// Null means no playback position is set.
        /// </summary>
        private int? playbackIndex;
        public int? PlaybackIndex
        {
            get => playbackIndex;
            set => this.RaiseAndSetIfChanged(ref playbackIndex, value);
        }
    }
}
