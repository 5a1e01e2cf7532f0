// Stand-in for the HidLibrary library (HidLibrary namespace): only the members the SelbeVio code calls.
// Real HID devices are handed on to the HidSharp package; StandInHidDevice is a plain stand-in
// SelbeVio device for tests (no firmware emulation).
namespace HidLibrary
{
    public enum ReadStatus
    {
        Success,
        WaitTimedOut,
        ReadError,
        NotConnected,
    }

    /// <summary>
    /// One input report as read from the device (report id in Data[0]) and how the read ended.
    /// Data is empty unless Status is Success.
    /// </summary>
    public class HidDeviceData
    {
        public HidDeviceData(ReadStatus status)
            : this(new byte[0], status)
        {
        }

        public HidDeviceData(byte[] data, ReadStatus status)
        {
            Data = data;
            Status = status;
        }

        public byte[] Data { get; private set; }

        public ReadStatus Status { get; private set; }
    }
}
