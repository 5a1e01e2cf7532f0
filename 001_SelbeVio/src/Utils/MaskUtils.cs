using System;

namespace SelbeVio.Utils
{
    /// <summary>
    /// Screen mask edges are fractions of the screen (0 to 1); the device stores them as 16-bit
    /// values scaled by 0xFFFF.
    /// </summary>
    public static class MaskUtils
    {
        private const double Scale = 0xFFFF;

        public static ushort ScreenMaskToData(double value)
        {
            return (ushort)Math.Round(Math.Max(0.0, Math.Min(1.0, value)) * Scale);
        }

        public static double DataToScreenMask(ushort data)
        {
            return data / Scale;
        }
    }
}
