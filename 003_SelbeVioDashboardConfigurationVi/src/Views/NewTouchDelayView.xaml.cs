using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for NewTouchDelayViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class NewTouchDelayView : UserControl
    {
        public NewTouchDelayView()
        {
            InitializeComponent();
        }
    }
}
