/*
 * Locates devices through the Windows SetupAPI and HID APIs in two forms: a normal-mode device
 * found under the HID interface class, and a DFU-mode device found under DfuGuid. The Find and
 * Enumerate queries all funnel into generic walkers (FindDevice, EnumerateDevices, FindInterface,
 * EnumerateInterfaces and their async twins). Each walker turns every interface into a device path
 * and hands it to a callback; a null from the callback means "skip", and the Find walkers stop at
 * the first non-null result. Paths are first vetted by case-insensitive substring checks on mode,
 * VID and PID, and HID devices are then confirmed by their reported attributes and usage page. The
 * file also removes matching devices through the class installer and triggers a hardware rescan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using SelbeVio.Helpers;
using SelbeVio.Upgrade;
using static SelbeVio.Upgrade.Win32Native;

namespace SelbeVio.Services
{
	/// <summary>
	/// Static class; HidGuid is the only value computed at run time, and the static constructor
	/// sets it once before any member is used.
	/// </summary>
	public static class SelbeVioDetect
	{
		public static readonly Guid AppGuid = new Guid(0xCB979912, 0x5029, 0x420a, 0xAE, 0xB1, 0x34, 0xFC, 0x0A, 0x7D, 0x57, 0x26);
		public static readonly Guid DfuGuid = new Guid(0x3fe809ab, 0xFB91, 0x4CB5, 0xA6, 0x43, 0x69, 0x67, 0x0D, 0x52, 0x36, 0x6E);
		public static readonly Guid UsbGuid = new Guid(0xA5DCBF10U, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);
		/// <summary>
		/// Unlike the literal GUIDs above, this value is supplied by HidD_GetHidGuid in the static
		/// constructor, and every HID search enumerates that interface class.
		/// </summary>
		public static readonly Guid HidGuid;

		/// <summary>
		/// Matched as "VID_2453"/"PID_0100" text in HID paths by DevicePathValid, and against
		/// HIDD_ATTRIBUTES by HidDeviceExists and CreateHidDeviceInfo; SelbeVioDevicePathMatch
		/// checks the same digits as plain text.
		/// </summary>
		public const int VendorId = 0x2453;
		public const int ProductId = 0x0100;
		/// <summary>
		/// The DFU pair is checked only as text in the path; for example, DfuProductId formats as
		/// "PID_DF11" under {pid:X4}. No attribute read confirms it.
		/// </summary>
		public const int DfuVendorId = 0x0483;
		public const int DfuProductId = 0xDF11;
		public const int Usage = 0x0001;
		public const int UsagePage = 0x008C;
		/// <summary>
		/// Compared with HIDP_CAPS.UsagePage. A HID device with a matching VID/PID but any other
		/// usage page is rejected, as is one whose capabilities could not be read (fields left at
		/// zero).
		/// </summary>
		public const int UsagePageAlt = -256;

		static SelbeVioDetect()
		{
			// Runs once, before first access to the class, so HidGuid is set before any HID
			// enumeration uses it.
			HidD_GetHidGuid(out HidGuid);
		}

		// Paths
		public static bool HidDevicePathValid(string devicePath)
		{
			// Pure string test with no I/O: the path must contain "HID", "VID_2453" and "PID_0100"
			// somewhere, in any case. A null path throws from IndexOf.
			return DevicePathValid(devicePath, "HID", VendorId, ProductId);
		}

		public static async Task<bool> HidDevicePathValidAsync(string devicePath)
		{
			// Task.Run wrapper; the check itself does no blocking work, so this only moves it to
			// the thread pool.
			return await DevicePathValidAsync(devicePath, "HID", VendorId, ProductId);
		}

		public static bool HidDeviceExists(string devicePath)
		{
			bool result = false;

			SECURITY_ATTRIBUTES security = new SECURITY_ATTRIBUTES();
			security.nLength = Marshal.SizeOf(security);
			security.lpSecurityDescriptor = IntPtr.Zero;
			security.bInheritHandle = true;
			// Desired access 0 requests a handle only for querying, not for reading or writing
			// reports. Share mode 3 (read|write) lets the open succeed while other handles to the
			// device are open. The using disposes the handle even when validation fails.
			using (var deviceFile = CreateFile(devicePath, 0, 3, ref security, OPEN_EXISTING, 0, IntPtr.Zero))
			{
				if (deviceFile.HandleValid())
				{
					var attributes = new HIDD_ATTRIBUTES();
					attributes.Size = Marshal.SizeOf(attributes);
					// The attributes call must succeed and both IDs must match before capabilities
					// are read; a failed call leaves the device rejected.
					if (HidD_GetAttributes(deviceFile, ref attributes) && attributes.VendorID == VendorId && attributes.ProductID == ProductId)
					{
						HIDP_CAPS capabilities = new HIDP_CAPS();
						IntPtr preparsedData = IntPtr.Zero;
						// Preparsed data is freed right after HidP_GetCaps. If it cannot be
						// obtained, capabilities keeps its default zeros, so the usage-page test
						// below fails.
						if (HidD_GetPreparsedData(deviceFile, ref preparsedData))
						{
							HidP_GetCaps(preparsedData, ref capabilities);
							HidD_FreePreparsedData(preparsedData);
						}
						result = capabilities.UsagePage == UsagePageAlt;
					}
				}
			}

			return result;
		}

		public static async Task<bool> HidDeviceExistsAsync(string devicePath)
		{
			// Runs the blocking CreateFile/HidD calls on a thread pool thread so the caller's
			// thread is not held.
			return await Task.Run(() =>
			{
				return HidDeviceExists(devicePath);
			});
		}

		public static string FindHidDevicePath()
		{
			// Returns the first enumerated HID interface path that passes HidDeviceExists, or null
			// when none is present.
			return FindDevice(HidGuid, (string path) =>
			{
				return HidDeviceExists(path) ? path : null;
			});
		}

		public static string FindHidDevicePath(Func<string, bool> validDevice)
		{
			return FindDevice(HidGuid, (string path) =>
			{
				// The caller's filter runs first and && short-circuits, so HidDeviceExists opens
				// only paths the filter accepted.
				return (validDevice(path) && HidDeviceExists(path)) ? path : null;
			});
		}

		public static async Task<string> FindHidDevicePathAsync()
		{
			// Candidates are tested one at a time; each await completes before the next interface
			// is enumerated.
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				return (await HidDeviceExistsAsync(path)) ? path : null;
			});
		}

		public static async Task<string> FindHidDevicePathAsync(Func<string, bool> validDevice)
		{
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				return ((validDevice(path) && await HidDeviceExistsAsync(path))) ? path : null;
			});
		}

		public static async Task<string> FindHidDevicePathAsync(Func<string, Task<bool>> validDevice)
		{
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				// The caller's async filter and the existence check are awaited in order; a false
				// from the filter skips opening the device.
				return ((await validDevice(path) && await HidDeviceExistsAsync(path))) ? path : null;
			});
		}

		public static IEnumerable<string> EnumerateHidDevicePaths()
		{
			// Returns a list, empty when nothing matches or the device set cannot be built.
			return EnumerateDevices(HidGuid, (string path) =>
			{
				return HidDeviceExists(path) ? path : null;
			});
		}

		public static IEnumerable<string> EnumerateHidDevicePaths(Func<string, bool> validDevice)
		{
			return EnumerateDevices(HidGuid, (string path) =>
			{
				return (validDevice(path) && HidDeviceExists(path)) ? path : null;
			});
		}

		public static async Task<IEnumerable<string>> EnumerateHidDevicePathsAsync()
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return (await HidDeviceExistsAsync(path)) ? path : null;
			});
		}

		public static async Task<IEnumerable<string>> EnumerateHidDevicePathsAsync(Func<string, bool> validDevice)
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return (validDevice(path) && await HidDeviceExistsAsync(path)) ? path : null;
			});
		}

		public static async Task<IEnumerable<string>> EnumerateHidDevicePathsAsync(Func<string, Task<bool>> validDevice)
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return ((await validDevice(path)) && (await HidDeviceExistsAsync(path))) ? path : null;
			});
		}

		// Device info
		public static SelbeVioDeviceInfo FindHidDeviceInfo()
		{
			return FindDevice(HidGuid, (string path) =>
			{
				// CreateHidDeviceInfo returns null for paths or devices that fail its checks, and
				// FindDevice treats that as "keep looking".
				return CreateHidDeviceInfo(path);
			});
		}

		public static SelbeVioDeviceInfo FindHidDeviceInfo(string devicePath)
		{
			return FindDevice(HidGuid, (string path) =>
			{
				// Only an interface whose path equals devicePath, ignoring case, is built. If that
				// device is not present the result is null, even when the path text itself is
				// valid.
				return path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase) ? CreateHidDeviceInfo(path) : null;
			});
		}

		public static SelbeVioDeviceInfo FindHidDeviceInfo(Func<string, bool> validDevice)
		{
			return FindDevice(HidGuid, (string path) =>
			{
				return validDevice(path) ? CreateHidDeviceInfo(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindHidDeviceInfoAsync()
		{
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				return await CreateHidDeviceInfoAsync(path);
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindHidDeviceInfoAsync(string devicePath)
		{
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				return path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase) ? await CreateHidDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindHidDeviceInfoAsync(Func<string, bool> validDevice)
		{
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				// validDevice is synchronous and is evaluated before the Task.Run-backed info
				// creation starts.
				return validDevice(path) ? await CreateHidDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindHidDeviceInfoAsync(Func<string, Task<bool>> validDevice)
		{
			return await FindDeviceAsync(HidGuid, async (string path) =>
			{
				return await validDevice(path) ? await CreateHidDeviceInfoAsync(path) : null;
			});
		}

		public static IEnumerable<SelbeVioDeviceInfo> EnumerateHidDeviceInfo()
		{
			return EnumerateDevices(HidGuid, (string path) =>
			{
				return CreateHidDeviceInfo(path);
			});
		}

		public static IEnumerable<SelbeVioDeviceInfo> EnumerateHidDeviceInfo(string devicePath)
		{
			return EnumerateDevices(HidGuid, (string path) =>
			{
				// Only interfaces equal to devicePath are built, so the list normally holds zero
				// or one entry.
				return path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase) ? CreateHidDeviceInfo(path) : null;
			});
		}

		public static IEnumerable<SelbeVioDeviceInfo> EnumerateHidDeviceInfo(Func<string, bool> validDevice)
		{
			return EnumerateDevices(HidGuid, (string path) =>
			{
				return validDevice(path) ? CreateHidDeviceInfo(path) : null;
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateHidDeviceInfoAsync()
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return await CreateHidDeviceInfoAsync(path);
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateHidDeviceInfoAsync(string devicePath)
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return (path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase)) ? await CreateHidDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateHidDeviceInfoAsync(Func<string, bool> validDevice)
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return validDevice(path) ? await CreateHidDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateHidDeviceInfoAsync(Func<string, Task<bool>> validDevice)
		{
			return await EnumerateDevicesAsync(HidGuid, async (string path) =>
			{
				return await validDevice(path)? await CreateHidDeviceInfoAsync(path) : null;
			});
		}

		// DFU

		// Paths
		public static bool DfuDevicePathValid(string devicePath)
		{
			// Same substring test as the HID check, but requiring "USB" and the DFU VID/PID.
			return DevicePathValid(devicePath, "USB", DfuVendorId, DfuProductId);
		}

		public static async Task<bool> DfuDevicePathValidAsync(string devicePath)
		{
			return await DevicePathValidAsync(devicePath, "USB", DfuVendorId, DfuProductId);
		}

		public static bool DfuDeviceExists(string devicePath)
		{
			// Existence here means the path is currently enumerated under DfuGuid, equals
			// devicePath and passes DfuDevicePathValid; no handle is opened.
			return (FindDfuDevicePath((string path) =>
			{
				return path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase);
			}) != null);
		}

		public static async Task<bool> DfuDeviceExistsAsync(string devicePath)
		{
			return (await FindDfuDevicePathAsync((string path) =>
			{
				return path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase);
			}) != null);
		}

		public static string FindDfuDevicePath()
		{
			// DFU lookups use FindInterface, which enumerates interfaces across the whole set
			// instead of per device info element.
			return FindInterface(DfuGuid, (string path) =>
			{
				return DfuDevicePathValid(path) ? path : null;
			});
		}

		public static string FindDfuDevicePath(Func<string, bool> validDevice)
		{
			return FindInterface(DfuGuid, (string path) =>
			{
				return (validDevice(path) && DfuDevicePathValid(path)) ? path : null;
			});
		}

		public static async Task<string> FindDfuDevicePathAsync()
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return (await DfuDevicePathValidAsync(path)) ? path : null;
			});
		}

		public static async Task<string> FindDfuDevicePathAsync(Func<string, bool> validDevice)
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return ((validDevice(path) && await DfuDevicePathValidAsync(path))) ? path : null;
			});
		}

		public static async Task<string> FindDfuDevicePathAsync(Func<string, Task<bool>> validDevice)
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return ((await validDevice(path) && await DfuDevicePathValidAsync(path))) ? path : null;
			});
		}

		public static IEnumerable<string> EnumerateDfuDevicePaths()
		{
			return EnumerateInterfaces(DfuGuid, (string path) =>
			{
				return DfuDevicePathValid(path) ? path : null;
			});
		}

		public static IEnumerable<string> EnumerateDfuDevicePaths(Func<string, bool> validDevice)
		{
			return EnumerateInterfaces(DfuGuid, (string path) =>
			{
				return (validDevice(path) && DfuDevicePathValid(path)) ? path : null;
			});
		}

		public static async Task<IEnumerable<string>> EnumerateDfuDevicePathsAsync()
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return (await DfuDevicePathValidAsync(path)) ? path : null;
			});
		}

		public static async Task<IEnumerable<string>> EnumerateDfuDevicePathsAsync(Func<string, bool> validDevice)
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return ((validDevice(path) && await DfuDevicePathValidAsync(path))) ? path : null;
			});
		}

		public static async Task<IEnumerable<string>> EnumerateDfuDevicePathsAsync(Func<string, Task<bool>> validDevice)
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return ((await validDevice(path) && await DfuDevicePathValidAsync(path))) ? path : null;
			});
		}

		// Device info
		public static SelbeVioDeviceInfo FindDfuDeviceInfo()
		{
			// The path is validated before CreateDfuDeviceInfo opens an UpdateDevice session; that
			// method repeats the check itself.
			return FindInterface(DfuGuid, (string path) =>
			{
				return DfuDevicePathValid(path) ? CreateDfuDeviceInfo(path) : null;
			});
		}

		public static SelbeVioDeviceInfo FindDfuDeviceInfo(string devicePath)
		{
			return FindInterface(DfuGuid, (string path) =>
			{
				// Path equality is tested first, so non-matching interfaces are dismissed without
				// the substring scan.
				return (path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase) && DfuDevicePathValid(path)) ? CreateDfuDeviceInfo(path) : null;
			});
		}

		public static SelbeVioDeviceInfo FindDfuDeviceInfo(Func<string, bool> validDevice)
		{
			return FindInterface(DfuGuid, (string path) =>
			{
				return (validDevice(path) && DfuDevicePathValid(path)) ? CreateDfuDeviceInfo(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindDfuDeviceInfoAsync()
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return (await DfuDevicePathValidAsync(path)) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindDfuDeviceInfoAsync(string devicePath)
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return (path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase) && await DfuDevicePathValidAsync(path)) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindDfuDeviceInfoAsync(Func<string, bool> validDevice)
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return (validDevice(path) && await DfuDevicePathValidAsync(path)) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<SelbeVioDeviceInfo> FindDfuDeviceInfoAsync(Func<string, Task<bool>> validDevice)
		{
			return await FindInterfaceAsync(DfuGuid, async (string path) =>
			{
				return ((await validDevice(path) && await DfuDevicePathValidAsync(path))) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		public static IEnumerable<SelbeVioDeviceInfo> EnumerateDfuDeviceInfo()
		{
			return EnumerateInterfaces(DfuGuid, (string path) =>
			{
				// No filter here. CreateDfuDeviceInfo returns null for paths that fail
				// DfuDevicePathValid or cannot be opened, and those results are dropped.
				return CreateDfuDeviceInfo(path);
			});
		}

		public static IEnumerable<SelbeVioDeviceInfo> EnumerateDfuDeviceInfo(string devicePath)
		{
			return EnumerateInterfaces(DfuGuid, (string path) =>
			{
				return path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase) ? CreateDfuDeviceInfo(path) : null;
			});
		}

		public static IEnumerable<SelbeVioDeviceInfo> EnumerateDfuDeviceInfo(Func<string, bool> validDevice)
		{
			return EnumerateInterfaces(DfuGuid, (string path) =>
			{
				return validDevice(path) ? CreateDfuDeviceInfo(path) : null;
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateDfuDeviceInfoAsync()
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return await CreateDfuDeviceInfoAsync(path);
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateDfuDeviceInfoAsync(string devicePath)
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return (path.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase)) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateDfuDeviceInfoAsync(Func<string, bool> validDevice)
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return validDevice(path) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		public static async Task<IEnumerable<SelbeVioDeviceInfo>> EnumerateDfuDeviceInfoAsync(Func<string, Task<bool>> validDevice)
		{
			return await EnumerateInterfacesAsync(DfuGuid, async (string path) =>
			{
				return await validDevice(path) ? await CreateDfuDeviceInfoAsync(path) : null;
			});
		}

		/// <summary>
		/// Walks device info elements by index until SetupDiEnumDeviceInfo returns false, and for
		/// each element walks its interfaces of the same GUID with a second index. Each path goes
		/// to createDevice; the first non-null result is returned, and the using closes the set
		/// handle on that early return. Returns null if the handle is invalid, no interface exists,
		/// or every callback returned null.
		/// </summary>
		private static TDevice FindDevice<TDevice>(Guid guid, Func<string, TDevice> createDevice) where TDevice : class
		{
			// DIGCF_PRESENT limits the set to devices currently connected; DIGCF_DEVICEINTERFACE
			// makes guid an interface class GUID rather than a setup class.
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					// cbSize must be set before SetupDiEnumDeviceInfo, which refills this same
					// struct on each iteration.
					var deviceInfoData = CreateDeviceInfoData();
					int deviceIndex = 0;
					while (SetupDiEnumDeviceInfo(deviceInfoSet, deviceIndex, ref deviceInfoData))
					{
						// Recreated for each device, so the interface index restarts at 0 with a
						// fresh cbSize-initialised struct.
						var deviceInterfaceData = CreateDeviceInterfaceData();
						int deviceInterfaceIndex = 0;
						while (SetupDiEnumDeviceInterfaces(deviceInfoSet, ref deviceInfoData, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
							// An interface whose detail query fails is skipped rather than ending
							// the walk.
							if (devicePath != null)
							{
								var device = createDevice(devicePath);
								if (device != null)
								{
									return device;
								}
							}

							deviceInterfaceIndex++;
						}

						deviceIndex++;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Same two-level walk as FindDevice, but collects every non-null callback result in
		/// enumeration order instead of stopping at the first.
		/// </summary>
		private static IEnumerable<TDevice> EnumerateDevices<TDevice>(Guid guid, Func<string, TDevice> createDevice) where TDevice : class
		{
			List<TDevice> devices = new List<TDevice>();
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					var deviceInfoData = CreateDeviceInfoData();
					int deviceIndex = 0;
					while (SetupDiEnumDeviceInfo(deviceInfoSet, deviceIndex, ref deviceInfoData))
					{
						var deviceInterfaceData = CreateDeviceInterfaceData();
						int deviceInterfaceIndex = 0;
						while (SetupDiEnumDeviceInterfaces(deviceInfoSet, ref deviceInfoData, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
							if (devicePath != null)
							{
								var device = createDevice(devicePath);
								if (device != null)
								{
									devices.Add(device);
								}
							}

							deviceInterfaceIndex++;
						}

						deviceIndex++;
					}
				}
			}

			return devices;
		}

		/// <summary>
		/// Async twin of FindDevice. The device info set stays open across each awaited callback
		/// and is closed when the method finishes, including on an early return.
		/// </summary>
		private static async Task<TDevice> FindDeviceAsync<TDevice>(Guid guid, Func<string, Task<TDevice>> createDevice) where TDevice : class
		{
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					var deviceInfoData = CreateDeviceInfoData();
					int deviceIndex = 0;
					while (SetupDiEnumDeviceInfo(deviceInfoSet, deviceIndex, ref deviceInfoData))
					{
						var deviceInterfaceData = CreateDeviceInterfaceData();
						int deviceInterfaceIndex = 0;
						while (SetupDiEnumDeviceInterfaces(deviceInfoSet, ref deviceInfoData, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
							if (devicePath != null)
							{
								var device = await createDevice(devicePath);
								if (device != null)
								{
									return device;
								}
							}

							deviceInterfaceIndex++;
						}

						deviceIndex++;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Async twin of EnumerateDevices; callbacks are awaited one after another, so results keep
		/// enumeration order.
		/// </summary>
		private static async Task<IEnumerable<TDevice>> EnumerateDevicesAsync<TDevice>(Guid guid, Func<string, Task<TDevice>> createDevice) where TDevice : class
		{
			List<TDevice> devices = new List<TDevice>();
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					var deviceInfoData = CreateDeviceInfoData();
					int deviceIndex = 0;
					while (SetupDiEnumDeviceInfo(deviceInfoSet, deviceIndex, ref deviceInfoData))
					{
						var deviceInterfaceData = CreateDeviceInterfaceData();
						int deviceInterfaceIndex = 0;
						while (SetupDiEnumDeviceInterfaces(deviceInfoSet, ref deviceInfoData, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
							if (devicePath != null)
							{
								var device = await createDevice(devicePath);
								if (device != null)
								{
									devices.Add(device);
								}
							}

							deviceInterfaceIndex++;
						}

						deviceIndex++;
					}
				}
			}

			return devices;
		}

		/// <summary>
		/// Single-level walk: passing IntPtr.Zero as the device info element asks
		/// SetupDiEnumDeviceInterfaces for the index-th interface of guid across the whole set. The
		/// loop ends at the first index that fails to enumerate.
		/// </summary>
		private static TDevice FindInterface<TDevice>(Guid guid, Func<string, TDevice> createDevice) where TDevice : class
		{
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					int deviceInterfaceIndex = 0;
					while (true)
					{
						// A fresh struct per index keeps cbSize valid for each call.
						var deviceInterfaceData = CreateDeviceInterfaceData();
						if (!SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							break;
						}

						string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
						if (devicePath != null)
						{
							var device = createDevice(devicePath);
							if (device != null)
							{
								return device;
							}
						}

						deviceInterfaceIndex++;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Collects every non-null result of the single-level interface walk; an invalid set handle
		/// yields an empty list.
		/// </summary>
		private static IEnumerable<TDevice> EnumerateInterfaces<TDevice>(Guid guid, Func<string, TDevice> createDevice) where TDevice : class
		{
			List<TDevice> devices = new List<TDevice>();
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					int deviceInterfaceIndex = 0;
					while (true)
					{
						var deviceInterfaceData = CreateDeviceInterfaceData();
						if (!SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							break;
						}

						string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
						if (devicePath != null)
						{
							var device = createDevice(devicePath);
							if (device != null)
							{
								devices.Add(device);
							}
						}

						deviceInterfaceIndex++;
					}
				}
			}

			return devices;
		}

		/// <summary>
		/// Async twin of FindInterface, with one awaited callback at a time.
		/// </summary>
		private static async Task<TDevice> FindInterfaceAsync<TDevice>(Guid guid, Func<string, Task<TDevice>> createDevice) where TDevice : class
		{
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					int deviceInterfaceIndex = 0;
					while (true)
					{
						var deviceInterfaceData = CreateDeviceInterfaceData();
						if (!SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							break;
						}

						string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
						if (devicePath != null)
						{
							var device = await createDevice(devicePath);
							if (device != null)
							{
								return device;
							}
						}

						deviceInterfaceIndex++;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Async twin of EnumerateInterfaces, keeping enumeration order.
		/// </summary>
		private static async Task<IEnumerable<TDevice>> EnumerateInterfacesAsync<TDevice>(Guid guid, Func<string, Task<TDevice>> createDevice) where TDevice : class
		{
			List<TDevice> devices = new List<TDevice>();
			using (SafeDeviceInfoListHandle deviceInfoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (DIGCF_PRESENT | DIGCF_DEVICEINTERFACE)))
			{
				if (deviceInfoSet.HandleValid())
				{
					int deviceInterfaceIndex = 0;
					while (true)
					{
						var deviceInterfaceData = CreateDeviceInterfaceData();
						if (!SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref guid, deviceInterfaceIndex, ref deviceInterfaceData))
						{
							break;
						}

						string devicePath = GetDevicePath(deviceInfoSet, deviceInterfaceData);
						if (devicePath != null)
						{
							var device = await createDevice(devicePath);
							if (device != null)
							{
								devices.Add(device);
							}
						}

						deviceInterfaceIndex++;
					}
				}
			}

			return devices;
		}

		private static SP_DEVICE_INTERFACE_DATA CreateDeviceInterfaceData()
		{
			// SetupAPI rejects the struct unless cbSize equals its marshalled size; the other
			// fields are zeroed and only cbSize matters on input.
			return new SP_DEVICE_INTERFACE_DATA()
			{
				cbSize = Marshal.SizeOf<SP_DEVICE_INTERFACE_DATA>(),
				interfaceClassGuid = Guid.Empty,
				flags = 0,
				reserved = IntPtr.Zero
			};
		}

		/// <summary>
		/// Same cbSize requirement as the interface data; devInst is filled in by
		/// SetupDiEnumDeviceInfo.
		/// </summary>
		private static SP_DEVINFO_DATA CreateDeviceInfoData()
		{
			return new SP_DEVINFO_DATA()
			{
				cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>(),
				devInst = 0,
				classGuid = Guid.Empty,
				reserved = IntPtr.Zero
			};
		}

		private static SP_DEVICE_INTERFACE_DETAIL_DATA CreateDeviceInterfaceDetailData()
		{
			// Only cbSize is set here; DevicePath is written by SetupDiGetDeviceInterfaceDetail.
			SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();
			// Don't use the size of because we need it to be 4/5 rather than 8 (64 bit)
			deviceInterfaceDetailData.cbSize = (IntPtr.Size == 8) ? 8 : (4 + Marshal.SystemDefaultCharSize);

			return deviceInterfaceDetailData;
		}

		/// <summary>
		/// Two-call pattern: the first call passes no buffer only to learn the required size in
		/// size, and its return value is ignored. The second call fills the detail struct. Returns
		/// null when the second call fails, which the walkers treat as "skip this interface".
		/// </summary>
		private static string GetDevicePath(SafeDeviceInfoListHandle deviceInfoSet, SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
		{
			int size = 0;

			var deviceInterfaceDetailData = CreateDeviceInterfaceDetailData();
			SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, IntPtr.Zero, 0, ref size, IntPtr.Zero);
			// size comes from the first call and is passed as the buffer size of the struct.
			if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, ref deviceInterfaceDetailData, size, ref size, IntPtr.Zero))
			{
				return deviceInterfaceDetailData.DevicePath;
			}

			return null;
		}

		/// <summary>
		/// Runs the cheap path-text check first, then opens the device and repeats the
		/// HidDeviceExists checks (attributes and usage page) inline before reading strings.
		/// Returns null if any check fails; otherwise returns an info object in Normal mode with a
		/// default DFU version and the HID connection type.
		/// </summary>
		public static SelbeVioDeviceInfo CreateHidDeviceInfo(string devicePath)
		{
			if (!HidDevicePathValid(devicePath))
			{
				return null;
			}

			SelbeVioDeviceInfo deviceInfo = null;

			SECURITY_ATTRIBUTES security = new SECURITY_ATTRIBUTES();
			security.nLength = Marshal.SizeOf(security);
			security.lpSecurityDescriptor = IntPtr.Zero;
			security.bInheritHandle = true;
			using (var deviceFile = CreateFile(devicePath, 0, 3, ref security, OPEN_EXISTING, 0, IntPtr.Zero))
			{
				if (deviceFile.HandleValid())
				{
					var attributes = new HIDD_ATTRIBUTES();
					attributes.Size = Marshal.SizeOf(attributes);
					if (HidD_GetAttributes(deviceFile, ref attributes) && attributes.VendorID == VendorId && attributes.ProductID == ProductId)
					{
						HIDP_CAPS capabilities = new HIDP_CAPS();
						IntPtr preparsedData = IntPtr.Zero;
						if (HidD_GetPreparsedData(deviceFile, ref preparsedData))
						{
							HidP_GetCaps(preparsedData, ref capabilities);
							HidD_FreePreparsedData(preparsedData);
						}

						if (capabilities.UsagePage == UsagePageAlt)
						{
							deviceInfo = new SelbeVioDeviceInfo();
							deviceInfo.DevicePath = devicePath;
							deviceInfo.DeviceMode = DeviceMode.Normal;
							// VersionNumber is split into its high and low byte; for example,
							// 0x0213 gives 2 and 19 (0x13). Bits above the low 16 are masked away.
							deviceInfo.DeviceVersion = new SelbeVioVersion((int)((attributes.VersionNumber & 0xFF00) >> 8), (int)(attributes.VersionNumber & 0x00FF));
							// Left at the default constructor value; this path reads no DFU
							// version.
							deviceInfo.DfuVersion = new SelbeVioVersion();

							// 254 bytes hold 127 UTF-16 characters; the same buffer is reused for
							// the product, serial and manufacturer strings.
							byte[] buffer = new byte[254];

							// Product name
							string deviceName;
							if (HidD_GetProductString(deviceFile, ref buffer[0], buffer.Length))
							{
								// HID strings are UTF-16, so Encoding.Unicode decodes them.
								// Splitting at NUL keeps only the text before the first terminator
								// and discards the rest of the buffer.
								string[] pieces = Encoding.Unicode.GetString(buffer).Split('\0');
								deviceName = pieces[0];

								// The raw product string passes through SelbeVioUtil.GetMediaName
								// before it is stored.
								deviceInfo.DeviceName = SelbeVioUtil.GetMediaName(deviceName);
							}
							else
							{
								deviceInfo.DeviceName = String.Empty;
							}

							// Get serial number
							if (HidD_GetSerialNumberString(deviceFile, ref buffer[0], buffer.Length))
							{
								// Decodes all 127 characters; the loop below reads at most the
								// first 16.
								char[] chars = Encoding.Unicode.GetChars(buffer);
								StringBuilder sb = new StringBuilder();
								// Only the first 16 characters are inspected, reading stops at the
								// first NUL, and other control characters are dropped. The serial
								// is therefore at most 16 characters long.
								for (int i = 0; i < 16 && chars[i] != '\0'; i++)
								{
									if (!Char.IsControl(chars[i]))
									{
										sb.Append(chars[i]);
									}
								}

								string serialNumber = sb.ToString();
								deviceInfo.SerialNumber = serialNumber;
								// The helper receives the full decoded array and the length of the
								// filtered serial.
								deviceInfo.SerialNumberIsDefault = SerialNumberHelper.CheckIfSerialNumberDefault(chars, serialNumber.Length);
							}
							else
							{
								deviceInfo.SerialNumber = string.Empty;
								// A serial string that cannot be read is recorded as empty and
								// flagged as default.
								deviceInfo.SerialNumberIsDefault = true;
							}

							// Manufacturer
							string VendorName;
							if (HidD_GetManufacturerString(deviceFile, ref buffer[0], buffer.Length))
							{
								string[] pieces = Encoding.Unicode.GetString(buffer).Split('\0');
								VendorName = pieces[0];
								deviceInfo.Manufacturer = VendorName;
							}
							else
							{
								deviceInfo.Manufacturer = String.Empty;
							}
							
							deviceInfo.ConnectionType = ConnectionType.HID;
						}
					}
				}
			}

			return deviceInfo;
		}

		/// <summary>
		/// Task.Run wrapper; the work is synchronous handle and HidD calls.
		/// </summary>
		public static async Task<SelbeVioDeviceInfo> CreateHidDeviceInfoAsync(string devicePath)
		{
			return await Task.Run(() => 
			{
				return CreateHidDeviceInfo(devicePath);
			});
		}

		/// <summary>
		/// Synchronous wrapper over the async builder. Task.Run makes the awaits continue on the
		/// thread pool rather than on the caller's synchronization context, so blocking on
		/// GetResult does not wait for a context the caller holds. GetAwaiter().GetResult()
		/// rethrows the original exception rather than an AggregateException.
		/// </summary>
		public static SelbeVioDeviceInfo CreateDfuDeviceInfo(string devicePath)
		{
			return Task.Run(async () =>
			{
				return await CreateDfuDeviceInfoAsync(devicePath);
			}).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns null for a path that fails DfuDevicePathValid or for an UpdateDevice that cannot
		/// be opened. A device that opens but reports no name is still returned, marked Unnamed_Dfu
		/// with default versions. The using disposes the UpdateDevice on every exit path, after
		/// CloseAsync on the success path.
		/// </summary>
		public static async Task<SelbeVioDeviceInfo> CreateDfuDeviceInfoAsync(string devicePath)
		{
			if (!DfuDevicePathValid(devicePath))
			{
				return null;
			}

			using (UpdateDevice device = new UpdateDevice())
			{
				// The OpenAsync result is checked through its Failed flag; on failure the using
				// still disposes the device.
				if ((await device.OpenAsync(devicePath)).Failed)
				{
					return null;
				}

				SelbeVioDeviceInfo deviceInfo = new SelbeVioDeviceInfo();
				// On success, the name, flash and DFU versions and the mode all come from the
				// device's name result; the path is stored in both branches.
				var nameResult = await device.GetDFUDeviceNameAsync(-2);
				if (nameResult.Successful)
				{
					deviceInfo.DeviceName = SelbeVioUtil.GetMediaName(nameResult.DeviceName);
					deviceInfo.DevicePath = devicePath;
					deviceInfo.DeviceVersion = new SelbeVioVersion(nameResult.VersionFlash);
					deviceInfo.DfuVersion = new SelbeVioVersion(nameResult.VersionDfu);
					deviceInfo.DeviceMode = nameResult.DeviceMode;
				}
				else
				{
					deviceInfo.DeviceName = String.Empty;
					deviceInfo.DevicePath = devicePath;
					deviceInfo.DeviceVersion = new SelbeVioVersion();
					deviceInfo.DfuVersion = new SelbeVioVersion();
					deviceInfo.DeviceMode = DeviceMode.Unnamed_Dfu;
				}
				// Serial and manufacturer are not read in DFU mode and are set to empty, with the
				// serial flagged as default.
				deviceInfo.SerialNumber = String.Empty;
				deviceInfo.SerialNumberIsDefault = true;
				deviceInfo.Manufacturer = String.Empty;
				deviceInfo.ConnectionType = ConnectionType.HID;

				await device.CloseAsync();

				return deviceInfo;
			}
		}

		/// <summary>
		/// Plain case-insensitive substring tests: mode, "VID_" plus four uppercase hex digits, and
		/// "PID_" plus four, must each appear somewhere in the path, in any order. For example,
		/// with the HID constants the path needs "HID", "VID_2453" and "PID_0100".
		/// </summary>
		private static bool DevicePathValid(string devicePath, string mode, int vid, int pid)
		{
			if (devicePath.IndexOf(mode, StringComparison.InvariantCultureIgnoreCase) < 0 ||
				devicePath.IndexOf($"VID_{vid:X4}", StringComparison.InvariantCultureIgnoreCase) < 0 ||
				devicePath.IndexOf($"PID_{pid:X4}", StringComparison.InvariantCultureIgnoreCase) < 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same test without the mode text; Uninstall applies it to device instance IDs rather than
		/// interface paths.
		/// </summary>
		private static bool DevicePathValid(string devicePath, int vid, int pid)
		{
			if (devicePath.IndexOf($"VID_{vid:X4}", StringComparison.InvariantCultureIgnoreCase) < 0 ||
				devicePath.IndexOf($"PID_{pid:X4}", StringComparison.InvariantCultureIgnoreCase) < 0)
			{
				return false;
			}

			return true;
		}

		private static async Task<bool> DevicePathValidAsync(string devicePath, string mode, int vid, int pid)
		{
			return await Task.Run(() =>
			{
				return DevicePathValid(devicePath, mode, vid, pid);
			});
		}

		/// <summary>
		/// Returns the devnode's instance ID, up to 200 characters. Any return from
		/// CM_Get_Device_ID other than 0 (success) yields an empty string, so a failed call cannot
		/// leave partial text.
		/// </summary>
		private static string GetDeviceId(int hDevInfo)
		{
			StringBuilder instanceId = new StringBuilder(200);
			int device_interface_details = CM_Get_Device_ID(hDevInfo, instanceId, instanceId.Capacity, 0);
			if (device_interface_details != 0)
			{
				instanceId.Clear();
			}

			return instanceId.ToString();
		}

		/// <summary>
		/// Reads the device's base container ID property as text and parses it. If the read fails,
		/// containerId is not a GUID string and the Guid constructor throws FormatException, which
		/// propagates to the caller.
		/// </summary>
		private static Guid GetContainerId(SafeDeviceInfoListHandle deviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
		{
			int regType = 0;
			int outSize = 0;
			string containerId = string.Empty;
			StringBuilder buffer = new StringBuilder(200);
			if (SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref deviceInfoData, SPDRP_BASE_CONTAINERID, ref regType, buffer, buffer.Capacity, ref outSize))
			{
				containerId = buffer.ToString();
			}

			return new Guid(containerId);
		}

		/// <summary>
		/// Maps a device path to the container ID of the first present devnode that
		/// SelbeVioDevicePathMatch accepts. Returns Guid.Empty for a null or empty path, when no
		/// devnode matches, or when any exception is thrown during the scan, because all exceptions
		/// are swallowed.
		/// </summary>
		private static Guid GetContainerId(string devicePath)
		{
			var result = Guid.Empty;

			if (string.IsNullOrEmpty(devicePath))
			{
				return result;
			}

			try
			{
				// DIGCF_ALLCLASSES with no class GUID enumerates every present device, not only
				// HID or DFU interfaces.
				using (var deviceInfoList = SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_ALLCLASSES))
				{
					if (deviceInfoList.HandleValid())
					{
						{
							var devinfo_data = new SP_DEVINFO_DATA();
							devinfo_data.cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>();
							devinfo_data.devInst = 0;
							devinfo_data.classGuid = Guid.Empty;
							devinfo_data.reserved = IntPtr.Zero;

							// Stops at the first match; later devnodes that would also match are
							// not examined.
							for (int i = 0; SetupDiEnumDeviceInfo(deviceInfoList, i, ref devinfo_data); i++)
							{
								if (SelbeVioDevicePathMatch(GetDeviceId(devinfo_data.devInst), devicePath))
								{
									result = GetContainerId(deviceInfoList, devinfo_data);
									break;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Do nothing
			}

			return result;
		}

		/// <summary>
		/// Compares an interface path with a devnode instance ID. Both must contain "2453" and
		/// "0100" as plain text; each is then split on '#' if it has one, else on '\', and segments
		/// 1 and 2 are compared ignoring case. Example:
		/// "\\?\hid#vid_2453&amp;pid_0100#7&amp;abc&amp;0&amp;0000#{...}" and
		/// "HID\VID_2453&amp;PID_0100\7&amp;ABC&amp;0&amp;0000" both yield "vid_2453&amp;pid_0100"
		/// and "7&amp;abc&amp;0&amp;0000", so they match. A string with fewer than three segments
		/// throws IndexOutOfRangeException.
		/// </summary>
		private static bool SelbeVioDevicePathMatch(string devicePath1, string devicePath2)
		{
			if (devicePath1.Contains("2453") && devicePath1.Contains("0100") && devicePath2.Contains("2453") && devicePath2.Contains("0100"))
			{
				var split1 = devicePath1.Contains("#") ? devicePath1.Split('#') : devicePath1.Split('\\');
				var split2 = devicePath2.Contains("#") ? devicePath2.Split('#') : devicePath2.Split('\\');
				if (string.Equals(split1[1], split2[1], StringComparison.InvariantCultureIgnoreCase) &&
					string.Equals(split1[2], split2[2], StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		public static UninstallAsyncResult Uninstall()
		{
			// With no path, every present devnode whose instance ID carries the normal-mode
			// VID/PID is removed.
			return Uninstall(null);
		}

		/// <summary>
		/// Removes devnodes whose instance ID contains the normal-mode VID/PID: all of them when
		/// devicePath is null or empty, otherwise only those in the same container as devicePath.
		/// Each removal sets DIF_REMOVE install params, calls the class installer, then reads the
		/// install params for restart or reboot flags. A failure records the last Win32 error and
		/// clears successful but does not stop the loop, so lastErrorCode holds the latest failure
		/// and rebootRequired is set if any device asked for it.
		/// </summary>
		public static UninstallAsyncResult Uninstall(string devicePath)
		{
			bool successful = true;
			bool rebootRequired = false;
			int lastErrorCode = 0;

			// Validate device path (no empty string)
			if (string.IsNullOrEmpty(devicePath))
			{
				// An empty path is folded into null so that both select the remove-all branch
				// below.
				devicePath = null;
			}
			// Resolved once, before the removal loop, while the device is still present; it is
			// Guid.Empty when devicePath is null or unmatched.
			var containerId = GetContainerId(devicePath);

			try
			{
				using (var deviceInfoList = SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_ALLCLASSES))
				{
					if (deviceInfoList.HandleValid())
					{
						{
							var devinfo_data = new SP_DEVINFO_DATA();
							devinfo_data.cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>();
							devinfo_data.devInst = 0;
							devinfo_data.classGuid = Guid.Empty;
							devinfo_data.reserved = IntPtr.Zero;

							// The counter is uint and is cast unchecked because the P/Invoke
							// signature takes int.
							for (uint i = 0; SetupDiEnumDeviceInfo(deviceInfoList, unchecked((int)i), ref devinfo_data); i++)
							{
								if (DevicePathValid(GetDeviceId(devinfo_data.devInst), VendorId, ProductId))
								{
									// With a path but no resolved container ID, the Guid.Empty
									// test blocks every removal, and the method still reports
									// success. Otherwise each VID/PID-matching devnode's own
									// container ID is read and compared.
									if (devicePath == null || (containerId != Guid.Empty && containerId == GetContainerId(deviceInfoList, devinfo_data)))
									{
										// DIF_REMOVE appears in the header, to say which install
										// function these params belong to, and again in the
										// SetupDiCallClassInstaller call; the scope is global with
										// HwProfile left at 0.
										var removedparams_data = new SP_REMOVEDEVICE_PARAMS()
										{
											ClassInstallHeader = new SP_CLASSINSTALL_HEADER()
											{
												cbSize = Marshal.SizeOf<SP_CLASSINSTALL_HEADER>(),
												InstallFunction = DIF_REMOVE
											},
											Scope = DI_REMOVEDEVICE_GLOBAL,
											HwProfile = 0
										};
										int size = Marshal.SizeOf<SP_REMOVEDEVICE_PARAMS>();
										if (SetupDiSetClassInstallParams(deviceInfoList, ref devinfo_data, ref removedparams_data, size))
										{
											if (SetupDiCallClassInstaller(DIF_REMOVE, deviceInfoList, ref devinfo_data))
											{
												// Two struct declarations exist, one per process
												// bitness; IntPtr.Size (8 in a 64-bit process) picks
												// the one to pass.
												if (IntPtr.Size == 8)
												{
													var device_install_params = new SP_DEVINSTALL_PARAMS_64();
													device_install_params.cbSize = Marshal.SizeOf<SP_DEVINSTALL_PARAMS_64>();
													if (SetupDiGetDeviceInstallParams(deviceInfoList, ref devinfo_data, ref device_install_params))
													{
														// Either flag counts; the result says only that a
														// restart is needed, not for which device.
														if ((device_install_params.Flags & (DI_NEEDRESTART | DI_NEEDREBOOT)) != 0)
														{
															rebootRequired = true;
														}
													}
													else
													{
														lastErrorCode = Marshal.GetLastWin32Error();
														successful = false;
													}
												}
												else
												{
													var device_install_params = new SP_DEVINSTALL_PARAMS_32();
													device_install_params.cbSize = Marshal.SizeOf<SP_DEVINSTALL_PARAMS_32>();
													if (SetupDiGetDeviceInstallParams(deviceInfoList, ref devinfo_data, ref device_install_params))
													{
														if ((device_install_params.Flags & (DI_NEEDRESTART | DI_NEEDREBOOT)) != 0)
														{
															rebootRequired = true;
														}
													}
													else
													{
														lastErrorCode = Marshal.GetLastWin32Error();
														successful = false;
													}
												}
											}
											else
											{
												lastErrorCode = Marshal.GetLastWin32Error();
												successful = false;
											}
										}
										else
										{
											lastErrorCode = Marshal.GetLastWin32Error();
											successful = false;
										}
									}
								}
							}
						}
					}
				}

				// Also reached when nothing matched, giving successful true with no reboot and
				// error 0.
				return new UninstallAsyncResult(successful, rebootRequired, lastErrorCode);
			}
			catch (Exception e)
			{
				// An exception keeps the flags gathered so far and replaces the error code with
				// one derived from the exception chain.
				return new UninstallAsyncResult(successful, rebootRequired, ExceptionToWin32ErrorCode(e));
			}
		}

		/// <summary>
		/// Task.Run wrapper around the blocking SetupAPI removal.
		/// </summary>
		public static async Task<UninstallAsyncResult> UninstallAsync(string devicePath)
		{
			return await Task.Run(() =>
			{
				return Uninstall(devicePath);
			});
		}

		/// <summary>
		/// Locates the root devnode (null device ID) and asks Configuration Manager to re-enumerate
		/// it, which scans the tree below it for hardware changes. Both calls report success as 0;
		/// otherwise the result carries false and Marshal.GetLastWin32Error.
		/// </summary>
		public static ScanForHardwareChangesAsyncResult ScanForHardwareChanges()
		{
			try
			{
				int index = 0;
				// && short-circuits, so re-enumeration is attempted only after the root devnode
				// was found; index receives that devnode handle.
				if (CM_Locate_DevNode(ref index, null, 0) == 0 && CM_Reenumerate_DevNode(index, 0) == 0)
				{
					return new ScanForHardwareChangesAsyncResult(true, 0);
				}

				return new ScanForHardwareChangesAsyncResult(false, Marshal.GetLastWin32Error());
			}
			catch (Exception e)
			{
				return new ScanForHardwareChangesAsyncResult(false, ExceptionToWin32ErrorCode(e));
			}
		}

		public static async Task<ScanForHardwareChangesAsyncResult> ScanForHardwareChangesAsync()
		{
			return await Task.Run(() =>
			{
				return ScanForHardwareChanges();
			});
		}

		/// <summary>
		/// Follows InnerException links until a Win32Exception is found and returns its ErrorCode;
		/// returns 0 if the chain has none.
		/// </summary>
		private static int ExceptionToWin32ErrorCode(Exception e)
		{
			if (e is Win32Exception w32e)
			{
				return w32e.ErrorCode;
			}

			if (e.InnerException != null)
			{
				return ExceptionToWin32ErrorCode(e.InnerException);
			}

			return 0;
		}
	}
}
