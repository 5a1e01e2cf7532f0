using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Splat;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    /// <summary>
    /// Everything a crash report carries: when it was made, the computer, the product, the
    /// exceptions and the entries of the last run's log. It is sent as the email's text
    /// (ToString) and as a JSON attachment.
    /// </summary>
    public class CrashReportData
    {
        public CrashReportContactData Contact { get; set; }

        public CrashReportComputerData Computer { get; set; }

        public CrashReportProductData Product { get; set; }

        public ObservableCollection<CrashReportExceptionData> Exceptions { get; set; }

        /// <summary>
        /// Null when there is no readable log, so the JSON attachment leaves the entries out.
        /// </summary>
        public ObservableCollection<CrashReportLogData> LogEntries { get; set; }

        /// <summary>
        /// Each section is written only when its part is set, so a partly filled report still
        /// formats. A null Exceptions or LogEntries adds nothing.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (Contact != null)
            {
                // The "u" format writes yyyy-MM-dd HH:mm:ssZ without converting the value, so
                // Timestamp must already hold UTC for the label to be true.
                sb.AppendLine("Time (UTC): " + Contact.Timestamp.ToString("u"));
            }

            if (Product != null)
            {
                sb.AppendLine("Product: " + Product.Product + " " + Product.ProductVersion);
                sb.AppendLine("Executable: " + Product.Name + " " + Product.FileVersion + " (" + Product.ExeType + ")");
            }

            if (Computer != null)
            {
                sb.AppendLine("Computer: " + Computer.MachineName + ", " + Computer.OSVersion + (Computer.Is64Bit ? ", 64-bit" : ", 32-bit"));
                sb.AppendLine("User: " + Computer.UserDomainName + "\\" + Computer.UserName);
                sb.AppendLine("Runtime: " + Computer.Version);
            }

            // Each exception block starts with a blank line to set it apart from the one before.
            foreach (var e in Exceptions ?? Enumerable.Empty<CrashReportExceptionData>())
            {
                sb.AppendLine();
                sb.AppendLine("Exception: " + e.Message);
                sb.AppendLine("Source: " + e.Source);
                // HResult is written as eight hex digits in two's complement, so -2147024894
                // prints as 0x80070002.
                sb.AppendLine("HResult: 0x" + e.HResult.ToString("X8"));
                // A null StackTrace leaves only the three header lines.
                foreach (var line in e.StackTrace ?? Array.Empty<string>())
                {
                    sb.AppendLine(line);
                }
            }

            if (LogEntries != null)
            {
                sb.AppendLine();
                sb.AppendLine("Log:");
                foreach (var entry in LogEntries)
                {
                    // "O" keeps full precision and the DateTimeKind marker. A message of several
                    // lines starts on the header line and continues on the following lines without
                    // a prefix. A null Message leaves the text after the level empty.
                    sb.AppendLine(entry.Timestamp.ToString("O") + "|" + entry.LogLevel + "|" + string.Join(Environment.NewLine, entry.Message ?? Array.Empty<string>()));
                }
            }

            return sb.ToString();
        }
    }

    public class CrashReportContactData
    {
        public DateTime Timestamp { get; set; }
    }

    public class CrashReportComputerData
    {
        public string OSVersion { get; set; }

        public bool Is64Bit { get; set; }

        public string MachineName { get; set; }

        public string UserDomainName { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Version of the .NET runtime.
        /// </summary>
        public string Version { get; set; }
    }

    public class CrashReportProductData
    {
        public string Name { get; set; }

        public CrashExecutableType ExeType { get; set; }

        public string AssemblyVersion { get; set; }

        public string ProductVersion { get; set; }

        public string FileVersion { get; set; }

        public string Location { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Company { get; set; }

        public string Product { get; set; }
    }

    public class CrashReportExceptionData : IExceptionInfo
    {
        public string Source { get; set; }

        public string Message { get; set; }

        public string HelpLink { get; set; }

        public int HResult { get; set; }

        public string[] StackTrace { get; set; }
    }

    /// <summary>
    /// One log entry; a message that ran over several lines keeps each line.
    /// </summary>
    public class CrashReportLogData
    {
        public DateTime Timestamp { get; set; }

        public LogLevel LogLevel { get; set; }

        public string[] Message { get; set; }
    }
}
