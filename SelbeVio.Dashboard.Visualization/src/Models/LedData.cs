/*
 * Holds one LED debug log entry: its full log id and 16-bit short id, a selection flag, the
 * display mode, per-sensor LED value lists and an optional playback position. Id, LogId and Type
 * are set only in the constructor; the other properties notify bound views through ReactiveUI when
 * they change.
 */
using ReactiveUI;
using System;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class LedData : ReactiveObject
    {
        public LedData(ulong id, DebugLedMode type)
        {
            this.logId = id;                                // store the data
            // The cast keeps the low 32 bits and the mask keeps the low 16, so Id runs from 0 to
            // 65535; an id of 70000 gives 4464.
            this.id = (int)id & 0xFFFF;                     // shorthand id

            if (type == DebugLedMode.NONE)                  // if there is no type
                this.type = DebugLedMode.COMPRESSED;        // use compressed mode
            else
                this.type = type;                           // else use the given type
        }

        private ulong logId;
        public ulong LogId
        {
            get => logId;
            private set => this.RaiseAndSetIfChanged(ref logId, value);
        }

        private int id;
        public int Id
        {
            get => id;
            private set => this.RaiseAndSetIfChanged(ref id, value);
        }

        private bool selected;
        public bool Selected
        {
            get => selected;
            set => this.RaiseAndSetIfChanged(ref selected, value);
        }

        private DebugLedMode type;
        public DebugLedMode Type
        {
            get => type;
            private set => this.RaiseAndSetIfChanged(ref type, value);
        }

        /// <summary>
        /// Starts empty; each entry holds the LED values of one sensor.
        /// </summary>
        private ReactiveList<SensorLEDValues> sensors = new ReactiveList<SensorLEDValues>();
        public ReactiveList<SensorLEDValues> Sensors
        {
            get => sensors;
            set => this.RaiseAndSetIfChanged(ref sensors, value);
        }

        private int? playbackIndex;
        public int? PlaybackIndex
        {
            get => playbackIndex;
            set => this.RaiseAndSetIfChanged(ref playbackIndex, value);
        }
    }
}
