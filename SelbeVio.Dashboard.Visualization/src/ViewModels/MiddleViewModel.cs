using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// View model of the MiddlePart view.
    /// </summary>
    public class MiddleViewModel : ReactiveObject
    {
    }
}
