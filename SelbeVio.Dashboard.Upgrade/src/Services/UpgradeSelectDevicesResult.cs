using SelbeVio.Upgrade;

namespace SelbeVio.Dashboard.Upgrade.Services
{
    /// <summary>
    /// Outcome of the select-devices dialog: Success when the user started the upgrade, and the
    /// upgrade info with the devices as chosen.
    /// </summary>
    public class UpgradeSelectDevicesResult
    {
        public UpgradeSelectDevicesResult(bool success, UpgradeInfo upgradeInfo)
        {
            Success = success;
            UpgradeInfo = upgradeInfo;
        }

        public bool Success { get; private set; }

        public UpgradeInfo UpgradeInfo { get; private set; }
    }
}
