using System.Collections.Generic;
using System.Windows;

namespace SelbeVio.Models
{
    /// <summary>
    /// The active area of the frame as the device reports it (width and height in millimetres).
    /// </summary>
    public class PhysicalSize
    {
        public PhysicalSize()
        {
        }

        public PhysicalSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// Where one sensor sits on the frame, and whether it is flagged. The position is kept as two
    /// doubles, so the type itself holds no WPF value type.
    /// </summary>
    public class SelbeVioSensorShell
    {
        public SelbeVioSensorShell()
        {
        }

        public SelbeVioSensorShell(short x, short y, bool flag)
        {
            this.x = x;
            this.y = y;
            UsedFlag = flag;
        }

        private double x, y;

        public Point SensorPosition
        {
            get { return new Point(x, y); }
            set { x = value.X; y = value.Y; }
        }
        public bool UsedFlag { get; set; }
    }

    /// <summary>
    /// The positions of all sensors, by sensor id.
    /// </summary>
    public class SelbeVioSensorPositions : List<SelbeVioSensorShell>
    {
        public SelbeVioSensorPositions()
        {
        }

        /// <summary>
        /// Holds count empty positions, filled by id as the reports arrive.
        /// </summary>
        public SelbeVioSensorPositions(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Add(new SelbeVioSensorShell());
            }
        }
    }

    /// <summary>
    /// Whether the device is still calibrating, with the configuration whose bar states told so
    /// (null when the device sent states for no known configuration).
    /// </summary>
    public class CalibrationStatus
    {
        public CalibrationStatus(DeviceConfiguration configuration)
        {
            Configuration = configuration;
            IsCalibrating = false;
            if (configuration != null)
            {
                foreach (var sensorBar in configuration.SensorBars)
                {
                    var status = (SensorBarStatus)sensorBar.Status;
                    if (status != SensorBarStatus.CalibrationDone && status != SensorBarStatus.NoPower && status != SensorBarStatus.CalibrationTimeout && status != SensorBarStatus.DFUMode && status != SensorBarStatus.NoCommunication)
                    {
                        IsCalibrating = true;
                    }
                }
            }
        }

        public CalibrationStatus(DeviceConfiguration configuration, bool isCalibrating)
        {
            Configuration = configuration;
            IsCalibrating = isCalibrating;
        }

        public DeviceConfiguration Configuration { get; private set; }
        public bool IsCalibrating { get; private set; }
    }
}
