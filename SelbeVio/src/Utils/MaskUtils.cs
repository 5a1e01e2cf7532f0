using System;

namespace SelbeVio.Utils
{
    /// <summary>
    /// Screen mask edges are percentages of the screen (0 to 100); the device stores them as
    /// 16-bit values, 0xFFFF for 100 percent.
    /// </summary>
    public static class MaskUtils
    {
        private const double Scale = 0xFFFF / 100.0;

        public static ushort ScreenMaskToData(double value)
        {
            return (ushort)Math.Round(Math.Max(0.0, Math.Min(100.0, value)) * Scale);
        }

        public static double DataToScreenMask(ushort data)
        {
            return data / Scale;
        }
    }
}
