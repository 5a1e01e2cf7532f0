using SelbeVio.Models;
using System.Collections.Generic;

namespace SelbeVio
{
    /// <summary>
    /// Holds the configuration data for a SelbeVio device.  Internal optics, for example.
    /// </summary>
    public class DeviceConfiguration
    {
        /// <summary>
        /// Gets and sets the Power Mode.
        /// </summary>
        public DevicePowerMode PowerMode { get; set; } = DevicePowerMode.Active;

        /// <summary>
        /// Gets or sets the Motion Sensor Enable
        /// </summary>
        public bool MotionSensorEnable { get; set; }

        /// <summary>
        /// Gets or sets the Seconds since last motion.
        /// </summary>
        public ushort SecondsSinceLastMotion { get; set; }

        /// <summary>
        /// Rows of sensor bars.
        /// </summary>
        private int rows = 0;

        /// <summary>
        /// Columns of sensor bars.
        /// </summary>
        private int columns = 0;

        /// <summary>
        /// Vertical leds per row.
        /// </summary>
        private int verticalLeds = 0;

        /// <summary>
        /// Horizontal leds per column.
        /// </summary>
        private int horizontalLeds = 0;

        /// <summary>
        /// Corner leds.
        /// </summary>
        private int cornerLeds = 0;

        /// <summary>
        /// Cameras per sensor bar.
        /// </summary>
        private int camerasPerSensorBar;

        /// <summary>
        /// Number of active cameras.
        /// </summary>
        private int activeCameras;

        /// <summary>
        /// Gets or Sets the active cameras.
        /// </summary>
        public int ActiveCameras
        {
            get { return this.activeCameras; }
            set { this.activeCameras = value; }
        }

        /// <summary>
        /// Gets or sets the cameras per sensor bar.
        /// </summary>
        public int CamerasPerSensorBar
        {
            get { return this.camerasPerSensorBar; }
            set { this.camerasPerSensorBar = value; }
        }

        public int CornerLeds
        {
            get { return this.cornerLeds; }
            set { this.cornerLeds = value; }
        }

        public int VerticalLeds
        {
            get { return this.verticalLeds; }
            set { this.verticalLeds = value; }
        }

        public int HorizontalLeds
        {
            get { return this.horizontalLeds; }
            set { this.horizontalLeds = value; }
        }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        public int Rows
        {
            get { return this.rows; }
            set { this.rows = value; }
        }

        /// <summary>
        /// Gets or sets columns.
        /// </summary>
        public int Columns
        {
            get { return this.columns; }
            set { this.columns = value; }
        }

        /// <summary>
        /// Sensor Bars.
        /// </summary>
        private List<SensorBar> sensorBars = new List<SensorBar>();
        /// <summary>
        /// Gets or sets the Sensor Bars.
        /// </summary>
        public List<SensorBar> SensorBars
        {
            get { return this.sensorBars; }
            set { this.sensorBars = value; }
        }

        /// <summary>
        /// Bars are searched in list order, and the first camera with the id is returned. The
        /// result is null when no bar has it. SensorBars must not be null.
        /// </summary>
        public Camera GetCameraById(int id)
        {
            Camera camera = null;
            foreach (SensorBar sb in SensorBars)
            {
                camera = sb.GetCameraById(id);
                if (camera != null)
                {
                    return camera;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the total number of leds in this device.
        /// </summary>
        /// <returns></returns>
        public int GetTotalLeds()
        {
            // Vertical LEDs count twice per row and corner LEDs twice; column LEDs count once.
            // Example: 2 rows of 10, 3 columns of 8 and 4 corners give 40 + 24 + 8 = 72. With all
            // counts at their default of zero the result is 0.
            return this.Rows * this.VerticalLeds * 2 + this.Columns * this.HorizontalLeds + this.CornerLeds * 2;
        }

        /// <summary>
        /// Gets the total number of sensor bars for this SelbeVio
        /// </summary>
        /// <returns></returns>
        public int GetTotalSensorBars()
        {
            // Two bars per row, one per column, plus two. Example: 2 rows and 3 columns give 4 + 3
            // + 2 = 9. The value comes from the counts, not from SensorBars.Count, and is 2 when
            // nothing is set.
            return this.Rows * 2 + this.Columns + 2;
        }
    }
}
