namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Marks a view model shown as a dialog with the type of the value its dialog is closed with,
    /// so IDialogHostService can infer that type. It adds no members of its own.
    /// </summary>
    public interface IReactiveObject<TResult> : ReactiveUI.IReactiveObject
    {
    }
}
