/*
 * Pairs a file name with a path and raises no change notifications.
 */
namespace SelbeVio.Dashboard.Visualization.Models
{
    public class FilePath
    {
        public string FileName { get; set; }

        public string Path { get; set; }
    }
}
