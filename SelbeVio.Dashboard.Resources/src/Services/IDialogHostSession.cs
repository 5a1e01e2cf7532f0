using MaterialDesignThemes.Wpf;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a dialog that will be shown as an overlay within a window using
    /// <see cref="MaterialDesignThemes.Wpf.DialogHost"/>.
    /// </summary>
    public interface IDialogHostSession
    {
        /// <summary>
        /// Gets or sets a value holding the current session for the dialog.
        /// This can be used to programmatically close the session.
        /// </summary>
        DialogSession Session { get; set; }
    }
}
