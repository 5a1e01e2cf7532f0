using System.Windows.Controls;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// Settings page for PokeMemoryViewModel. ConfigurationView shows it through a data template, so
    /// its DataContext is the page view model.
    /// </summary>
    public partial class PokeMemoryView : UserControl
    {
        public PokeMemoryView()
        {
            InitializeComponent();
        }
    }
}
