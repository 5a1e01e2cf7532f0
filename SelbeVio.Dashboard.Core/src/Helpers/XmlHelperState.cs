namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// The outcome of an XmlHelper call.
    /// </summary>
    public enum XmlHelperState
    {
        OK,
        FileNotFound,
        Exception
    }
}
