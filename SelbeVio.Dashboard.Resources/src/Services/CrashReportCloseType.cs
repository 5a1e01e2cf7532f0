/*
 * Close choice passed to the crash report service: Application or Window.
 */
namespace SelbeVio.Dashboard.Resources.Services
{
    public enum CrashReportCloseType
    {
        Application,

        Window
    }
}
