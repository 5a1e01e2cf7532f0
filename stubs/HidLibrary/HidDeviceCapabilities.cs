// Stand-in for the HidLibrary library (HidLibrary namespace): only the members the SelbeVio code calls.
// Real HID devices are handed on to the HidSharp package; StandInHidDevice is a plain stand-in
// SelbeVio device for tests (no firmware emulation).
namespace HidLibrary
{
    /// <summary>
    /// The top-level collection of a HID interface and its report lengths. UsagePage is a short, so
    /// a vendor page such as 0xFF00 reads as -256, which is what SelbeVioService compares against.
    /// Report lengths count the report id byte.
    /// </summary>
    public class HidDeviceCapabilities
    {
        public HidDeviceCapabilities(short usagePage, short usage, int inputReportByteLength, int outputReportByteLength, int featureReportByteLength)
        {
            UsagePage = usagePage;
            Usage = usage;
            InputReportByteLength = inputReportByteLength;
            OutputReportByteLength = outputReportByteLength;
            FeatureReportByteLength = featureReportByteLength;
        }

        public short UsagePage { get; private set; }

        public short Usage { get; private set; }

        public int InputReportByteLength { get; private set; }

        public int OutputReportByteLength { get; private set; }

        public int FeatureReportByteLength { get; private set; }
    }
}
