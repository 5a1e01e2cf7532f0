using System.Windows.Controls;

namespace SelbeVio.Dashboard.Upgrade.Views
{
    /// <summary>
    /// The Upgrade tab. Its DataContext is the UpgradeViewModel the shell shows.
    /// </summary>
    public partial class UpgradeView : UserControl
    {
        public UpgradeView()
        {
            InitializeComponent();
        }
    }
}
