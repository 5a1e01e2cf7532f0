using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SelbeVio.Upgrade
{
  /// <summary>
  /// The Win32 calls this program makes.
  /// </summary>
  public static class Win32Native
  {
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool ReadFile(SafeFileHandle hFile, IntPtr lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool WriteFile(SafeFileHandle hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);
  }
}
