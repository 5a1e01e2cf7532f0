/*
 * Contract for reporting an exception, either synchronously or as a Task, together with a close
 * type; Email and LogFile are settable properties.
 */
namespace SelbeVio.Dashboard.Resources.Services
{
    using System;
    using System.Threading.Tasks;

    public interface ICrashReportService
    {
        CrashReportEmail Email { get; set; }

        string LogFile { get; set; }

        void ShowException(Exception exception, CrashReportCloseType type);

        Task ShowExceptionAsync(Exception exception, CrashReportCloseType type);
    }
}
