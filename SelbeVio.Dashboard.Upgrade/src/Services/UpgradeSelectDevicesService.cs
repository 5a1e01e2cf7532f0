using System.Threading.Tasks;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Upgrade.ViewModels;
using SelbeVio.Upgrade;
using Splat;

namespace SelbeVio.Dashboard.Upgrade.Services
{
    /// <summary>
    /// Shows UpgradeSelectDevicesViewModel in the dialog host (its view is the registered
    /// IViewFor, UpgradeSelectDevicesView). The dialog closes with true when the user starts the
    /// upgrade.
    /// </summary>
    public class UpgradeSelectDevicesService : IUpgradeSelectDevicesService
    {
        public async Task<UpgradeSelectDevicesResult> ShowAsync(ISelbeVioDeviceDFU dfu, string devicePath)
        {
            using (var viewModel = new UpgradeSelectDevicesViewModel(dfu, devicePath))
            {
                var success = await Locator.Current.GetService<IDialogHostService>().ShowDialogAsync<bool>(viewModel);
                return new UpgradeSelectDevicesResult(success, viewModel.UpgradeInfo);
            }
        }
    }
}
