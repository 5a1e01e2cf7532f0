/*
 * Each write stores its bytes at the current offset and then moves the offset past them. The
 * integer writers all go through WriteBytes, which takes one byte at a time from a ulong, and
 * WriteEnum picks one of them by the enum's underlying type. Because this is a struct, a copy has
 * its own offset but shares the same buffer array.
 */
using System;
using System.Collections.Generic;

namespace SelbeVio
{
    /// <summary>
    /// Sequential writer into a zero-filled buffer of fixed length, the counterpart of
    /// DataBufferReader. Multi-byte values are little-endian unless asked otherwise; writing past
    /// the end throws IndexOutOfRangeException.
    /// </summary>
    internal struct DataBufferWriter
    {
        private byte[] buffer;
        private int offset; // points to the NEXT element to be written

        public DataBufferWriter(int length)
        {
            this.buffer = new byte[length];
            this.offset = 0;
        }

        public byte[] Data
        {
            get { return buffer; }
        }

        public int Offset
        {
            get { return offset; }
        }

        /// <summary>
        /// Writes as many bytes as the enum's underlying type holds.
        /// </summary>
        public void WriteEnum<TEnum>(TEnum value, bool littleEndian = true) where TEnum : struct
        {
            Type type = typeof(TEnum);
            // ChangeType boxes the value as its underlying integer type, so exactly one of the
            // cases below matches it.
            object val = Convert.ChangeType(value, Enum.GetUnderlyingType(type));

            switch (val)
            {
                // The cast keeps the bit pattern, so an sbyte of -1 is written as 0xFF.
                case sbyte v: this.WriteByte((byte)v); break;
                case byte v: this.WriteByte(v); break;
                case short v: this.WriteInt16(v, littleEndian); break;
                case ushort v: this.WriteUInt16(v, littleEndian); break;
                case int v: this.WriteInt32(v, littleEndian); break;
                case uint v: this.WriteUInt32(v, littleEndian); break;
                // A long written as a ulong keeps its two's-complement bits, so -1 becomes eight
                // 0xFF bytes.
                case long v: this.WriteUInt64((ulong)v, littleEndian); break;
                case ulong v: this.WriteUInt64(v, littleEndian); break;
                default: throw new ArgumentException("TEnum");
            }
        }

        public void WriteBoolean(bool value)
        {
            this.WriteByte(value ? (byte)1 : (byte)0);
        }

        public void WriteByte(byte value)
        {
            this.buffer[this.offset++] = value;
        }

        public void WriteInt16(Int16 value, bool littleEndian = true)
        {
            this.WriteUInt16((UInt16)value, littleEndian);
        }

        public void WriteUInt16(UInt16 value, bool littleEndian = true)
        {
            this.WriteBytes(value, 2, littleEndian);
        }

        public void WriteInt32(Int32 value, bool littleEndian = true)
        {
            // A negative value keeps its bits through the cast, so -2 is written as FE FF FF FF in
            // little-endian order.
            this.WriteUInt32((UInt32)value, littleEndian);
        }

        public void WriteUInt32(UInt32 value, bool littleEndian = true)
        {
            this.WriteBytes(value, 4, littleEndian);
        }

        public void WriteUInt64(UInt64 value, bool littleEndian = true)
        {
            this.WriteBytes(value, 8, littleEndian);
        }

        public void WriteData(byte[] data)
        {
            // If data does not fit in the space left, Array.Copy throws before the offset moves.
            Array.Copy(data, 0, this.buffer, this.offset, data.Length);
            this.offset += data.Length;
        }

        public void WriteData(IList<byte> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                this.WriteByte(data[i]);
            }
        }

        public void SkipBytes(int count)
        {
            // Nothing checks the bounds here; skipped bytes stay zero, and the next write past the
            // end throws.
            this.offset += count;
        }

        private void WriteBytes(UInt64 value, int count, bool littleEndian)
        {
            for (int i = 0; i < count; i++)
            {
                // For 0x1234 with a count of 2, little-endian order writes 0x34 and then 0x12, and
                // big-endian order writes them the other way round.
                int shift = littleEndian ? 8 * i : 8 * (count - 1 - i);
                this.buffer[this.offset + i] = (byte)(value >> shift);
            }
            // The offset moves only after every byte is written, so a write that overruns the
            // buffer leaves its earlier bytes in place but the offset unchanged.
            this.offset += count;
        }
    }
}
