using System;

namespace SelbeVio.Dashboard.Configuration.Helpers
{
    /// <summary>
    /// Turns hex text typed on the settings pages into bytes.
    /// </summary>
    public static class HexStringHelper
    {
        /// <summary>
        /// White space is removed, then every two characters make one byte, most significant digit
        /// first, so "0A 1B 2" gives 0x0A, 0x1B, 0x02. A null or empty text gives no bytes. A
        /// character that is not a hex digit throws a FormatException.
        /// </summary>
        public static byte[] GetHex(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new byte[0];
            }

            var digits = string.Concat(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            var bytes = new byte[(digits.Length + 1) / 2];

            for (int i = 0; i < bytes.Length; i++)
            {
                var length = Math.Min(2, digits.Length - (i * 2));
                bytes[i] = Convert.ToByte(digits.Substring(i * 2, length), 16);
            }

            return bytes;
        }
    }
}
