/*
 * Icons for a custom message box; the default value, zero, is Asterisk, not None.
 */
namespace SelbeVio.Dashboard.Resources.Services
{
    public enum CustomMessageBoxImage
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
