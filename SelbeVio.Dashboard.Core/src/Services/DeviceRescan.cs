using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Core.Services
{
    /// <summary>
    /// Waits for a device that went away (reboot, driver reinstall) to be listed again, and
    /// selects it.
    /// </summary>
    public static class DeviceRescan
    {
        /// <summary>
        /// Tries every 500 ms to select the device with the given path (case ignored) until it
        /// is selected, the timeout passes or the token is cancelled; true when it was selected.
        /// </summary>
        public static async Task<bool> SelectWhenBackAsync(ISelbeVioSelection selection, string devicePath, int timeout, CancellationToken token)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (!selection.SelectDevice(d => string.Equals(d.DevicePath, devicePath, StringComparison.InvariantCultureIgnoreCase)))
            {
                if (DateTime.UtcNow > deadline || token.IsCancellationRequested)
                    return false;

                await Task.Delay(500);
            }
            return true;
        }
    }
}
