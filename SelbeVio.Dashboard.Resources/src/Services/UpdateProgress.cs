namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// One step of progress shown by the update progress dialog: the status text and the percentage
    /// done, from 0 to 100.
    /// </summary>
    public class UpdateProgress
    {
        public UpdateProgress(string text, double percentage)
        {
            Text = text;
            Percentage = percentage;
        }

        public string Text { get; private set; }

        public double Percentage { get; private set; }
    }
}
