using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static SelbeVio.Upgrade.StDfuNative;

namespace SelbeVio.Upgrade
{
    /// <summary>
    /// The USB DFU 1.1 states a device reports in DFU_GETSTATUS.
    /// </summary>
    public enum DfuState : byte
    {
        AppIdle = 0,
        AppDetach = 1,
        DfuIdle = 2,
        DfuDnloadSync = 3,
        DfuDnBusy = 4,
        DfuDnloadIdle = 5,
        DfuManifestSync = 6,
        DfuManifest = 7,
        DfuManifestWaitReset = 8,
        DfuUploadIdle = 9,
        DfuError = 10,
    }

    /// <summary>
    /// The outcome of one UpdateDevice operation: Win32ErrorCode holds the driver's code when the
    /// call itself failed, DfuStatus the device's status byte when the device refused it.
    /// </summary>
    public class UpdateDeviceAsyncResult
    {
        public UpdateDeviceAsyncResult(bool successful, uint errorCode = STDFU_NOERROR, byte dfuStatus = 0, DfuState dfuState = DfuState.DfuIdle)
        {
            Successful = successful;
            ErrorCode = errorCode;
            DfuStatus = dfuStatus;
            DfuState = dfuState;
        }

        public bool Successful { get; private set; }
        public bool Failed => !Successful;
        public uint ErrorCode { get; private set; }
        public byte DfuStatus { get; private set; }
        public DfuState DfuState { get; private set; }
    }

    public class UpdateDeviceDataAsyncResult : UpdateDeviceAsyncResult
    {
        public UpdateDeviceDataAsyncResult(bool successful, byte[] data, uint errorCode = STDFU_NOERROR)
            : base(successful, errorCode)
        {
            Data = data ?? new byte[0];
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// What a DFU device says about itself (or about one of its sensor bars): its name, the
    /// firmware version in flash, the bootloader version and the DFU mode it runs in.
    /// </summary>
    public class GetDFUDeviceNameAsyncResult : UpdateDeviceAsyncResult
    {
        public GetDFUDeviceNameAsyncResult(bool successful, string deviceName = "", double versionFlash = 0, double versionDfu = 0, DeviceMode deviceMode = DeviceMode.None)
            : base(successful)
        {
            DeviceName = deviceName;
            VersionFlash = versionFlash;
            VersionDfu = versionDfu;
            DeviceMode = deviceMode;
        }

        public string DeviceName { get; private set; }
        public double VersionFlash { get; private set; }
        public double VersionDfu { get; private set; }
        public DeviceMode DeviceMode { get; private set; }
    }

    public class GetDFUSlaveInfoAsyncResult : UpdateDeviceAsyncResult
    {
        public GetDFUSlaveInfoAsyncResult(bool successful, short slaves = 0, double[] versions = null)
            : base(successful)
        {
            Slaves = slaves;
            Versions = versions ?? new double[0];
        }

        public short Slaves { get; private set; }
        public double[] Versions { get; private set; }
    }

    /// <summary>
    /// A device in DFU mode, driven through the DFU driver library. Besides the DFU class requests
    /// it speaks the flash commands sent as a download to block 0 (0x21 set address pointer,
    /// 0x41 erase page) and the SelbeVio commands for the master and its sensor bars (0xA0 to
    /// 0xA6), whose answers are uploaded from block 1. Data blocks start at block 2 and go to the
    /// address set last. Every operation runs on the thread pool.
    /// </summary>
    public class UpdateDevice : IDisposable
    {
        public const byte CommandSetAddressPointer = 0x21;
        public const byte CommandErase = 0x41;
        public const byte CommandGetDeviceName = 0xA0;
        public const byte CommandGetSlaveInfo = 0xA1;
        public const byte CommandSetSlavesNum = 0xA2;
        public const byte CommandSelectSlave = 0xA3;
        public const byte CommandSetDfuModeSlave = 0xA4;
        public const byte CommandSetDfuModeMaster = 0xA5;
        public const byte CommandFinalizeUpgrade = 0xA6;

        /// <summary>
        /// The slave argument that addresses the master itself.
        /// </summary>
        public const int Master = -2;

        public const int TransferSize = 2048;
        private const ushort AnswerBlock = 1;
        private const int AnswerLength = 64;

        private IntPtr handle = IntPtr.Zero;
        private readonly object sync = new object();

        public bool IsOpen => handle != IntPtr.Zero;

        public string DevicePath { get; private set; }

        public Task<UpdateDeviceAsyncResult> OpenAsync(string devicePath)
        {
            return Run(() =>
            {
                CloseHandle();
                uint result = STDFU_Open(devicePath, out var opened);
                if (result != STDFU_NOERROR)
                {
                    return new UpdateDeviceAsyncResult(false, result);
                }
                handle = opened;
                DevicePath = devicePath;
                return new UpdateDeviceAsyncResult(true);
            });
        }

        public Task<UpdateDeviceAsyncResult> CloseAsync()
        {
            return Run(() =>
            {
                uint result = CloseHandle();
                return new UpdateDeviceAsyncResult(result == STDFU_NOERROR, result);
            });
        }

        private uint CloseHandle()
        {
            if (handle == IntPtr.Zero)
            {
                return STDFU_NOERROR;
            }
            uint result = STDFU_Close(ref handle);
            handle = IntPtr.Zero;
            return result;
        }

        #region DFU class requests

        public Task<UpdateDeviceAsyncResult> GetStatusAsync()
        {
            return Run(GetStatus);
        }

        private UpdateDeviceAsyncResult GetStatus()
        {
            var status = new DFUSTATUS() { bwPollTimeout = new byte[3] };
            uint result = STDFU_Getstatus(ref handle, ref status);
            if (result != STDFU_NOERROR)
            {
                return new UpdateDeviceAsyncResult(false, result);
            }
            return new UpdateDeviceAsyncResult(status.bStatus == 0, result, status.bStatus, (DfuState)status.bState);
        }

        /// <summary>
        /// Polls the status until the device has finished the last download (it leaves
        /// dfuDNBUSY and dfuMANIFEST), waiting the poll time it asks for between polls.
        /// </summary>
        private UpdateDeviceAsyncResult WaitWhileBusy()
        {
            while (true)
            {
                var status = new DFUSTATUS() { bwPollTimeout = new byte[3] };
                uint result = STDFU_Getstatus(ref handle, ref status);
                if (result != STDFU_NOERROR)
                {
                    return new UpdateDeviceAsyncResult(false, result);
                }
                var state = (DfuState)status.bState;
                if (state != DfuState.DfuDnBusy && state != DfuState.DfuManifest)
                {
                    return new UpdateDeviceAsyncResult(status.bStatus == 0 && state != DfuState.DfuError, result, status.bStatus, state);
                }
                int poll = status.bwPollTimeout[0] | (status.bwPollTimeout[1] << 8) | (status.bwPollTimeout[2] << 16);
                Thread.Sleep(Math.Max(poll, 1));
            }
        }

        /// <summary>
        /// Brings the device to dfuIDLE: clears an error, aborts a transfer in progress.
        /// </summary>
        public Task<UpdateDeviceAsyncResult> EnsureIdleAsync()
        {
            return Run(() =>
            {
                var status = GetStatus();
                if (status.DfuState == DfuState.DfuError)
                {
                    STDFU_Clrstatus(ref handle);
                    status = GetStatus();
                }
                if (status.DfuState != DfuState.DfuIdle)
                {
                    STDFU_Abort(ref handle);
                    status = GetStatus();
                }
                return new UpdateDeviceAsyncResult(status.DfuState == DfuState.DfuIdle, status.ErrorCode, status.DfuStatus, status.DfuState);
            });
        }

        public Task<UpdateDeviceAsyncResult> DetachAsync(ushort timeout)
        {
            return Run(() =>
            {
                uint result = STDFU_Detach(ref handle, timeout);
                return new UpdateDeviceAsyncResult(result == STDFU_NOERROR, result);
            });
        }

        public Task<UpdateDeviceAsyncResult> DownloadAsync(ushort block, byte[] data)
        {
            return Run(() => Download(block, data));
        }

        private UpdateDeviceAsyncResult Download(ushort block, byte[] data)
        {
            uint result = STDFU_Dnload(ref handle, data, (uint)data.Length, block);
            if (result != STDFU_NOERROR)
            {
                return new UpdateDeviceAsyncResult(false, result);
            }
            return WaitWhileBusy();
        }

        public Task<UpdateDeviceDataAsyncResult> UploadAsync(ushort block, int length)
        {
            return Run(() => Upload(block, length));
        }

        private UpdateDeviceDataAsyncResult Upload(ushort block, int length)
        {
            var buffer = new byte[length];
            uint result = STDFU_Upload(ref handle, buffer, (uint)length, block);
            return new UpdateDeviceDataAsyncResult(result == STDFU_NOERROR, buffer, result);
        }

        /// <summary>
        /// Selects the memory (alternate setting) the following transfers go to.
        /// </summary>
        public Task<UpdateDeviceAsyncResult> SelectAlternateSettingAsync(byte alternateSetting)
        {
            return Run(() =>
            {
                uint result = STDFU_SelectCurrentConfiguration(ref handle, 0, 0, alternateSetting);
                return new UpdateDeviceAsyncResult(result == STDFU_NOERROR, result);
            });
        }

        /// <summary>
        /// The interface string of an alternate setting (string descriptor 4 + alternate setting),
        /// which describes its memory in the DfuSe layout, e.g. "@Internal Flash /0x08000000/64*002Kg".
        /// </summary>
        public Task<UpdateDeviceDataAsyncResult> GetMemoryLayoutAsync(byte alternateSetting)
        {
            return Run(() =>
            {
                var text = new StringBuilder(256);
                uint result = STDFU_GetStringDescriptor(ref handle, 4u + alternateSetting, text, (uint)text.Capacity);
                return new UpdateDeviceDataAsyncResult(result == STDFU_NOERROR, Encoding.ASCII.GetBytes(text.ToString()), result);
            });
        }

        #endregion

        #region Flash commands

        private UpdateDeviceAsyncResult Command(byte command, params byte[] arguments)
        {
            var data = new byte[1 + arguments.Length];
            data[0] = command;
            Array.Copy(arguments, 0, data, 1, arguments.Length);
            return Download(0, data);
        }

        private static byte[] Address(uint address)
        {
            return BitConverter.GetBytes(address);
        }

        public Task<UpdateDeviceAsyncResult> SetAddressPointerAsync(uint address)
        {
            return Run(() => Command(CommandSetAddressPointer, Address(address)));
        }

        public Task<UpdateDeviceAsyncResult> ErasePageAsync(uint address)
        {
            return Run(() => Command(CommandErase, Address(address)));
        }

        /// <summary>
        /// Sets the start address and sends the empty download that makes the device manifest the
        /// new firmware and leave DFU mode.
        /// </summary>
        public Task<UpdateDeviceAsyncResult> LeaveAsync(uint address)
        {
            return Run(() =>
            {
                var pointer = Command(CommandSetAddressPointer, Address(address));
                if (pointer.Failed)
                {
                    return pointer;
                }
                uint result = STDFU_Dnload(ref handle, new byte[0], 0, 0);
                if (result != STDFU_NOERROR)
                {
                    return new UpdateDeviceAsyncResult(false, result);
                }
                // The device may reset while manifesting, so only the request itself must succeed.
                var status = new DFUSTATUS() { bwPollTimeout = new byte[3] };
                STDFU_Getstatus(ref handle, ref status);
                return new UpdateDeviceAsyncResult(true, result, status.bStatus, (DfuState)status.bState);
            });
        }

        #endregion

        #region SelbeVio commands

        private UpdateDeviceDataAsyncResult Ask(byte command, params byte[] arguments)
        {
            var sent = Command(command, arguments);
            if (sent.Failed)
            {
                return new UpdateDeviceDataAsyncResult(false, null, sent.ErrorCode);
            }
            var answer = Upload(AnswerBlock, AnswerLength);
            // Back to dfuIDLE for the next request.
            STDFU_Abort(ref handle);
            return answer;
        }

        /// <summary>
        /// The answer: mode, flash version (major, minor), bootloader version (major, minor), then
        /// the name as NUL-terminated ASCII. slave is a sensor bar index, or Master.
        /// </summary>
        public Task<GetDFUDeviceNameAsyncResult> GetDFUDeviceNameAsync(int slave)
        {
            return Run(() =>
            {
                var answer = Ask(CommandGetDeviceName, unchecked((byte)(sbyte)slave));
                if (answer.Failed || answer.Data.Length < 5)
                {
                    return new GetDFUDeviceNameAsyncResult(false);
                }
                var data = answer.Data;
                var mode = ToDeviceMode(data[0]);
                double flash = data[1] + data[2] / 100.0;
                double dfu = data[3] + data[4] / 100.0;
                string name = Encoding.ASCII.GetString(data, 5, data.Length - 5).Split('\0')[0];
                return new GetDFUDeviceNameAsyncResult(true, name, flash, dfu, mode);
            });
        }

        /// <summary>
        /// The number of sensor bars behind the master, then each bar's firmware version (major,
        /// minor).
        /// </summary>
        public Task<GetDFUSlaveInfoAsyncResult> GetDFUSlaveInfoAsync()
        {
            return Run(() =>
            {
                var answer = Ask(CommandGetSlaveInfo);
                if (answer.Failed || answer.Data.Length < 1)
                {
                    return new GetDFUSlaveInfoAsyncResult(false);
                }
                var data = answer.Data;
                short slaves = data[0];
                var versions = Enumerable.Range(0, Math.Min(slaves, (data.Length - 1) / 2)).Select(i => data[1 + 2 * i] + data[2 + 2 * i] / 100.0).ToArray();
                return new GetDFUSlaveInfoAsyncResult(true, slaves, versions);
            });
        }

        public Task<UpdateDeviceAsyncResult> SetSlavesNumAsync(short slaves)
        {
            return Run(() => Command(CommandSetSlavesNum, (byte)slaves));
        }

        public Task<UpdateDeviceAsyncResult> SelectSlaveAsync(short slave)
        {
            return Run(() => Command(CommandSelectSlave, (byte)slave));
        }

        public Task<UpdateDeviceAsyncResult> SetDFUModeSlaveAsync()
        {
            return Run(() => Command(CommandSetDfuModeSlave));
        }

        public Task<UpdateDeviceAsyncResult> SetDFUModeMasterAsync()
        {
            return Run(() => Command(CommandSetDfuModeMaster));
        }

        public Task<UpdateDeviceAsyncResult> FinalizeDFUUpgradeAsync()
        {
            return Run(() => Command(CommandFinalizeUpgrade));
        }

        private static DeviceMode ToDeviceMode(byte mode)
        {
            switch (mode)
            {
                case 1: return DeviceMode.DFU_USB;
                case 2: return DeviceMode.DFU_BULK;
                case 3: return DeviceMode.DFU_SERIAL;
                default: return DeviceMode.Unnamed_Dfu;
            }
        }

        #endregion

        /// <summary>
        /// Runs an operation on the thread pool, one at a time; a call the driver cannot make
        /// (no driver library on this machine, for instance) is a failure.
        /// </summary>
        private Task<TResult> Run<TResult>(Func<TResult> operation) where TResult : UpdateDeviceAsyncResult
        {
            return Task.Run(() =>
            {
                lock (sync)
                {
                    try
                    {
                        return operation();
                    }
                    catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
                    {
                        return (TResult)CreateFailure(typeof(TResult));
                    }
                }
            });
        }

        private static UpdateDeviceAsyncResult CreateFailure(Type type)
        {
            if (type == typeof(GetDFUDeviceNameAsyncResult)) return new GetDFUDeviceNameAsyncResult(false);
            if (type == typeof(GetDFUSlaveInfoAsyncResult)) return new GetDFUSlaveInfoAsyncResult(false);
            if (type == typeof(UpdateDeviceDataAsyncResult)) return new UpdateDeviceDataAsyncResult(false, null);
            return new UpdateDeviceAsyncResult(false);
        }

        public void Dispose()
        {
            lock (sync)
            {
                try
                {
                    CloseHandle();
                }
                catch (Exception)
                {
                    handle = IntPtr.Zero;
                }
            }
        }
    }
}
