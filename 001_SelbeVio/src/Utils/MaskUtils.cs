using System;

namespace SelbeVio.Utils
{
    /// <summary>
    /// Screen mask edges are percentages of the screen (0 to 100), as the dashboard's masks and
    /// virtual buttons use them; the device stores them as 16-bit values scaled by 0xFFFF.
    /// </summary>
    public static class MaskUtils
    {
        private const double Scale = 0xFFFF;

        public static ushort ScreenMaskToData(double value)
        {
            return (ushort)Math.Round(Math.Max(0.0, Math.Min(100.0, value)) / 100.0 * Scale);
        }

        public static double DataToScreenMask(ushort data)
        {
            return data / Scale * 100.0;
        }
    }
}
