/*
 * Loads and saves one object as an XML file through XmlSerializer, running each operation on a
 * thread-pool task from Task.Run. The outcome comes back as an XmlHelperResult instead of an
 * exception unless the caller sets throwOnException. A read opens the file for shared reading. A
 * write first creates the parent folder, then replaces any file already at the path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SelbeVio.Helpers
{
    /// <summary>
    /// Outcome of one read or write. After a failed read, Data is the default for TData and
    /// ErrorMsg holds the exception's message. After a failed write, Data is still the object that
    /// was passed in.
    /// </summary>
    public struct XmlHelperResult<TData>
    {
        /// <summary>
        /// The optional parameters let success be built from a flag and data alone, and failure
        /// from a flag and message alone, as the two helpers below do.
        /// </summary>
        public XmlHelperResult(bool successful, TData data = default(TData), string errorMsg = null)
        {
            Successful = successful;
            Data = data;
            ErrorMsg = errorMsg;
        }

        public bool Successful { get; private set; }
        public bool Failed => !Successful;
        public TData Data { get; private set; }
        public string ErrorMsg { get; private set; }
    }

    /// <summary>
    /// Reads and writes objects as XML files with XmlSerializer.
    /// </summary>
    public static class XmlHelper
    {
        public static Task<XmlHelperResult<TData>> ReadFromFileAsync<TData>(string filePath, bool throwOnException = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    // FileShare.Read lets other readers open the file at the same time but blocks
                    // writers until the stream is disposed at the end of the using block.
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var serializer = new XmlSerializer(typeof(TData));
                        return new XmlHelperResult<TData>(true, (TData)serializer.Deserialize(stream));
                    }
                }
                catch (Exception e)
                {
                    // With throwOnException the exception is rethrown inside the task, so awaiting
                    // the returned task raises it instead of yielding a failed result.
                    if (throwOnException)
                    {
                        throw;
                    }
                    return new XmlHelperResult<TData>(false, errorMsg: e.Message);
                }
            });
        }

        public static Task<XmlHelperResult<TData>> WriteToFileAsync<TData>(string filePath, TData data, bool throwOnException = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    var directory = Path.GetDirectoryName(filePath);
                    // A bare file name such as "settings.xml" has an empty directory part.
                    // CreateDirectory is skipped then, because it rejects an empty path.
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // FileMode.Create replaces any existing file at the path. FileShare.None keeps
                    // other readers and writers out until the stream closes.
                    using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var serializer = new XmlSerializer(typeof(TData));
                        serializer.Serialize(stream, data);
                    }
                    return new XmlHelperResult<TData>(true, data);
                }
                catch (Exception e)
                {
                    if (throwOnException)
                    {
                        throw;
                    }
                    return new XmlHelperResult<TData>(false, data, e.Message);
                }
            });
        }
    }
}
