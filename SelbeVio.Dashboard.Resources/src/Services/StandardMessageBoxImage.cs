namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Specifies the icon displayed by a <see cref="IStandardMessageBoxService"/> message box.
    /// </summary>
    public enum StandardMessageBoxImage
    {
        Asterisk = 0,

        Error = 1,

        Exclamation = 2,

        Hand = 3,

        Information = 4,

        None = 5,

        Question = 6,

        Stop = 7,

        Warning = 8
    }
}
