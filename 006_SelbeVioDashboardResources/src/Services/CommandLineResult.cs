namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Outcome of a command-line step (-updateFW, -applyConfig): whether it succeeded and the
    /// message the command line prints for it.
    /// </summary>
    public class CommandLineResult
    {
        public CommandLineResult(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }

        public bool Successful { get; private set; }

        public string Message { get; private set; }
    }
}
