using System;

namespace SelbeVio.Helpers
{
    /// <summary>
    /// A frame leaves the factory with a default serial number: empty, or only zeros (or 0xFF
    /// bytes read as '\uFFFF') until one is written.
    /// </summary>
    public static class SerialNumberHelper
    {
        public static bool CheckIfSerialNumberDefault(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return true;
            }
            var chars = serialNumber.ToCharArray();
            return CheckIfSerialNumberDefault(chars, chars.Length);
        }

        public static bool CheckIfSerialNumberDefault(char[] chars, int length)
        {
            if (chars == null)
            {
                return true;
            }
            length = Math.Min(length, chars.Length);
            for (int i = 0; i < length; i++)
            {
                char c = chars[i];
                if (c != '0' && c != '\0' && c != '\uFFFF' && !char.IsWhiteSpace(c))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
