using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// A settings page. ConfigurationView shows it through the data template for its view model,
    /// so its DataContext is the page view model.
    /// </summary>
    public partial class DeadbandView : UserControl
    {
        public DeadbandView()
        {
            InitializeComponent();
        }
    }
}
