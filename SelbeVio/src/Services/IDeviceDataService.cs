/*
 * Declares the contract for reading per-device media data, together with DataServiceState for
 * outcomes. Every operation comes in a blocking form and a Task-returning form, and each getter is
 * keyed by a device name string and a SelbeVioVersion.
 */
using System.Threading.Tasks;
using SelbeVio.Models;

namespace SelbeVio.Services
{
    /// <summary>
    /// Outcome codes for the media service. OK is the only success value, and the two not-found
    /// values separate a missing folder from a missing file.
    /// </summary>
    public enum DataServiceState
    {
        OK,
        Failure,
        DirectoryNotFound,
        FileNotFound,
        Exception,
    }

    /// <summary>
    /// The device media: per firmware version and device, the configuration, settings and test
    /// settings read from the media folder.
    /// </summary>
    public interface IDeviceDataService
    {
        DataServiceResult Open(string defaultMediaPath);
        /// <summary>
        /// The two-path overload takes a base path as well as the default path; the one-path form
        /// takes only the default path.
        /// </summary>
        DataServiceResult Open(string baseMediaPath, string defaultMediaPath);
        DataServiceResult Close();
        DataServiceResult<DeviceMediaConfiguration> GetDeviceConfiguration(string device, SelbeVioVersion version);
        DataServiceResult<DeviceSettings> GetDeviceSettings(string device, SelbeVioVersion version);
        DataServiceResult<DrawTestSettings> GetDrawTestSettings(string device, SelbeVioVersion version);
        DataServiceResult<TapTestSettings> GetTapTestSettings(string device, SelbeVioVersion version);

        Task<DataServiceResult> OpenAsync(string defaultMediaPath);
        Task<DataServiceResult> OpenAsync(string baseMediaPath, string defaultMediaPath);
        Task<DataServiceResult> CloseAsync();
        Task<DataServiceResult<DeviceMediaConfiguration>> GetDeviceConfigurationAsync(string device, SelbeVioVersion version);
        Task<DataServiceResult<DeviceSettings>> GetDeviceSettingsAsync(string device, SelbeVioVersion version);
        Task<DataServiceResult<DrawTestSettings>> GetDrawTestSettingsAsync(string device, SelbeVioVersion version);
        Task<DataServiceResult<TapTestSettings>> GetTapTestSettingsAsync(string device, SelbeVioVersion version);
    }
}
