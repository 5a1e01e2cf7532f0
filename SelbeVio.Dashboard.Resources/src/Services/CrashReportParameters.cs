using System;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// One error handed from the crash report service to its window: the exception and whether
    /// closing the report should close the window only or the whole application.
    /// </summary>
    public class CrashReportParameters
    {
        public Exception Exception { get; set; }

        public CrashReportCloseType CloseType { get; set; }
    }
}
