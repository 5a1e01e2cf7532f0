// Stand-in for the LiveCharts.Wpf library: only what the SelbeVio Dashboard calls.
using System.Collections.ObjectModel;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// The sections of one axis.
    /// </summary>
    public class SectionsCollection : ObservableCollection<AxisSection>
    {
    }
}
