namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Specifies the set of buttons displayed on a message box.
    /// </summary>
    public enum WpfMessageBoxButton
    {
        /// <summary>
        /// The message box displays an OK button.
        /// </summary>
        OK,
        /// <summary>
        /// The message box displays OK and Cancel buttons.
        /// </summary>
        OKCancel,
        /// <summary>
        /// The message box displays Yes and No buttons.
        /// </summary>
        YesNo,
        /// <summary>
        /// The message box displays Yes, No, and Cancel buttons.
        /// </summary>
        YesNoCancel
    }

    /// <summary>
    /// Specifies the result value returned by a message box.
    /// </summary>
    public enum WpfMessageBoxResult
    {
        /// <summary>
        /// The message box returns no result.
        /// </summary>
        None,
        /// <summary>
        /// The result value of the message box is OK.
        /// </summary>
        OK,
        /// <summary>
        /// The result value of the message box is Cancel.
        /// </summary>
        Cancel,
        /// <summary>
        /// The result value of the message box is Yes.
        /// </summary>
        Yes,
        /// <summary>
        /// The result value of the message box is No.
        /// </summary>
        No
    }
}
