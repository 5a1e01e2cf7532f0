using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        /// <summary>
        /// The setup request with DefaultTimeout and no cancellation.
        /// </summary>
        public Task<AcknowledgeEvent<DeviceConfiguration>> RequestSetupDataAsync()
        {
            return RequestSetupDataAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// The calibration reset with DefaultTimeout and no cancellation.
        /// </summary>
        public Task<AcknowledgeEvent> ResetCalibrationAsync()
        {
            return ResetCalibrationAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// The debug LED write with DefaultTimeout and no cancellation.
        /// </summary>
        public Task<AcknowledgeEvent> WriteToggleDebugLEDAsync(DebugLedData data)
        {
            return WriteToggleDebugLEDAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WriteComPassThroughDataAsync(ComPassThroughData data)
        {
            return WriteComPassThroughDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<PowerModeData>> ReadPowerModeDataAsync()
        {
            return ReadPowerModeDataAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WritePowerModeDataAsync(PowerModeData data)
        {
            return WritePowerModeDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Whether touch rejection is on, read with the extended calibration data that holds it. A
        /// value is attached only on success.
        /// </summary>
        public async Task<AcknowledgeEvent<bool>> GetTouchRejectEnableAsync()
        {
            var readEvent = await ReadCalibrationDataExAsync(DefaultTimeout, CancellationToken.None);
            if (readEvent.Successful)
                return new AcknowledgeEvent<bool>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.TouchRejectEnable);
            else
                return new AcknowledgeEvent<bool>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        /// <summary>
        /// The serial number, read with DefaultTimeout and no cancellation. A value is attached
        /// only on success.
        /// </summary>
        public async Task<AcknowledgeEvent<string>> GetSerialNumberAsync()
        {
            var readEvent = await ReadSerialNumberDataAsync(DefaultTimeout, CancellationToken.None);
            if (readEvent.Successful)
                return new AcknowledgeEvent<string>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.SerialNumber);
            else
                return new AcknowledgeEvent<string>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public Task<AcknowledgeEvent> SetSerialNumberAsync(string serialNumber)
        {
            return WriteSerialNumberDataAsync(new SerialNumberData() { SerialNumber = serialNumber }, DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// The debug LED read with DefaultTimeout and no cancellation.
        /// </summary>
        public Task<AcknowledgeEvent<DebugLedData>> ReadToggleDebugLEDAsync()
        {
            return ReadToggleDebugLEDAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// The data injection setup read with DefaultTimeout and no cancellation.
        /// </summary>
        public Task<AcknowledgeEvent<DataInjectionSetupData>> GetDataInjectionSetupAsync()
        {
            return ReadDataInjectionSetupDataAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Blocking form of the compiler options read, with DefaultTimeout and no cancellation.
        /// </summary>
        public AcknowledgeState GetCompilerOptions(out CompilerState data)
        {
            return GetSynchronousValue(async () => await GetCompilerOptionsAsync(), out data);
        }

        public Task<AcknowledgeEvent<CompilerState>> GetCompilerOptionsAsync()
        {
            return GetCompilerOptionsAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// The firmware build options the device reports with its calibration data. A value is
        /// attached only on success.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<CompilerState>> GetCompilerOptionsAsync(int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadCalibrationDataAsync(milliSecondsTimeout, token);
            if (readEvent.Successful)
                return new AcknowledgeEvent<CompilerState>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.CompilerOptions);
            else
                return new AcknowledgeEvent<CompilerState>(readEvent.Id, readEvent.State, readEvent.Retries);
        }
    }
}
