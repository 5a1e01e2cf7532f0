using System.IO;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// Writes objects to XML files and reads them back, e.g. device settings saved by the user or
    /// a device's media configuration. The serialization is the device library's
    /// (SelbeVio.Helpers.XmlHelper); this gives its outcome as the dashboard's XmlHelperResult.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Writes data to the file, creating its folder when needed and replacing an existing file.
        /// A failure is returned as the Exception state with its message, or thrown when
        /// throwOnException is set.
        /// </summary>
        public static async Task<XmlHelperResult> WriteToFileAsync<T>(string filePath, T data, bool throwOnException = false)
        {
            var result = await SelbeVio.Helpers.XmlHelper.WriteToFileAsync(filePath, data, throwOnException);
            return result.Successful
                ? new XmlHelperResult(XmlHelperState.OK, string.Empty)
                : new XmlHelperResult(XmlHelperState.Exception, result.ErrorMsg);
        }

        /// <summary>
        /// Reads an object of type T from the file. A missing file gives the FileNotFound state; a
        /// file that cannot be read as T gives the Exception state. With throwOnException set,
        /// both throw instead.
        /// </summary>
        public static async Task<XmlHelperResult<T>> ReadFromFileAsync<T>(string filePath, bool throwOnException = false)
        {
            if (!throwOnException && !File.Exists(filePath))
                return new XmlHelperResult<T>(XmlHelperState.FileNotFound, filePath, default(T));

            var result = await SelbeVio.Helpers.XmlHelper.ReadFromFileAsync<T>(filePath, throwOnException);
            return result.Successful
                ? new XmlHelperResult<T>(XmlHelperState.OK, string.Empty, result.Data)
                : new XmlHelperResult<T>(XmlHelperState.Exception, result.ErrorMsg, default(T));
        }
    }
}
