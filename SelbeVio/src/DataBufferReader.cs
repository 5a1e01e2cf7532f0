/*
 * Reads typed values out of a byte array in two ways. The Read methods work from a cursor, and
 * each call advances it by the width it consumed. The Get methods read at an explicit offset and
 * leave the cursor alone. Every Read is a Get at the current offset plus an advance, and the enum
 * readers choose the width from the enum's underlying integer type. Multi-byte values default to
 * little-endian.
 */
using SelbeVio.Utils;
using System;

namespace SelbeVio
{
    /// <summary>
    /// Being a struct, a copy carries its own offset but shares the same array. Passing it by value
    /// to a method gives that method its own cursor, so a caller that must continue where the
    /// callee stopped has to pass it by ref or read Offset afterwards.
    /// </summary>
    internal struct DataBufferReader
    {
        private byte[] buffer;
        private int offset; // points to the NEXT element to be read

        public DataBufferReader(byte[] buf)
        {
            // The array is kept by reference, not copied; Data hands back that same array. Later
            // changes by the caller show up in reads, and Clear zeroes the caller's array.
            this.buffer = buf;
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
        /// Width follows the underlying type: a byte-backed enum consumes one byte, a uint-backed
        /// one four. The number goes through its decimal string into Enum.Parse, which accepts a
        /// number even when no member has it. An undefined value therefore comes back as a cast
        /// rather than failing.
        /// </summary>
        public TEnum ReadEnum<TEnum>(bool littleEndian = true)
        {
            Type type = typeof(TEnum);
            object val;

            switch (Enum.GetUnderlyingType(type).Name)
            {
                case "SByte": val = this.ReadSByte(); break;
                case "Byte": val = this.ReadByte(); break;
                case "Int16": val = this.ReadInt16(littleEndian); break;
                case "UInt16": val = this.ReadUInt16(littleEndian); break;
                case "Int32": val = this.ReadInt32(littleEndian); break;
                case "UInt32": val = this.ReadUInt32(littleEndian); break;
                case "Int64": val = this.ReadInt64(littleEndian); break;
                case "UInt64": val = this.ReadUInt64(littleEndian); break;
                // A TEnum that is not an enum makes Enum.GetUnderlyingType throw before this
                // point; this branch covers any other underlying type name.
                default: throw new ArgumentException("TEnum");
            }

            return (TEnum)Enum.Parse(type, val.ToString());
        }

        /// <summary>
        /// Reads with Get at the current offset and records the width separately, so the cursor
        /// moves only after the value has been read. A read past the end throws from the array
        /// access and leaves the offset unchanged.
        /// </summary>
        public bool TryReadEnum<TEnum>(out TEnum val, bool littleEndian = true)
        {
            Type type = typeof(TEnum);
            object value;
            int byteOffset;

            switch (Enum.GetUnderlyingType(type).Name)
            {
                case "SByte": value = this.GetSByte(this.offset); byteOffset = 1; break;
                case "Byte": value = this.GetByte(this.offset); byteOffset = 1; break;
                case "Int16": value = this.GetInt16(this.offset, littleEndian); byteOffset = 2; break;
                case "UInt16": value = this.GetUInt16(this.offset, littleEndian); byteOffset = 2; break;
                case "Int32": value = this.GetInt32(this.offset, littleEndian); byteOffset = 4; break;
                case "UInt32": value = this.GetUInt32(this.offset, littleEndian); byteOffset = 4; break;
                case "Int64": value = this.GetInt64(this.offset, littleEndian); byteOffset = 8; break;
                case "UInt64": value = this.GetUInt64(this.offset, littleEndian); byteOffset = 8; break;
                default: throw new ArgumentException("TEnum");
            }

            // Whether parsing succeeds or fails, the offset advances by the width, keeping later
            // reads aligned with the field layout even when false is returned.
            try
            {
                val = (TEnum)Enum.Parse(type, value.ToString());
                this.offset += byteOffset;
                return true;
            }
            catch (ArgumentException)
            {
                val = default(TEnum);
                this.offset += byteOffset;
                return false;
            }
            catch (OverflowException)
            {
                val = default(TEnum);
                this.offset += byteOffset;
                return false;
            }
        }

        public bool ReadBoolean()
        {
            // Post-increment: reads at the current offset, then moves one past it. Any nonzero
            // byte is true.
            return this.GetBoolean(this.offset++);
        }

        public byte ReadByte()
        {
            return this.GetByte(this.offset++);
        }

        public sbyte ReadSByte()
        {
            return this.GetSByte(this.offset++);
        }

        public Int16 ReadInt16(bool littleEndian = true)
        {
            // Reads first and advances after, so an IndexOutOfRangeException from a short buffer
            // leaves the offset where it was.
            var val = this.GetInt16(this.offset, littleEndian);
            this.offset += 2;
            return val;
        }

        public UInt16 ReadUInt16(bool littleEndian = true)
        {
            var val = this.GetUInt16(this.offset, littleEndian);
            this.offset += 2;
            return val;
        }

        public Int32 ReadInt32(bool littleEndian = true)
        {
            var val = this.GetInt32(this.offset, littleEndian);
            this.offset += 4;
            return val;
        }

        public UInt32 ReadUInt32(bool littleEndian = true)
        {
            var val = this.GetUInt32(this.offset, littleEndian);
            this.offset += 4;
            return val;
        }

        public Int64 ReadInt64(bool littleEndian = true)
        {
            var val = this.GetInt64(this.offset, littleEndian);
            this.offset += 8;
            return val;
        }

        public UInt64 ReadUInt64(bool littleEndian = true)
        {
            var val = this.GetUInt64(this.offset, littleEndian);
            this.offset += 8;
            return val;
        }

        public byte[] ReadData()
        {
            // Takes everything from the cursor to the end and leaves the offset equal to the
            // buffer length. When the cursor is already at the end it returns an empty array.
            var val = this.GetData(this.offset);
            this.offset += val.Length;
            return val;
        }

        public byte[] ReadData(int length)
        {
            // Advances by the number of bytes actually returned, which is less than length when
            // the buffer ends first. The offset therefore never passes the end through this call.
            var val = this.GetData(this.offset, length);
            this.offset += val.Length;
            return val;
        }

        /// <summary>
        /// Absolute-offset counterpart of ReadEnum; the cursor is neither used nor moved.
        /// </summary>
        public TEnum GetEnum<TEnum>(int offset, bool littleEndian = true)
        {
            Type type = typeof(TEnum);
            object val;

            switch (Enum.GetUnderlyingType(type).Name)
            {
                case "SByte": val = this.GetSByte(offset); break;
                case "Byte": val = this.GetByte(offset); break;
                case "Int16": val = this.GetInt16(offset, littleEndian); break;
                case "UInt16": val = this.GetUInt16(offset, littleEndian); break;
                case "Int32": val = this.GetInt32(offset, littleEndian); break;
                case "UInt32": val = this.GetUInt32(offset, littleEndian); break;
                case "Int64": val = this.GetInt64(offset, littleEndian); break;
                case "UInt64": val = this.GetUInt64(offset, littleEndian); break;
                default: throw new ArgumentException("TEnum");
            }

            return (TEnum)Enum.Parse(type, val.ToString());
        }

        /// <summary>
        /// Like TryReadEnum but at a given offset, and with no cursor change on either outcome.
        /// </summary>
        public bool TryGetEnum<TEnum>(int offset, out TEnum val, bool littleEndian = true)
        {
            Type type = typeof(TEnum);
            object value;

            switch (Enum.GetUnderlyingType(type).Name)
            {
                case "SByte": value = this.GetSByte(offset); break;
                case "Byte": value = this.GetByte(offset); break;
                case "Int16": value = this.GetInt16(offset, littleEndian); break;
                case "UInt16": value = this.GetUInt16(offset, littleEndian); break;
                case "Int32": value = this.GetInt32(offset, littleEndian); break;
                case "UInt32": value = this.GetUInt32(offset, littleEndian); break;
                case "Int64": value = this.GetInt64(offset, littleEndian); break;
                case "UInt64": value = this.GetUInt64(offset, littleEndian); break;
                default: throw new ArgumentException("TEnum");
            }

            try
            {
                val = (TEnum)Enum.Parse(type, value.ToString());
                return true;
            }
            catch (ArgumentException)
            {
                val = default(TEnum);
                return false;
            }
            catch (OverflowException)
            {
                val = default(TEnum);
                return false;
            }
        }

        public bool GetBoolean(int offset)
        {
            // Convert.ToBoolean maps 0 to false and every other byte value to true.
            return Convert.ToBoolean(this.buffer[offset]);
        }

        public sbyte GetSByte(int offset)
        {
            // Reinterprets the byte as two's complement: 0xFF becomes -1.
            return (sbyte)this.buffer[offset];
        }

        public byte GetByte(int offset)
        {
            return this.buffer[offset];
        }

        /// <summary>
        /// With littleEndian the lower address holds the low byte: bytes 0x34 0x12 give 0x1234,
        /// while big-endian reads the same bytes as 0x3412. The cast to Int16 keeps the sign bit,
        /// so 0xFF 0xFF gives -1.
        /// </summary>
        public Int16 GetInt16(int offset, bool littleEndian = true)
        {
            // (b2 << 8) | b1
            if (littleEndian) { return (Int16)((this.buffer[offset + 1] << 8) | (this.buffer[offset + 0])); }
            // (b1 << 8) | b2
            else { return (Int16)((this.buffer[offset + 0] << 8) | (this.buffer[offset + 1])); }
        }

        public UInt16 GetUInt16(int offset, bool littleEndian = true)
        {
            // (b2 << 8) | b1
            if (littleEndian) { return (UInt16)((this.buffer[offset + 1] << 8) | (this.buffer[offset + 0])); }
            // (b1 << 8) | b2
            else { return (UInt16)((this.buffer[offset + 0] << 8) | (this.buffer[offset + 1])); }
        }

        /// <summary>
        /// The top byte is shifted into bit 31 of an int, so a high byte of 0x80 or more gives a
        /// negative result, matching two's complement.
        /// </summary>
        public Int32 GetInt32(int offset, bool littleEndian = true)
        {
            // (b4 << 24) | (b3 << 16) | (b2 << 8) | b1
            if (littleEndian) { return (this.buffer[offset + 3] << 24) | (this.buffer[offset + 2] << 16) | (this.buffer[offset + 1] << 8) | (this.buffer[offset + 0]); }
            // (b1 << 24) | (b2 << 16) | (b3 << 8) | b4
            else { return (this.buffer[offset + 0] << 24) | (this.buffer[offset + 1] << 16) | (this.buffer[offset + 2] << 8) | (this.buffer[offset + 3]); }
        }

        public UInt32 GetUInt32(int offset, bool littleEndian = true)
        {
            // (b4 << 24) | (b3 << 16) | (b2 << 8) | b1
            if (littleEndian) { return (UInt32)(this.buffer[offset + 3] << 24) | (UInt32)(this.buffer[offset + 2] << 16) | (UInt32)(this.buffer[offset + 1] << 8) | (this.buffer[offset + 0]); }
            // (b1 << 24) | (b2 << 16) | (b3 << 8) | b4
            else { return (UInt32)(this.buffer[offset + 0] << 24) | (UInt32)(this.buffer[offset + 1] << 16) | (UInt32)(this.buffer[offset + 2] << 8) | (this.buffer[offset + 3]); }
        }

        /// <summary>
        /// Each byte is widened to Int64 before shifting. Shifting an int by 56 or 48 would use
        /// only the low five bits of the count and put bytes in the wrong place.
        /// </summary>
        public Int64 GetInt64(int offset, bool littleEndian = true)
        {
            // (b8 << 56) | (b7 << 48) | (b6 << 40) | (b5 << 32) | (b4 << 24) | (b3 << 16) | (b2 << 8) | b1
            if (littleEndian) { return ((Int64)this.buffer[offset + 7] << 56) | ((Int64)this.buffer[offset + 6] << 48) | ((Int64)this.buffer[offset + 5] << 40) | ((Int64)this.buffer[offset + 4] << 32) | ((Int64)this.buffer[offset + 3] << 24) | ((Int64)this.buffer[offset + 2] << 16) | ((Int64)this.buffer[offset + 1] << 8) | (this.buffer[offset + 0]); }
            // (b1 << 56) | (b2 << 48) | (b3 << 40) | (b4 << 32) | (b5 << 24) | (b6 << 16) | (b7 << 8) | b8
            else { return ((Int64)this.buffer[offset + 0] << 56) | ((Int64)this.buffer[offset + 1] << 48) | ((Int64)this.buffer[offset + 2] << 40) | ((Int64)this.buffer[offset + 3] << 32) | ((Int64)this.buffer[offset + 4] << 24) | ((Int64)this.buffer[offset + 5] << 16) | ((Int64)this.buffer[offset + 6] << 8) | (this.buffer[offset + 7]); }
        }

        public UInt64 GetUInt64(int offset, bool littleEndian = true)
        {
            // (b8 << 56) | (b7 << 48) | (b6 << 40) | (b5 << 32) | (b4 << 24) | (b3 << 16) | (b2 << 8) | b1
            if (littleEndian) { return ((UInt64)this.buffer[offset + 7] << 56) | ((UInt64)this.buffer[offset + 6] << 48) | ((UInt64)this.buffer[offset + 5] << 40) | ((UInt64)this.buffer[offset + 4] << 32) | ((UInt64)this.buffer[offset + 3] << 24) | ((UInt64)this.buffer[offset + 2] << 16) | ((UInt64)this.buffer[offset + 1] << 8) | (this.buffer[offset + 0]); }
            // (b1 << 56) | (b2 << 48) | (b3 << 40) | (b4 << 32) | (b5 << 24) | (b6 << 16) | (b7 << 8) | b8
            else { return ((UInt64)this.buffer[offset + 0] << 56) | ((UInt64)this.buffer[offset + 1] << 48) | ((UInt64)this.buffer[offset + 2] << 40) | ((UInt64)this.buffer[offset + 3] << 32) | ((UInt64)this.buffer[offset + 4] << 24) | ((UInt64)this.buffer[offset + 5] << 16) | ((UInt64)this.buffer[offset + 6] << 8) | (this.buffer[offset + 7]); }
        }

        public byte[] GetData(int offset)
        {
            // Copies from offset to the end, and an offset equal to the length gives an empty
            // array. An offset beyond the length makes the size negative, so the allocation
            // throws.
            var data = new byte[this.buffer.Length - offset];
            Array.Copy(this.buffer, offset, data, 0, this.buffer.Length - offset);
            return data;
        }

        public byte[] GetData(int offset, int length)
        {
            // Clamps to what remains: with a 64-byte buffer, offset 60 and length 10, four bytes
            // are returned.
            length = Math.Min(length, this.buffer.Length - offset);
            var data = new byte[length];
            Array.Copy(this.buffer, offset, data, 0, length);
            return data;
        }

        /// <summary>
        /// There is no bounds check here; skipping past the end only surfaces when a later Read
        /// throws.
        /// </summary>
        public void SkipBytes(int count)
        {
            this.offset += count;
        }

        /// <summary>
        /// Sets the absolute cursor position, for example back to a value saved earlier from
        /// Offset.
        /// </summary>
        public void MoveToOffset(int index)
        {
            this.offset = index;
        }

        /// <summary>
        /// The shift is done by an extension method on the shared array, so the change is visible
        /// to every holder of that array.
        /// </summary>
        public void ShiftUp(int count = 1)
        {
            this.buffer.ShiftUp(count);
            this.offset = 0; // reset offset after shifting buffer
        }

        public void ShiftDown(int count = 1)
        {
            this.buffer.ShiftDown(count);
            this.offset = 0; // reset offset after shifting buffer
        }

        public void Clear()
        {
            // Zeroes the shared array in place, so the array given to the constructor and any copy
            // of this reader see all zeros.
            Array.Clear(this.buffer, 0, this.buffer.Length);
            this.offset = 0;
        }

        public void Reset()
        {
            // Rewinds the cursor without touching the bytes, allowing a second pass over the same
            // data.
            this.offset = 0;
        }
    }
}
