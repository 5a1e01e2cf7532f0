using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for USBBootDelayViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class USBBootDelayView : UserControl
    {
        public USBBootDelayView()
        {
            InitializeComponent();
        }
    }
}
