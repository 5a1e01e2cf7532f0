using System;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// Holds information about the currently selected device.
    /// </summary>
    public interface ISelbeVioSelection
    {
        /// <summary>
        /// If true, the current device cannot be changed
        /// </summary>
        bool LockSelection
        {
            get;
            // While this is true, CurrentInfo and CurrentDevice are expected to stay on the same
            // device.
            set;
        }

        /// <summary>
        /// Fires every time the selected device changes.
        /// </summary>
        IObservable<SelbeVioDeviceInfo> CurrentInfoObservable
        {
            get;
        }
        /// <inheritdoc cref="CurrentInfoObservable"/>
        IObservable<ISelbeVioDevice> CurrentDeviceObservable
        {
            // Emits on the same selection changes as CurrentInfoObservable, carrying the device
            // instead of its info.
            get;
        }
        /// <summary>
        /// Reflects the current SelbeVioDeviceInfo.
        /// </summary>
        SelbeVioDeviceInfo CurrentInfo
        {
            get;
        }
        /// <inheritdoc cref="CurrentInfo"/>
        ISelbeVioDevice CurrentDevice
        {
            // Describes the same selection as CurrentInfo, seen as the device.
            get;
        }

        /// <summary>
        /// Changes the current device to the first one that matches the given filter
        /// </summary>
        /// <param name="deviceSelector">Device filter</param>
        /// <returns>Did a device fulfill the filter?</returns>
        bool SelectDevice(Func<SelbeVioDeviceInfo, bool> deviceSelector);
    }
}
