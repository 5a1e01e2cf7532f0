// Stand-in for the HidLibrary library (HidLibrary namespace): only the members the SelbeVio code calls.
// Real HID devices are handed on to the HidSharp package; StandInHidDevice is a plain stand-in
// SelbeVio device for tests (no firmware emulation).
namespace HidLibrary
{
    /// <summary>
    /// The USB identity of a HID device: vendor id, product id and the release number (BCD, e.g.
    /// 0x0102 for 1.2) that SelbeVioService reads as Version.
    /// </summary>
    public class HidDeviceAttributes
    {
        public HidDeviceAttributes(int vendorId, int productId, int version)
        {
            VendorId = vendorId;
            ProductId = productId;
            Version = version;
        }

        public int VendorId { get; private set; }

        public int ProductId { get; private set; }

        public int Version { get; private set; }
    }
}
