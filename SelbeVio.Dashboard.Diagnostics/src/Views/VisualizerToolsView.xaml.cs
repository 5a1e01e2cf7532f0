/*
 * Code-behind for a tools panel that builds its XAML content and, when given a
 * VisualizerViewModel, uses it as the data context for its bindings.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using SelbeVio.Dashboard.Diagnostics.ViewModels;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    /// <summary>
    /// Interaction logic for VisualizerToolsView.xaml
    /// </summary>
    public partial class VisualizerToolsView : UserControl
    {
        public VisualizerToolsView()
        {
            InitializeComponent();
        }


        public VisualizerToolsView(VisualizerViewModel vvm)
        {
            InitializeComponent();
            DataContext = vvm;
        }
    }
}
