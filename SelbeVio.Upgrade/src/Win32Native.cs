/*
 * Declares the Win32 structures, constants and P/Invoke entry points used for raw file reads and
 * writes, HID device queries, SetupAPI device enumeration and removal, and Configuration Manager
 * devnode lookups. The structures use sequential layout so fields marshal in native order, and the
 * Win32 API expects callers to set their size fields first. SafeDeviceInfoListHandle ties a device
 * information set's lifetime to SetupDiDestroyDeviceInfoList. Entry points marked SetLastError let
 * callers read Marshal.GetLastWin32Error after a failure, as DFUFile.ReadExact does after
 * ReadFile.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SelbeVio.Upgrade
{
  /// <summary>
  /// Goes by ref to CreateFile. nLength must hold the marshaled size, and a zero
  /// lpSecurityDescriptor gives default security. bInheritHandle marshals as a 4-byte Win32 BOOL,
  /// the default for bool fields.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SECURITY_ATTRIBUTES
  {
    public int nLength;
    public IntPtr lpSecurityDescriptor;
    public bool bInheritHandle;
  }

  /// <summary>
  /// Size must be set to this structure's size before HidD_GetAttributes fills in the vendor,
  /// product and version fields.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct HIDD_ATTRIBUTES
  {
    public int Size;
    public ushort VendorID;
    public ushort ProductID;
    public ushort VersionNumber;
  }

  /// <summary>
  /// Filled by HidP_GetCaps from preparsed data. The report lengths include the report ID byte.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct HIDP_CAPS
  {
    public short Usage;
    public short UsagePage;
    public short InputReportByteLength;
    public short OutputReportByteLength;
    public short FeatureReportByteLength;
    /// <summary>
    /// Seventeen reserved shorts sit between the report lengths and the counts. The fixed size
    /// keeps the later counts at their native offsets.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
    public short[] Reserved;
    public short NumberLinkCollectionNodes;
    public short NumberInputButtonCaps;
    public short NumberInputValueCaps;
    public short NumberInputDataIndices;
    public short NumberOutputButtonCaps;
    public short NumberOutputValueCaps;
    public short NumberOutputDataIndices;
    public short NumberFeatureButtonCaps;
    public short NumberFeatureValueCaps;
    public short NumberFeatureDataIndices;
  }

  /// <summary>
  /// cbSize must equal Marshal.SizeOf of this structure before SetupDiEnumDeviceInfo fills it. That
  /// is 28 in a 32-bit process (4 + 16 + 4 + 4) and 32 in a 64-bit one, where the pointer is
  /// aligned to offset 24. devInst is the devnode handle that the CM_ functions take.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SP_DEVINFO_DATA
  {
    public int cbSize;
    public Guid classGuid;
    public int devInst;
    public IntPtr reserved;
  }

  /// <summary>
  /// cbSize follows the same arithmetic as SP_DEVINFO_DATA: 28 bytes in a 32-bit process, 32 in a
  /// 64-bit one.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SP_DEVICE_INTERFACE_DATA
  {
    public int cbSize;
    public Guid interfaceClassGuid;
    public int flags;
    public IntPtr reserved;
  }

  /// <summary>
  /// cbSize here is the size of the fixed native header, not of this managed structure. For the
  /// wide-character form that is 8 in a 64-bit process and 6 in a 32-bit one (a 4-byte int plus one
  /// character).
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  public struct SP_DEVICE_INTERFACE_DETAIL_DATA
  {
    public int cbSize;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string DevicePath;
  }

  /// <summary>
  /// cbSize holds this header's own size (8), not the size of the enclosing parameters.
  /// InstallFunction holds the DIF code, such as DIF_REMOVE.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SP_CLASSINSTALL_HEADER
  {
    public int cbSize;
    public int InstallFunction;
  }

  /// <summary>
  /// Passed to SetupDiSetClassInstallParams before SetupDiCallClassInstaller runs DIF_REMOVE;
  /// classInstallParamsSize is the whole structure's 16 bytes. HwProfile matters only for a
  /// configuration-specific Scope, not for DI_REMOVEDEVICE_GLOBAL.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SP_REMOVEDEVICE_PARAMS
  {
    public SP_CLASSINSTALL_HEADER ClassInstallHeader;
    public int Scope;
    public int HwProfile;
  }

  /// <summary>
  /// SP_DEVINSTALL_PARAMS as a 64-bit process sees it (natural alignment).
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct SP_DEVINSTALL_PARAMS_64
  {
    /// <summary>
    /// cbSize must be 584 here. Offsets: three ints, padding to 16, five pointer-sized fields
    /// ending at 56, the Reserved int at 56, then 520 bytes of path ending at 580, padded to 584.
    /// </summary>
    public int cbSize;
    /// <summary>
    /// After a DIF_REMOVE call, DI_NEEDRESTART or DI_NEEDREBOOT set in these flags means the
    /// removal completes only after a restart.
    /// </summary>
    public int Flags;
    public int FlagsEx;
    public IntPtr hwndParent;
    public IntPtr InstallMsgHandler;
    public IntPtr InstallMsgHandlerContext;
    public IntPtr FileQueue;
    public UIntPtr ClassInstallReserved;
    public int Reserved;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string DriverPath;
  }

  /// <summary>
  /// SP_DEVINSTALL_PARAMS as a 32-bit process sees it (SetupAPI packs it to 1 byte there).
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
  public struct SP_DEVINSTALL_PARAMS_32
  {
    /// <summary>
    /// cbSize must be 556 here. With 4-byte pointers and no padding, the fields take 36 bytes,
    /// followed by 520 bytes of path.
    /// </summary>
    public int cbSize;
    public int Flags;
    public int FlagsEx;
    public IntPtr hwndParent;
    public IntPtr InstallMsgHandler;
    public IntPtr InstallMsgHandlerContext;
    public IntPtr FileQueue;
    public UIntPtr ClassInstallReserved;
    public int Reserved;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string DriverPath;
  }

  /// <summary>
  /// A device information set from SetupDiGetClassDevs, destroyed when disposed.
  /// </summary>
  public sealed class SafeDeviceInfoListHandle : SafeHandleZeroOrMinusOneIsInvalid
  {
    /// <summary>
    /// ownsHandle is true, so ReleaseHandle runs on dispose or finalization. The interop marshaler
    /// builds instances through this parameterless constructor when SetupDiGetClassDevs returns.
    /// </summary>
    public SafeDeviceInfoListHandle()
      : base(true)
    {
    }

    /// <summary>
    /// SafeHandle calls this only for a handle that is neither 0 nor -1. A failed
    /// SetupDiGetClassDevs, which returns INVALID_HANDLE_VALUE, is therefore never destroyed.
    /// </summary>
    protected override bool ReleaseHandle()
    {
      return Win32Native.SetupDiDestroyDeviceInfoList(handle);
    }
  }

  /// <summary>
  /// The Win32 calls this program makes.
  /// </summary>
  public static class Win32Native
  {
    public const int OPEN_EXISTING = 3;
    /// <summary>
    /// 0x80000000 does not fit in an int, so unchecked keeps the bit pattern (int.MinValue) that
    /// CreateFile reads as GENERIC_READ.
    /// </summary>
    public const int GENERIC_READ = unchecked((int)0x80000000);
    public const int GENERIC_WRITE = 0x40000000;
    public const int FILE_SHARE_READ = 0x00000001;
    public const int FILE_SHARE_WRITE = 0x00000002;

    /// <summary>
    /// Flags for SetupDiGetClassDevs, combined with |. For example, DIGCF_PRESENT |
    /// DIGCF_DEVICEINTERFACE (0x12) lists only present devices that expose the given interface
    /// class.
    /// </summary>
    public const int DIGCF_DEFAULT = 0x00000001;
    public const int DIGCF_PRESENT = 0x00000002;
    public const int DIGCF_ALLCLASSES = 0x00000004;
    public const int DIGCF_PROFILE = 0x00000008;
    public const int DIGCF_DEVICEINTERFACE = 0x00000010;

    /// <summary>
    /// Property code for SetupDiGetDeviceRegistryProperty. The container ID comes back as a GUID
    /// string in the StringBuilder.
    /// </summary>
    public const int SPDRP_BASE_CONTAINERID = 0x00000024;

    public const int DIF_REMOVE = 0x00000005;
    public const int DI_REMOVEDEVICE_GLOBAL = 0x00000001;
    public const int DI_NEEDRESTART = 0x00000080;
    public const int DI_NEEDREBOOT = 0x00000100;

    /// <summary>
    /// With lpOverlapped zero the read is synchronous. A true return with fewer bytes than
    /// requested means end of file, which DFUFile.ReadExact turns into an endOfFile
    /// MfcFileException.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool ReadFile(SafeFileHandle hFile, IntPtr lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool WriteFile(SafeFileHandle hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

    /// <summary>
    /// On failure this returns a handle whose IsInvalid is true rather than throwing. The security
    /// attributes go by ref, so a structure must be passed even for default security.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern SafeFileHandle CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, ref SECURITY_ATTRIBUTES lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

    // hid.dll

    [DllImport("hid.dll")]
    public static extern void HidD_GetHidGuid(out Guid hidGuid);

    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetAttributes(SafeFileHandle hidDeviceObject, ref HIDD_ATTRIBUTES attributes);

    /// <summary>
    /// On success preparsedData points to memory that HidD_FreePreparsedData must release once
    /// HidP_GetCaps has read it.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetPreparsedData(SafeFileHandle hidDeviceObject, ref IntPtr preparsedData);

    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_FreePreparsedData(IntPtr preparsedData);

    /// <summary>
    /// Returns an NTSTATUS-style code rather than a BOOL. HIDP_STATUS_SUCCESS (0x00110000) means
    /// the capabilities were filled.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern int HidP_GetCaps(IntPtr preparsedData, ref HIDP_CAPS capabilities);

    /// <summary>
    /// The three string calls write a null-terminated wide string into the buffer that starts at
    /// the byte passed by ref. reportBufferLength counts bytes, and USB devices allow at most 126
    /// characters.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetProductString(SafeFileHandle hidDeviceObject, ref byte lpReportBuffer, int reportBufferLength);

    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetSerialNumberString(SafeFileHandle hidDeviceObject, ref byte lpReportBuffer, int reportBufferLength);

    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetManufacturerString(SafeFileHandle hidDeviceObject, ref byte lpReportBuffer, int reportBufferLength);

    // setupapi.dll

    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern SafeDeviceInfoListHandle SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

    /// <summary>
    /// This overload passes IntPtr.Zero as the class GUID, for use with DIGCF_ALLCLASSES.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern SafeDeviceInfoListHandle SetupDiGetClassDevs(IntPtr classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

    [DllImport("setupapi.dll", SetLastError = true)]
    public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

    [DllImport("setupapi.dll", SetLastError = true)]
    public static extern bool SetupDiEnumDeviceInfo(SafeDeviceInfoListHandle deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

    /// <summary>
    /// memberIndex counts up from 0 until the call returns false with ERROR_NO_MORE_ITEMS. The
    /// IntPtr overload below, given IntPtr.Zero, enumerates across the whole set instead of within
    /// one device.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true)]
    public static extern bool SetupDiEnumDeviceInterfaces(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

    [DllImport("setupapi.dll", SetLastError = true)]
    public static extern bool SetupDiEnumDeviceInterfaces(SafeDeviceInfoListHandle deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

    /// <summary>
    /// The IntPtr overload serves as the size query. With a null buffer and a size of 0 it fails
    /// with ERROR_INSUFFICIENT_BUFFER and sets requiredSize.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SetupDiGetDeviceInterfaceDetail(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, IntPtr deviceInfoData);

    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SetupDiGetDeviceInterfaceDetail(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, IntPtr deviceInfoData);

    /// <summary>
    /// propertyBufferSize and requiredSize count bytes, including the terminator, whereas the
    /// StringBuilder's capacity counts characters.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SetupDiGetDeviceRegistryProperty(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int property, ref int propertyRegDataType, StringBuilder propertyBuffer, int propertyBufferSize, ref int requiredSize);

    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SetupDiSetClassInstallParams(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref SP_REMOVEDEVICE_PARAMS classInstallParams, int classInstallParamsSize);

    /// <summary>
    /// Runs the install function stored by SetupDiSetClassInstallParams. Reading
    /// SetupDiGetDeviceInstallParams afterwards shows whether a DIF_REMOVE needs a restart.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true)]
    public static extern bool SetupDiCallClassInstaller(int installFunction, SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData);

    /// <summary>
    /// Both overloads bind the same wide entry point. The structure passed must match the process's
    /// pointer size, since only that layout carries a cbSize that SetupAPI accepts.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDeviceInstallParamsW")]
    public static extern bool SetupDiGetDeviceInstallParams(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref SP_DEVINSTALL_PARAMS_64 deviceInstallParams);

    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDeviceInstallParamsW")]
    public static extern bool SetupDiGetDeviceInstallParams(SafeDeviceInfoListHandle deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref SP_DEVINSTALL_PARAMS_32 deviceInstallParams);

    // cfgmgr32.dll

    [DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
    public static extern int CM_Get_Device_ID(int dnDevInst, StringBuilder buffer, int bufferLen, int ulFlags);

    /// <summary>
    /// Returns a CONFIGRET, where 0 is CR_SUCCESS. On success pdnDevInst holds the devnode for the
    /// given device instance ID.
    /// </summary>
    [DllImport("cfgmgr32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int CM_Locate_DevNode(ref int pdnDevInst, string pDeviceID, int ulFlags);

    /// <summary>
    /// Asks Plug and Play to re-enumerate the devnode and the devices below it. Returns a
    /// CONFIGRET.
    /// </summary>
    [DllImport("cfgmgr32.dll", SetLastError = true)]
    public static extern int CM_Reenumerate_DevNode(int dnDevInst, int ulFlags);
  }
}
