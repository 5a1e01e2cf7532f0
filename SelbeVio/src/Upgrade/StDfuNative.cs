/*
 * Binds the native DFU library through P/Invoke. STDFU_Open yields a device handle, and every
 * later call takes that handle by reference until STDFU_Close. Callers check each returned uint
 * against STDFU_NOERROR.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SelbeVio.Upgrade
{
  /// <summary>
  /// The DFU driver library (STDFU.dll) that serves devices on the DFU interface class: open a
  /// device by path, and the USB DFU 1.1 class requests (DFU_DNLOAD, DFU_UPLOAD, DFU_GETSTATUS,
  /// DFU_CLRSTATUS, DFU_GETSTATE, DFU_ABORT, DFU_DETACH) plus the string descriptors.
  /// Every call returns STDFU_NOERROR on success.
  /// </summary>
  internal static class StDfuNative
  {
    /// <summary>
    /// This is not zero, so a returned 0 is not a success.
    /// </summary>
    public const uint STDFU_NOERROR = 0x12340000;

    /// <summary>
    /// Pack = 1 with the 3-byte array gives the 6-byte DFU_GETSTATUS reply: 1 + 3 + 1 + 1 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DFUSTATUS
    {
      public byte bStatus;
      /// <summary>
      /// This is a 24-bit little-endian poll time in milliseconds; for example, {0x10, 0x27, 0x00}
      /// is 10000 ms. UpdateDevice allocates new byte[3] here before each call.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public byte[] bwPollTimeout;
      public byte bState;
      public byte iString;
    }

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Open", CharSet = CharSet.Ansi)]
    public static extern uint STDFU_Open([MarshalAs(UnmanagedType.LPStr)] string szDevicePath, out IntPtr hDevice);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Close")]
    public static extern uint STDFU_Close(ref IntPtr hDevice);

    /// <summary>
    /// UpdateDevice passes the builder's capacity (256) as nStringLength.
    /// </summary>
    [DllImport("STDFU.dll", EntryPoint = "STDFU_GetStringDescriptor", CharSet = CharSet.Ansi)]
    public static extern uint STDFU_GetStringDescriptor(ref IntPtr hDevice, uint nIndex, StringBuilder szString, uint nStringLength);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_SelectCurrentConfiguration")]
    public static extern uint STDFU_SelectCurrentConfiguration(ref IntPtr hDevice, uint configIndex, uint interfaceIndex, uint altSetIndex);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Dnload")]
    public static extern uint STDFU_Dnload(ref IntPtr hDevice, byte[] pBuffer, uint nBytes, ushort nBlock);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Upload")]
    public static extern uint STDFU_Upload(ref IntPtr hDevice, byte[] pBuffer, uint nBytes, ushort nBlock);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Getstatus")]
    public static extern uint STDFU_Getstatus(ref IntPtr hDevice, ref DFUSTATUS dfuStatus);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Clrstatus")]
    public static extern uint STDFU_Clrstatus(ref IntPtr hDevice);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Getstate")]
    public static extern uint STDFU_Getstate(ref IntPtr hDevice, out byte pState);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Abort")]
    public static extern uint STDFU_Abort(ref IntPtr hDevice);

    [DllImport("STDFU.dll", EntryPoint = "STDFU_Detach")]
    public static extern uint STDFU_Detach(ref IntPtr hDevice, ushort nTimeOut);
  }
}
