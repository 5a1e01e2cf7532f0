using ReactiveUI;

namespace SelbeVio.Dashboard.ViewModels
{
    public partial class ShellViewModel
    {
        /// <summary>
        /// The tabs shown: tabList less the Visualization tab while it is switched off.
        /// </summary>
        private IReactiveDerivedList<ReactiveObject> tabContents;
    }
}
