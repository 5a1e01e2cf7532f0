using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// Writes objects to XML files and reads them back with the XmlSerializer, e.g. device settings
    /// saved by the user or a device's media configuration.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Writes data to the file, creating its folder when needed and replacing an existing file.
        /// A failure is returned as the Exception state with its message, or thrown when
        /// throwOnException is set.
        /// </summary>
        public static Task<XmlHelperResult> WriteToFileAsync<T>(string filePath, T data, bool throwOnException = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    var folder = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);

                    var serializer = new XmlSerializer(typeof(T));
                    using (var writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true }))
                    {
                        serializer.Serialize(writer, data);
                    }

                    return new XmlHelperResult(XmlHelperState.OK, string.Empty);
                }
                catch (Exception e) when (!throwOnException)
                {
                    return new XmlHelperResult(XmlHelperState.Exception, e.Message);
                }
            });
        }

        /// <summary>
        /// Reads an object of type T from the file. A missing file gives the FileNotFound state; a
        /// file that cannot be read as T gives the Exception state, or throws when throwOnException
        /// is set.
        /// </summary>
        public static Task<XmlHelperResult<T>> ReadFromFileAsync<T>(string filePath, bool throwOnException = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!File.Exists(filePath))
                    {
                        if (throwOnException)
                            throw new FileNotFoundException(null, filePath);

                        return new XmlHelperResult<T>(XmlHelperState.FileNotFound, filePath, default(T));
                    }

                    var serializer = new XmlSerializer(typeof(T));
                    using (var reader = XmlReader.Create(filePath))
                    {
                        var data = (T)serializer.Deserialize(reader);
                        return new XmlHelperResult<T>(XmlHelperState.OK, string.Empty, data);
                    }
                }
                catch (Exception e) when (!throwOnException)
                {
                    return new XmlHelperResult<T>(XmlHelperState.Exception, e.Message, default(T));
                }
            });
        }
    }
}
