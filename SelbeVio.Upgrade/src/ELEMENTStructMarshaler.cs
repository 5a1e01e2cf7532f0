/*
 * Reads and writes ELEMENT records through a Win32 file handle. Each record is an 8-byte header,
 * the element address and then its size as 32-bit integers, followed by that many data bytes.
 * Write builds the whole record in one unmanaged buffer and writes it with a single WriteFile
 * call. Read reads the header first, then pulls the payload in chunks through a reused unmanaged
 * buffer into a memory stream. Both methods throw MfcFileException on OS errors or short
 * transfers, and free their unmanaged buffers in finally blocks. Each call advances the file
 * position, so records must be read back in the order they were written.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SelbeVio.Upgrade
{
  
    public class ELEMENTStructMarshaler : IMfcFileStructMarshaler<ELEMENT>
    {
        private const string SourceFile = "C:\\code\\Dashboard_LFS\\SelbeVio.Upgrade\\Upgrade\\ELEMENT.cs";

        /// <summary>
        /// Upper bound on the unmanaged buffer that Read allocates for the payload: 65536 bytes.
        /// </summary>
        private const int ReadChunkSize = 0x10000;

        public void Write(SafeFileHandle file, ref ELEMENT element)
        {
            IntPtr data = IntPtr.Zero;

            try
            {
                // The record length is the 8-byte header plus the payload, so a dwElementSize of
                // 100 gives a 108-byte buffer.
                int numberOfBytesToWrite = 8 + (int)element.dwElementSize;
                data = Marshal.AllocHGlobal(numberOfBytesToWrite);

                Marshal.WriteInt32(data, (int)element.dwElementAddress);
                Marshal.WriteInt32(data + 4, (int)element.dwElementSize);
                // Copies exactly dwElementSize bytes from Data, so Data must hold at least that
                // many bytes.
                Marshal.Copy(element.Data, 0, data + 8, (int)element.dwElementSize);

                int numberOfBytesWritten;
                if (!Win32Native.WriteFile(file, data, numberOfBytesToWrite, out numberOfBytesWritten, IntPtr.Zero))
                {
                    MfcFileException.ThrowOsError(Marshal.GetLastWin32Error(), SourceFile, 43);
                }

                // If WriteFile succeeds but writes fewer bytes than requested, the short write is
                // reported as a full disk.
                if (numberOfBytesToWrite != numberOfBytesWritten)
                {
                    MfcFileException.Throw(MfcFileExceptionType.diskFull, SourceFile, 46);
                }
            }
            finally
            {
                // The zero check covers the case where AllocHGlobal threw before data was
                // assigned.
                if (data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data);
                    data = IntPtr.Zero;
                }
            }
        }

        public void Read(SafeFileHandle file, out ELEMENT element)
        {
            element = new ELEMENT();

            IntPtr headerData = IntPtr.Zero;
            IntPtr contentData = IntPtr.Zero;

            try
            {
                int numberOfBytesRead;
                int numberOfBytesToRead = 8;
                
                headerData = Marshal.AllocHGlobal(numberOfBytesToRead);

                if (!Win32Native.ReadFile(file, headerData, numberOfBytesToRead, out numberOfBytesRead, IntPtr.Zero))
                {
                    MfcFileException.ThrowOsError(Marshal.GetLastWin32Error(), SourceFile, 74);
                }

                if (numberOfBytesToRead != numberOfBytesRead)
                {
                    // we are at the end of the file
                    MfcFileException.Throw(MfcFileExceptionType.endOfFile, SourceFile, 77);
                }

                // The header fields are read back in native byte order, matching Write, and
                // reinterpreted as unsigned values.
                uint dwElementAddress = (uint)Marshal.ReadInt32(headerData);
                uint dwElementSize = (uint)Marshal.ReadInt32(headerData + 4);

                if (dwElementSize > int.MaxValue)
                {
                    // the element cannot be held in a byte array
                    MfcFileException.Throw(MfcFileExceptionType.endOfFile, SourceFile, 82);
                }

                // The payload is read in pieces no larger than ReadChunkSize. A size of 0x25000 is
                // read as 0x10000, 0x10000 and then 0x5000 bytes. With a size of zero the loop is
                // skipped and Data becomes an empty array.
                int remaining = (int)dwElementSize;
                int chunkSize = Math.Min(remaining, ReadChunkSize);
                contentData = Marshal.AllocHGlobal(chunkSize);

                byte[] dataBytes;
                using (MemoryStream content = new MemoryStream(chunkSize))
                {
                    // This managed staging array is needed because the unmanaged buffer must be
                    // copied out before the next pass refills it.
                    byte[] chunk = new byte[chunkSize];

                    while (remaining > 0)
                    {
                        numberOfBytesToRead = Math.Min(remaining, chunkSize);

                        if (!Win32Native.ReadFile(file, contentData, numberOfBytesToRead, out numberOfBytesRead, IntPtr.Zero))
                        {
                            MfcFileException.ThrowOsError(Marshal.GetLastWin32Error(), SourceFile, 87);
                        }

                        if (numberOfBytesToRead != numberOfBytesRead)
                        {
                            // we are at the end of the file
                            MfcFileException.Throw(MfcFileExceptionType.endOfFile, SourceFile, 90);
                        }

                        Marshal.Copy(contentData, chunk, 0, numberOfBytesRead);
                        content.Write(chunk, 0, numberOfBytesRead);
                        remaining -= numberOfBytesRead;
                    }

                    dataBytes = content.ToArray();
                }

                // The fields are assigned only after the whole payload has been read, so a failed
                // read never leaves a partly filled address and size.
                element.dwElementAddress = dwElementAddress;
                element.dwElementSize = dwElementSize;
                element.Data = dataBytes;
            }
            finally
            {
                if (headerData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(headerData);
                    headerData = IntPtr.Zero;
                }

                if (contentData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(contentData);
                    contentData = IntPtr.Zero;
                }
            }
        }
    }
}
