using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for ConfidenceViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class ConfidenceView : UserControl
    {
        public ConfidenceView()
        {
            InitializeComponent();
        }
    }
}
