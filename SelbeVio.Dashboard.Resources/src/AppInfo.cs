/*
 * Fixes the version string and, once per process, derives the application directory from the
 * executing assembly's location, then places the log file in a Logs folder beneath it.
 */
using System.IO;
using System.Reflection;

namespace SelbeVio.Dashboard.Resources
{
    public static class AppInfo
    {
        public const string Version = "3.3.4.0";

        public static readonly string ApplicationDirectoryPath;

        public static readonly string FolderName;

        public static readonly string OverridenApplicationDataPath;

        public static readonly string LogFilePath;

        static AppInfo()
        {
            var localPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            if (!string.IsNullOrEmpty(localPath))
            {
                ApplicationDirectoryPath = Path.GetDirectoryName(localPath);
            }
            else
            {
                // With an empty directory, Path.Combine yields a relative Logs path, which
                // resolves against the current working directory.
                ApplicationDirectoryPath = string.Empty;
            }

            LogFilePath = Path.Combine(ApplicationDirectoryPath, "Logs", "DashboardLog.txt");
        }
    }
}
