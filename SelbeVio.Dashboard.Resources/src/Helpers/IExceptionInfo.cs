/*
 * Exception details that can be set and read, with StackTrace held as an array of strings.
 */
namespace SelbeVio.Dashboard.Resources.Helpers
{
    public interface IExceptionInfo
    {
        string Source { get; set; }

        string Message { get; set; }

        string HelpLink { get; set; }

        int HResult { get; set; }

        string[] StackTrace { get; set; }
    }
}
