/*
 * Indexes a folder tree of per-version device XML files and serves the device configuration,
 * settings, and draw and tap test settings loaded from them, both synchronously and
 * asynchronously. OpenAsync scans <base>/<media>/<version>/ for *_config.xml files. It records in
 * devices, per media path and device name, the versions found, highest first. Each Get*Async call
 * goes through FindCacheEntry, which picks the highest version not above the requested one and
 * asks cache for it; on a miss, CreateCacheEntry reads the XML files and merges the legacy
 * settings into the configuration. Open must run before any lookup, because both key types take
 * their media part from defaultMediaPath, and CloseAsync empties both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using SelbeVio.Helpers;
using SelbeVio.Models;
using SelbeVio.Models.Legacy;

namespace SelbeVio.Services
{
    public class DeviceDataService : IDeviceDataService
    {
        /// <summary>
        /// Lookup key for the devices dictionary: the media folder (defaultMediaPath at the time of
        /// the call) and the device name cut from the file name.
        /// </summary>
        internal class DeviceKey
        {
            public readonly string Media;
            public readonly string Device;

            public DeviceKey(string media, string device)
            {
                Media  = media;
                Device = device;
            }
        }

        /// <summary>
        /// Compares both parts ordinally and ignores case, so a request for "pen" finds a device
        /// indexed from "Pen_config.xml". A null Media or Device makes GetHashCode throw
        /// ArgumentNullException, and defaultMediaPath is null before Open and after Close.
        /// </summary>
        internal class DeviceKeyComparer : IEqualityComparer<DeviceKey>
        {
            public bool Equals(DeviceKey x, DeviceKey y)
            {
                if (!string.Equals(x.Media, y.Media, StringComparison.OrdinalIgnoreCase))
                    return false;

                if (!string.Equals(x.Device, y.Device, StringComparison.OrdinalIgnoreCase))
                    return false;

                return true;
            }

            public int GetHashCode(DeviceKey obj)
            {
                int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Media);
                // Combines the two hashes as 31 * h1 + h2; int arithmetic wraps on overflow unless
                // checked arithmetic is enabled, so large hash values do not throw.
                return (31 * hash) + StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Device);
            }
        }

        /// <summary>
        /// Key for cache. Version is the folder version chosen by FindCacheEntry, not the version
        /// the caller asked for, so requests that resolve to the same folder share one entry.
        /// </summary>
        internal class CacheKey
        {
            public readonly string Media;
            public readonly string Device;
            public readonly SelbeVioVersion Version;

            public CacheKey(string media, string device, SelbeVioVersion version)
            {
                Media   = media;
                Device  = device;
                Version = version;
            }
        }

        /// <summary>
        /// Same case rules as DeviceKeyComparer, plus the version. SelbeVioVersion.Equals and
        /// GetHashCode must agree for cache hits.
        /// </summary>
        internal class CacheKeyComparer : IEqualityComparer<CacheKey>
        {
            public bool Equals(CacheKey x, CacheKey y)
            {
                if (!string.Equals(x.Media, y.Media, StringComparison.OrdinalIgnoreCase))
                    return false;

                if (!string.Equals(x.Device, y.Device, StringComparison.OrdinalIgnoreCase))
                    return false;

                if (!x.Version.Equals(y.Version))
                    return false;

                return true;
            }

            public int GetHashCode(CacheKey obj)
            {
                int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Media);
                hash = (31 * hash) + StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Device);
                hash = (31 * hash) + obj.Version.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// One loaded data set for a media, device and version. DrawTestSettings is null when the
        /// legacy settings have no DrawTestConfig, and GetDrawTestSettingsAsync then reports OK
        /// with null data.
        /// </summary>
        internal class DictionaryValue
        {
            public DeviceSettings DeviceSettings;
            public DeviceMediaConfiguration DeviceMediaConfiguration;
            public DrawTestSettings DrawTestSettings;
            public TapTestSettings TapTestSettings;
        }

        /// <summary>
        /// testTimeout is passed to every cache entry build; a zero or negative value falls back to
        /// 120 seconds inside CreateCacheEntry. The device factory ignores its key because each
        /// device starts with an empty version list that OpenAsync fills.
        /// </summary>
        public DeviceDataService(int testTimeout = 120)
        {
            devices = new AsyncDictionary<DeviceKey, List<SelbeVioVersion>>(
                async key => await CreateDeviceEntry(),
                new DeviceKeyComparer());

            cache = new AsyncDictionary<CacheKey, DictionaryValue>(
                async key => await CreateCacheEntry(key, testTimeout),
                new CacheKeyComparer());
        }

        private AsyncDictionary<DeviceKey, List<SelbeVioVersion>> devices;
        private AsyncDictionary<CacheKey, DictionaryValue> cache;

        private string baseMediaPath;
        private string defaultMediaPath;

        /// <summary>
        /// Folder of the entry assembly, used when Open gets no base path.
        /// </summary>
        private static string GetDefaultBaseMediaPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// The synchronous members wrap their async counterparts through RunSynchronous and block
        /// until the result is ready.
        /// </summary>
        public DataServiceResult Open(string defaultMediaPath)
        {
            return RunSynchronous(async () => await OpenAsync((string)null, defaultMediaPath));
        }

        public DataServiceResult Open(string baseMediaPath, string defaultMediaPath)
        {
            return RunSynchronous(async () => await OpenAsync(baseMediaPath, defaultMediaPath));
        }

        public DataServiceResult Close()
        {
            return RunSynchronous(async () => await CloseAsync());
        }

        public DataServiceResult<DeviceMediaConfiguration> GetDeviceConfiguration(string device, SelbeVioVersion version)
        {
            return RunSynchronous(async () => await GetDeviceConfigurationAsync(device, version));
        }

        public DataServiceResult<DeviceSettings> GetDeviceSettings(string device, SelbeVioVersion version)
        {
            return RunSynchronous(async () => await GetDeviceSettingsAsync(device, version));
        }

        public DataServiceResult<DrawTestSettings> GetDrawTestSettings(string device, SelbeVioVersion version)
        {
            return RunSynchronous(async () => await GetDrawTestSettingsAsync(device, version));
        }

        public DataServiceResult<TapTestSettings> GetTapTestSettings(string device, SelbeVioVersion version)
        {
            return RunSynchronous(async () => await GetTapTestSettingsAsync(device, version));
        }

        //
        // ASYNC
        //

        public Task<DataServiceResult> OpenAsync(string defaultMediaPath)
        {
            return OpenAsync((string)null, defaultMediaPath);
        }

        public Task<DataServiceResult> OpenAsync(string baseMediaPath, string defaultMediaPath)
        {
            // The scan runs on a thread pool thread. Any exception, including an I/O error while
            // listing folders, becomes an Exception result instead of faulting the task.
            return Task.Run<DataServiceResult>(async () =>
            {
                try
                {
                    // A null base path means the entry assembly's folder. Both fields are set
                    // before the existence check, so they hold the new paths even when
                    // DirectoryNotFound is returned.
                    this.baseMediaPath = baseMediaPath ?? GetDefaultBaseMediaPath() ;
                    this.defaultMediaPath = defaultMediaPath;

                    // Path.Combine returns defaultMediaPath alone when it is rooted, so an
                    // absolute media path overrides the base.
                    string path = Path.Combine(this.baseMediaPath, this.defaultMediaPath);

                    if (!Directory.Exists(path))
                        return new DataServiceResult(DataServiceState.DirectoryNotFound);

                    var dir = new DirectoryInfo(path);

                    // Only subfolders whose names parse as a SelbeVioVersion count; any other
                    // subfolder is skipped.
                    foreach (DirectoryInfo subDirectory in dir.GetDirectories("*.*"))
                    {
                        SelbeVioVersion version;

                        if (SelbeVioVersion.TryParse(subDirectory.Name, out version))
                        {
                            var versionDirectory = new DirectoryInfo(subDirectory.FullName);

                            foreach (FileInfo file in versionDirectory.GetFiles("*_config.xml"))
                            {
                                var deviceName  = BuildDeviceName(file.Name);
                                // Devices are keyed by media path, so entries from earlier Open
                                // calls on other media stay in devices; within this service only
                                // CloseAsync clears them.
                                var deviceEntry = await devices.GetOrAddAsync(new DeviceKey(this.defaultMediaPath, deviceName));

                                deviceEntry.Add(version);

                                // Sorting again after each add keeps the list highest-first, which
                                // FindCacheEntry relies on to find the nearest version at or below
                                // a request.
                                deviceEntry.Sort(ReverseOrderSort);
                            }
                        }
                    }

                    // OK means at least one device key exists, counting any left from an earlier
                    // Open. Failure means there are none, for example because the folder had no
                    // version subfolders containing *_config.xml files.
                    if (devices.Count > 0)
                        return new DataServiceResult(DataServiceState.OK);

                    return new DataServiceResult(DataServiceState.Failure);
                }
                catch (Exception e)
                {
                    return new DataServiceResult(DataServiceState.Exception, e.Message);
                }
            });
        }

        public Task<DataServiceResult> CloseAsync()
        {
            return Task.Run<DataServiceResult>(async () =>
            {
                try
                {
                    // Both dictionaries and both paths are reset, so Open must run again before
                    // any lookup can succeed.
                    await cache.ClearAsync();
                    await devices.ClearAsync();

                    baseMediaPath = null;
                    defaultMediaPath = null;

                    return new DataServiceResult(DataServiceState.OK);
                }
                catch (Exception e)
                {
                    return new DataServiceResult(DataServiceState.Exception, e.Message);
                }
            } );
        }

        /// <summary>
        /// The three methods below follow the same pattern. A null entry (empty device, null
        /// version, unknown device, or no version at or below the request) becomes FileNotFound,
        /// and an exception while loading becomes an Exception result that carries its message.
        /// </summary>
        public async Task<DataServiceResult<DeviceMediaConfiguration>> GetDeviceConfigurationAsync(string device, SelbeVioVersion version)
        {
            try
            {
                var entry = await FindCacheEntry(device, version);

                if (entry != null)
                    return new DataServiceResult<DeviceMediaConfiguration>(DataServiceState.OK, data: entry.DeviceMediaConfiguration);

                return new DataServiceResult<DeviceMediaConfiguration>(DataServiceState.FileNotFound);
            }
            catch (Exception e)
            {
                return new DataServiceResult<DeviceMediaConfiguration>(DataServiceState.Exception, e.Message);
            }
        }

        public async Task<DataServiceResult<DeviceSettings>> GetDeviceSettingsAsync(string device, SelbeVioVersion version)
        {
            try
            {
                var entry = await FindCacheEntry(device, version);

                if (entry != null)
                    return new DataServiceResult<DeviceSettings>(DataServiceState.OK, data: entry.DeviceSettings);

                return new DataServiceResult<DeviceSettings>(DataServiceState.FileNotFound);
            }
            catch (Exception e)
            {
                return new DataServiceResult<DeviceSettings>(DataServiceState.Exception, e.Message);
            }
        }

        public async Task<DataServiceResult<DrawTestSettings>> GetDrawTestSettingsAsync(string device, SelbeVioVersion version)
        {
            try
            {
                var entry = await FindCacheEntry(device, version);

                if (entry != null)
                    return new DataServiceResult<DrawTestSettings>(DataServiceState.OK, data: entry.DrawTestSettings);

                return new DataServiceResult<DrawTestSettings>(DataServiceState.FileNotFound);
            }
            catch (Exception e)
            {
                return new DataServiceResult<DrawTestSettings>(DataServiceState.Exception, e.Message);
            }
        }

        public async Task<DataServiceResult<TapTestSettings>> GetTapTestSettingsAsync(string device, SelbeVioVersion version)
        {
            try
            {
                var entry = await FindCacheEntry(device, version);

                if (entry != null)
                    return new DataServiceResult<TapTestSettings>(DataServiceState.OK, data: entry.TapTestSettings);

                return new DataServiceResult<TapTestSettings>(DataServiceState.FileNotFound);
            }
            catch (Exception e)
            {
                return new DataServiceResult<TapTestSettings>(DataServiceState.Exception, e.Message);
            }
        }

        //
        // PRIVATE
        //

        private Task<List<SelbeVioVersion>> CreateDeviceEntry()
        {
            // Each device key starts with a new, empty version list.
            return Task.Run<List<SelbeVioVersion>>(() =>
            {
                return new List<SelbeVioVersion>();
            });
        }

        /// <summary>
        /// Swapping the arguments reverses CompareTo into a descending order, e.g. [1.0, 3.0, 2.1]
        /// sorts to [3.0, 2.1, 1.0].
        /// </summary>
        private static int ReverseOrderSort(SelbeVioVersion x, SelbeVioVersion y)
        {
            return y.CompareTo(x);
        }

        /// <summary>
        /// Cuts the name at the first "_config.xml", ignoring case, so "Pen_config.xml" gives
        /// "Pen". A name without that suffix is returned unchanged.
        /// </summary>
        private static string BuildDeviceName(string filePath)
        {
            int index = filePath.IndexOf("_config.xml", StringComparison.OrdinalIgnoreCase);

            return (index >= 0) ? filePath.Substring(0, index) : filePath;
        }

        /// <summary>
        /// Relies on SelbeVioVersion.ToString giving the same text as the folder name it was parsed
        /// from in OpenAsync.
        /// </summary>
        private string BuildDeviceSettingsPath(CacheKey key)
        {
            return Path.Combine(baseMediaPath, key.Media, key.Version.ToString(), key.Device + "_config.xml");
        }

        /// <summary>
        /// Media configuration file beside the _config.xml, e.g.
        /// &lt;base&gt;/&lt;media&gt;/&lt;version&gt;/Pen.xml.
        /// </summary>
        private string BuildDeviceMediaConfigurationPath(CacheKey key)
        {
            return Path.Combine(baseMediaPath, key.Media, key.Version.ToString(), key.Device + ".xml");
        }

        private async Task<DictionaryValue> FindCacheEntry(string searchDevice, SelbeVioVersion searchVersion)
        {
            // An empty device name or a null version returns null without touching either
            // dictionary.
            if (!string.IsNullOrEmpty(searchDevice) && searchVersion != null)
            {
                var list = await this.devices.GetAsync(new DeviceKey(defaultMediaPath, searchDevice));

                if (list != null)
                {
                    // The list is highest-first, so the first version that searchVersion is
                    // greater than or equal to is the highest one not above it. With folders 3.0,
                    // 2.1 and 1.0, a request for 2.5 uses 2.1, and a request for 0.9 matches
                    // nothing and yields null.
                    foreach (SelbeVioVersion version in list)
                    {
                        if (searchVersion.CompareTo(version) >= 0)
                        {
                            // The key holds the matched folder version, so requests for 2.5 and
                            // 2.2 share the 2.1 entry. The first of them builds it through
                            // CreateCacheEntry.
                            return await cache.GetOrAddAsync(new CacheKey(defaultMediaPath, searchDevice, version));
                        }
                    }
                }
            }

            return null;
        }

        private async Task<DictionaryValue> CreateCacheEntry(CacheKey key, int timeoutSeconds)
        {
            // A non-positive timeout falls back to 120 seconds. It is used only when the legacy
            // settings give no positive TestTimeout.
            int timeout = timeoutSeconds;

            if (timeout <= 0)
                timeout = 120;

            //
            // Load XML data.
            //
            string deviceSettingsPath = this.BuildDeviceSettingsPath(key);

            OldDeviceSettings oldDeviceSettings = null;
            DeviceSettings deviceSettings = null;

            // The _config.xml is read as the legacy settings type. DeviceSettings is a Clone of
            // it, and oldDeviceSettings is kept for the fields merged into the configuration
            // below.
            if (File.Exists(deviceSettingsPath))
            {
                var result = await XmlHelper.ReadFromFileAsync<OldDeviceSettings>(deviceSettingsPath, throwOnException: true);

                if (result.Successful)
                {
                    oldDeviceSettings = result.Data;
                    deviceSettings = oldDeviceSettings.Clone();
                }
            }

            string fileDevicePath = this.BuildDeviceMediaConfigurationPath(key);

            DeviceMediaConfiguration fileDevice = null;

            // The same _config.xml is also read as a DeviceMediaConfiguration. Its screen size is
            // then taken from the legacy settings, or 0 when those were not loaded.
            if (File.Exists(deviceSettingsPath))
            {
                var result = await XmlHelper.ReadFromFileAsync<DeviceMediaConfiguration>(deviceSettingsPath, throwOnException: true);

                if (result.Successful)
                {
                    fileDevice = result.Data;
                    fileDevice.ScreenWidth = oldDeviceSettings?.ScreenWidth ?? 0;
                    fileDevice.ScreenHeight = oldDeviceSettings?.ScreenHeight ?? 0;
                }
            }

            // When the <device>.xml file exists, only its SensorBars replace those on the
            // configuration. When it is absent and VisibilityUsage is Loaded, HasLimitFile is
            // cleared.
            if (File.Exists(fileDevicePath))
            {
                var result = await XmlHelper.ReadFromFileAsync<DeviceMediaConfiguration>(fileDevicePath, throwOnException: true);

                if (result.Successful)
                {
                    fileDevice.SensorBars = result.Data.SensorBars;
                }
            }
            else if (fileDevice.VisibilityUsage == VisibilityUsage.Loaded)
            {
                fileDevice.HasLimitFile = false;
            }

            //
            // Extract "TestTimeout"
            //

            var testTimeout = oldDeviceSettings?.TestTimeout ?? timeout;

            // A missing or non-positive legacy TestTimeout falls back to timeout. For example, 0
            // in the file with a constructor value of 90 gives 90, and a constructor value of 0
            // gives 120.
            if (testTimeout <= 0)
                testTimeout = timeout;

            //
            // Extract extra info from "_config.xml"
            //
            DrawTestSettings drawTestSettings = null;
            TapTestSettings tapTestSettings = null;

            // Draw and tap test settings come only from the legacy file; when it did not load,
            // both stay null.
            if (oldDeviceSettings != null)
            {
                drawTestSettings = oldDeviceSettings.DrawTestConfig?.Clone();

                if (drawTestSettings != null)
                    drawTestSettings.TestTimeout = testTimeout;

                // Tap settings always get a Dots list, which is empty when the legacy file has no
                // TapTestConfig. Otherwise it is the legacy list object itself.
                tapTestSettings = new TapTestSettings()
                {
                    TestTimeout = testTimeout,
                    Dots = oldDeviceSettings.TapTestConfig ?? new List<TapTestDot>()
                };

                //
                // If we managed to find the XML file, then do a few updates...
                //

                if (fileDevice != null)
                {
                    // The configuration's version is built from the legacy file's VersionNumber,
                    // not from the folder version in the cache key.
                    fileDevice.Version = new SelbeVioVersion(oldDeviceSettings.VersionNumber); ;

                    SelbeVioVersion sensorVersion;

                    // Every sensor bar gets a version built from a Clone of the legacy Slaves
                    // version, or from a default SelbeVioVersion when the file has none.
                    if (oldDeviceSettings?.Slaves?.VersionNumber != null)
                        sensorVersion = oldDeviceSettings.Slaves.VersionNumber.Clone();
                    else
                        sensorVersion = new SelbeVioVersion();

                    int maxCameras = 0;

                    foreach (SensorBar sensorBar in fileDevice.SensorBars)
                    {
                        sensorBar.Version = new SelbeVioVersion(sensorVersion.Clone());

                        maxCameras = Math.Max(maxCameras, sensorBar.Cameras.Count);

                        foreach (Camera camera in sensorBar.Cameras)
                        {
                            foreach (Led led in camera.Leds)
                            {
                                // Int32.MinValue and Int32.MaxValue mark unset LED limits. An
                                // unset Min becomes Value × LedThresholdMin but at least
                                // LedThresholdMinCap; for example, 200 × 0.5 = 100 against a cap
                                // of 20 gives 100. A zero Value gives 0.
                                if (led.Min == Int32.MinValue)
                                {
                                    if (led.Value != 0)
                                        led.Min = Math.Max((int)(led.Value * oldDeviceSettings.LedThresholdMin), oldDeviceSettings.LedThresholdMinCap);
                                    else
                                        led.Min = 0;
                                }

                                // An unset Max becomes Value × LedThresholdMax but at most
                                // LedThresholdMaxCap; for example, 200 × 1.5 = 300 against a cap
                                // of 255 gives 255. The (int) cast truncates toward zero before
                                // the cap is applied.
                                if (led.Max == Int32.MaxValue)
                                {
                                    if (led.Value != 0)
                                        led.Max = Math.Min((int)(led.Value * oldDeviceSettings.LedThresholdMax), oldDeviceSettings.LedThresholdMaxCap);
                                    else
                                        led.Max = 0;
                                }
                            }
                        }
                    }

                    fileDevice.LEDOrientation = oldDeviceSettings.LEDOrientation;
                    fileDevice.VisibilityUsage = oldDeviceSettings.VisibilityUsage;
                    // The largest camera count of any bar, e.g. bars with 2 and 3 cameras give 3;
                    // with no bars it stays 0.
                    fileDevice.CamerasPerSensorBar = maxCameras;
                }
            }

            var entry = new DictionaryValue
            {
                DeviceSettings = deviceSettings,
                DeviceMediaConfiguration = fileDevice,
                DrawTestSettings = drawTestSettings,
                TapTestSettings = tapTestSettings
            };

            return entry;
        }

        /// <summary>
        /// Task.Run keeps the async work off the caller's synchronization context, so blocking on
        /// GetResult does not deadlock a UI thread. GetResult rethrows the original exception
        /// rather than an AggregateException.
        /// </summary>
        private static TResult RunSynchronous<TResult>(Func<Task<TResult>> action)
        {
            return Task.Run<TResult>(action).GetAwaiter().GetResult();
        }
    }
}
