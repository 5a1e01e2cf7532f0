namespace SelbeVio.Dashboard.Visualization.Helpers
{
    /// <summary>
    /// The byte values the device driver takes for a per-sensor on/off flag.
    /// </summary>
    public static class DriverBool
    {
        public const byte False = 0;
        public const byte True = 1;
    }
}
