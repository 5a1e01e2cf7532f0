using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for ScreenRotationViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class ScreenRotationView : UserControl
    {
        public ScreenRotationView()
        {
            InitializeComponent();
        }
    }
}
