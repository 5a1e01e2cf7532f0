using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for MotionViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class MotionView : UserControl
    {
        public MotionView()
        {
            InitializeComponent();
        }
    }
}
