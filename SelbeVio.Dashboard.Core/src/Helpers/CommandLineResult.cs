namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// The outcome of a command line job (firmware update, applying a configuration file) and the
    /// message to report for it.
    /// </summary>
    public class CommandLineResult
    {
        public CommandLineResult(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }

        public bool Successful { get; }

        public string Message { get; }
    }
}
