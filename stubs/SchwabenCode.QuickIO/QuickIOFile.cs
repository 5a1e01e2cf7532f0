// Stand-in for the SchwabenCode.QuickIO library: only what the SelbeVio Dashboard calls.
namespace SchwabenCode.QuickIO
{
    /// <summary>
    /// SelbeVioSettingsLoad and SelbeVioSettingsApply import SchwabenCode.QuickIO but call nothing
    /// from it, so this holds no members; it only makes the namespace exist. A member a caller
    /// needs later hands on to System.IO.File.
    /// </summary>
    public static class QuickIOFile
    {
    }
}
