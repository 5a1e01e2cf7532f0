namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a dialog that will be shown as an overlay within a window using
    /// <see cref="MaterialDesignThemes.Wpf.DialogHost"/>.
    /// </summary>
    public interface IDialogHostClosing
    {
        /// <summary>
        /// Gets a value indicating whether the dialog can be allowed to close.  When true
        /// the dialog will be asked to close otherwise no action will be taken to close.
        /// This can be used to ensure the dialog view model stays open when some action
        /// should be completed first.
        /// </summary>
        bool CanClose { get; }
    }
}
