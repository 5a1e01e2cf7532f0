using MahApps.Metro.Controls;

namespace SelbeVio.Dashboard.Resources.Views
{
    /// <summary>
    /// Window that HostWindowService opens for a view model without a registered view.
    /// </summary>
    public partial class HostWindow : MetroWindow
    {
        public HostWindow()
        {
            InitializeComponent();
        }
    }
}
