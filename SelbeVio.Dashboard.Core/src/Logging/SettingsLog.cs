using Splat;

namespace SelbeVio.Dashboard.Resources.Logging
{
    /// <summary>
    /// Writes what the settings runs do to the program's log (Splat's logger, which the program
    /// sends to its log file).
    /// </summary>
    public static class SettingsLog
    {
        public static void Info(string message)
        {
            LogHost.Default.Info(message);
        }

        public static void Error(string message)
        {
            LogHost.Default.Error(message);
        }
    }
}
