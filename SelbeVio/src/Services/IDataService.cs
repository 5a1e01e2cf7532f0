/*
 * Result types returned by the data services: a state, an optional error message and, in the
 * generic form, the requested data. Successful is true only for DataServiceState.OK, and Failed is
 * true for every other state. UninstallAndRescanAsyncResult instead carries a success flag, a
 * reboot flag and a Win32 error code.
 */
using SelbeVio.Models;

namespace SelbeVio.Services
{
    public struct DataServiceResult
    {
        public readonly DataServiceState State;
        public readonly string ErrorMsg;

        public DataServiceResult(DataServiceState state, string errorMsg = null)
        {
            State    = state;
            ErrorMsg = errorMsg;
        }

        public bool Successful => State == DataServiceState.OK;
        public bool Failed     => State != DataServiceState.OK;
    }

    public struct DataServiceResult<TData>
    {
        public readonly DataServiceState State;
        public readonly string ErrorMsg;
        public readonly TData Data;

        /// <summary>
        /// Data defaults to default(TData), which is null for reference types, so failure results
        /// built without it carry no data.
        /// </summary>
        public DataServiceResult(DataServiceState state, string errorMsg = null, TData data = default(TData))
        {
            State    = state;
            ErrorMsg = errorMsg;
            Data     = data;
        }

        public bool Successful => State == DataServiceState.OK;
        public bool Failed     => State != DataServiceState.OK;
    }

    public class UninstallAndRescanAsyncResult
    {
        public UninstallAndRescanAsyncResult(bool successful, bool reboot, int win32ErrorCode)
        {
            Successful = successful;
            Reboot = reboot;
            Win32ErrorCode = win32ErrorCode;
        }

        public bool Successful { get; private set; }
        public bool Failed     => !Successful;
        public bool Reboot { get; private set; }
        public int Win32ErrorCode { get; private set; }
    }
}
