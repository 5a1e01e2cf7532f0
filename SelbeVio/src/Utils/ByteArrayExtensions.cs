using System;

namespace SelbeVio.Utils
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Moves every byte count places towards the start; the freed bytes at the end become 0.
        /// </summary>
        public static void ShiftUp(this byte[] buffer, int count = 1)
        {
            if (buffer == null || count <= 0) { return; }
            count = Math.Min(count, buffer.Length);
            Array.Copy(buffer, count, buffer, 0, buffer.Length - count);
            Array.Clear(buffer, buffer.Length - count, count);
        }

        /// <summary>
        /// Moves every byte count places towards the end; the freed bytes at the start become 0.
        /// </summary>
        public static void ShiftDown(this byte[] buffer, int count = 1)
        {
            if (buffer == null || count <= 0) { return; }
            count = Math.Min(count, buffer.Length);
            Array.Copy(buffer, 0, buffer, count, buffer.Length - count);
            Array.Clear(buffer, 0, count);
        }
    }
}
