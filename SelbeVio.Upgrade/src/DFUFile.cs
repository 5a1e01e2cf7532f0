using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace SelbeVio.Upgrade
{
  /// <summary>
  /// One image of a DFU file: the alternate setting (memory) it is written to, its name and its
  /// elements (address, size, bytes).
  /// </summary>
  public class DFUTarget
  {
    public byte AlternateSetting { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
    public List<ELEMENT> Elements { get; } = new List<ELEMENT>();
  }

  /// <summary>
  /// A firmware file in the DfuSe layout: an 11-byte prefix ("DfuSe", version 1, image size,
  /// target count), the targets (each a 274-byte "Target" prefix with its alternate setting,
  /// name, size and element count, then its elements as ELEMENTStructMarshaler reads them) and
  /// the 16-byte DFU suffix (device release, product id, vendor id, DFU version 0x011A, "UFD",
  /// length 16, CRC-32 of everything before the CRC).
  /// </summary>
  public class DFUFile
  {
    private const string SourceFile = "DFUFile.cs";
    private const int PrefixLength = 11;
    private const int TargetPrefixLength = 274;
    private const int SuffixLength = 16;

    public string FilePath { get; private set; } = string.Empty;
    public ushort DeviceVersion { get; private set; }
    public ushort ProductId { get; private set; }
    public ushort VendorId { get; private set; }
    public List<DFUTarget> Targets { get; } = new List<DFUTarget>();

    public Task<DFUFileAsyncResult> OpenAsync(string filePath)
    {
      return Task.Run(() => Open(filePath));
    }

    private DFUFileAsyncResult Open(string filePath)
    {
      Targets.Clear();
      FilePath = string.Empty;

      byte[] content;
      try
      {
        content = File.ReadAllBytes(filePath);
      }
      catch (Exception)
      {
        return new DFUFileAsyncResult(DFUFileError.OpenFailed);
      }

      if (content.Length < PrefixLength + SuffixLength || !CheckSuffix(content))
      {
        return new DFUFileAsyncResult(DFUFileError.InvalidFile);
      }

      try
      {
        using (SafeFileHandle file = File.OpenHandle(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          var prefix = ReadExact(file, PrefixLength);
          if (Encoding.ASCII.GetString(prefix, 0, 5) != "DfuSe" || prefix[5] != 0x01)
          {
            return new DFUFileAsyncResult(DFUFileError.InvalidFile);
          }

          int targets = prefix[10];
          var marshaler = new ELEMENTStructMarshaler();
          for (int t = 0; t < targets; t++)
          {
            var header = ReadExact(file, TargetPrefixLength);
            if (Encoding.ASCII.GetString(header, 0, 6) != "Target")
            {
              return new DFUFileAsyncResult(DFUFileError.InvalidFile);
            }

            var target = new DFUTarget() { AlternateSetting = header[6] };
            if (BitConverter.ToInt32(header, 7) != 0)
            {
              target.Name = Encoding.ASCII.GetString(header, 11, 255).Split('\0')[0];
            }

            uint elements = BitConverter.ToUInt32(header, 270);
            for (uint e = 0; e < elements; e++)
            {
              marshaler.Read(file, out ELEMENT element);
              target.Elements.Add(element);
            }
            Targets.Add(target);
          }
        }
      }
      catch (MfcFileException)
      {
        return new DFUFileAsyncResult(DFUFileError.ReadFailed);
      }
      catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is IOException || e is UnauthorizedAccessException)
      {
        return new DFUFileAsyncResult(DFUFileError.ReadFailed);
      }

      int suffix = content.Length - SuffixLength;
      DeviceVersion = BitConverter.ToUInt16(content, suffix);
      ProductId = BitConverter.ToUInt16(content, suffix + 2);
      VendorId = BitConverter.ToUInt16(content, suffix + 4);
      FilePath = filePath;
      return new DFUFileAsyncResult(DFUFileError.NoError);
    }

    /// <summary>
    /// The suffix must read DFU version 0x011A, signature "UFD" and length 16, and its CRC-32
    /// (initial value 0xFFFFFFFF, no final inversion) must match the rest of the file.
    /// </summary>
    private static bool CheckSuffix(byte[] content)
    {
      int suffix = content.Length - SuffixLength;
      if (BitConverter.ToUInt16(content, suffix + 6) != 0x011A ||
          content[suffix + 8] != (byte)'U' || content[suffix + 9] != (byte)'F' || content[suffix + 10] != (byte)'D' ||
          content[suffix + 11] != SuffixLength)
      {
        return false;
      }
      uint crc = 0xFFFFFFFF;
      for (int i = 0; i < content.Length - 4; i++)
      {
        crc ^= content[i];
        for (int b = 0; b < 8; b++)
        {
          crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
      }
      return crc == BitConverter.ToUInt32(content, content.Length - 4);
    }

    private static byte[] ReadExact(SafeFileHandle file, int count)
    {
      IntPtr buffer = Marshal.AllocHGlobal(count);
      try
      {
        if (!Win32Native.ReadFile(file, buffer, count, out int read, IntPtr.Zero))
        {
          MfcFileException.ThrowOsError(Marshal.GetLastWin32Error(), SourceFile, 0);
        }
        if (read != count)
        {
          MfcFileException.Throw(MfcFileExceptionType.endOfFile, SourceFile, 0);
        }
        var data = new byte[count];
        Marshal.Copy(buffer, data, 0, count);
        return data;
      }
      finally
      {
        Marshal.FreeHGlobal(buffer);
      }
    }
  }
}
