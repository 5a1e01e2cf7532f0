/*
 * Groups a list of integer LED values for one sensor, whose id is a byte and so runs from 0 to
 * 255, with a selection flag that starts true.
 */
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class SensorLEDValues : ReactiveObject
    {
        public SensorLEDValues(byte id)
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

        private byte sensorId;
        public byte SensorId
        {
            get => sensorId;
            set => this.RaiseAndSetIfChanged(ref sensorId, value);
        }

        /// <summary>
        /// Starts empty, so LEDs is non-null until a caller replaces it.
        /// </summary>
        private ReactiveList<int> leds = new ReactiveList<int>();
        public ReactiveList<int> LEDs
        {
            get => leds;
            set => this.RaiseAndSetIfChanged(ref leds, value);
        }
    }
}
