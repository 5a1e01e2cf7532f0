using MahApps.Metro.Controls;

namespace SelbeVio.Dashboard.Resources.Views
{
    /// <summary>
    /// Window that HostWindowService opens for a view model with a registered IViewFor view.
    /// </summary>
    public partial class HostWindowViewFor : MetroWindow
    {
        public HostWindowViewFor()
        {
            InitializeComponent();
        }
    }
}
