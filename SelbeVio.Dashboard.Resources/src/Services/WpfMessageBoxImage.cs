namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Specifies the icon displayed by a message box of <see cref="ICommonDialogService"/>.
    /// Success and CircleWarning have no icon of their own and show the information icon.
    /// </summary>
    public enum WpfMessageBoxImage
    {
        Asterisk = 0,

        Error = 1,

        Exclamation = 2,

        Hand = 3,

        Information = 4,

        None = 5,

        Question = 6,

        Stop = 7,

        Warning = 8,

        Success = 9,

        CircleWarning = 10
    }
}
