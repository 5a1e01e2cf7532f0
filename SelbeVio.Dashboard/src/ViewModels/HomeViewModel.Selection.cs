using System;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.ViewModels
{
    public partial class HomeViewModel
    {
        /// <summary>
        /// Selects the first listed device whose information matches. Nothing changes while the
        /// selection is locked or when no listed device matches.
        /// </summary>
        public bool SelectDevice(Func<SelbeVioDeviceInfo, bool> deviceSelector)
        {
            if (LockSelection)
            {
                return false;
            }

            foreach (var deviceVM in Devices)
            {
                var info = selbeVioService.GetInfo(deviceVM.DevicePath, deviceVM.DeviceConnectionType);
                if (info != null && deviceSelector(info))
                {
                    CurrentDevice = deviceVM;
                    return true;
                }
            }

            return false;
        }
    }
}
