// Stand-in for ReactiveUI's older API, which ReactiveUI 20 dropped.
namespace ReactiveUI
{
    /// <summary>
    /// A view model that is activated with its view; the older name of IActivatableViewModel.
    /// </summary>
    public interface ISupportsActivation : IActivatableViewModel
    {
    }
}
