using System.Threading.Tasks;
using SelbeVio.Upgrade;

namespace SelbeVio.Dashboard.Upgrade.Services
{
    /// <summary>
    /// Shows the dialog in which the user chooses the devices to upgrade.
    /// </summary>
    public interface IUpgradeSelectDevicesService
    {
        /// <summary>
        /// Lists the devices for the opened firmware file, with the one at devicePath chosen, and
        /// completes when the dialog closes.
        /// </summary>
        Task<UpgradeSelectDevicesResult> ShowAsync(ISelbeVioDeviceDFU dfu, string devicePath);
    }
}
