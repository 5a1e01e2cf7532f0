using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for IRFrequencyViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class IRFrequencyView : UserControl
    {
        public IRFrequencyView()
        {
            InitializeComponent();
        }
    }
}
