namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Sender, recipient and subject of the crash report email.
    /// </summary>
    public class CrashReportEmail
    {
        public CrashReportEmailAddress From { get; set; }

        public CrashReportEmailAddress To { get; set; }

        public string Subject { get; set; }
    }

    /// <summary>
    /// An email address with the name shown for it, e.g. "Vendor Technical Support".
    /// </summary>
    public class CrashReportEmailAddress
    {
        public CrashReportEmailAddress(string address, string description)
        {
            Address = address;
            Description = description;
        }

        public string Address { get; private set; }

        public string Description { get; private set; }
    }
}
