/*
 * Both methods do their file work in a Task.Run task and turn every exception into an Exception
 * result holding its message, so callers check the returned state instead of catching.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// Writes objects to JSON files and reads them back, e.g. recorded visualization logs; the
    /// results are those of XmlHelper.
    /// </summary>
    public static class JsonHelper
    {
        public static Task<XmlHelperResult> WriteToFileAsync<T>(string filePath, T data)
        {
            return Task.Run(() =>
            {
                try
                {
                    var folder = Path.GetDirectoryName(filePath);
                    // A bare file name has no folder part, so nothing is created then;
                    // CreateDirectory does nothing for a folder that already exists.
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);

                    // CreateText overwrites any file already at the path.
                    using (var writer = File.CreateText(filePath))
                    {
                        JsonSerializer.CreateDefault().Serialize(writer, data);
                    }

                    return new XmlHelperResult(XmlHelperState.OK, string.Empty);
                }
                catch (Exception e)
                {
                    return new XmlHelperResult(XmlHelperState.Exception, e.Message);
                }
            });
        }

        public static Task<XmlHelperResult<T>> ReadFromFileAsync<T>(string filePath)
        {
            return Task.Run(() =>
            {
                try
                {
                    // A missing file is reported with the path as the message instead of going to
                    // the catch, and the data is default(T), which is null for reference types.
                    if (!File.Exists(filePath))
                        return new XmlHelperResult<T>(XmlHelperState.FileNotFound, filePath, default(T));

                    using (var reader = File.OpenText(filePath))
                    using (var json = new JsonTextReader(reader))
                    {
                        // Any content that cannot be read as T makes Deserialize throw, which the
                        // catch below turns into the Exception state.
                        return new XmlHelperResult<T>(XmlHelperState.OK, string.Empty, JsonSerializer.CreateDefault().Deserialize<T>(json));
                    }
                }
                catch (Exception e)
                {
                    return new XmlHelperResult<T>(XmlHelperState.Exception, e.Message, default(T));
                }
            });
        }
    }
}
