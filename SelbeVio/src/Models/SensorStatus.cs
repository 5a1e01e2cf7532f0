namespace SelbeVio.Models
{
    /// <summary>
    /// The sensor bar stages (SensorBar.Status) in which the frame is optimizing its sensors.
    /// </summary>
    public static class SensorStatus
    {
        public const byte UpdateSensor = (byte)SensorBarStatus.Start;
        public const byte RtDataCal = (byte)SensorBarStatus.TanCalculate;
        public const byte CarlibrationSensor = (byte)SensorBarStatus.CalibrationStart;
    }
}
