using System.Windows.Controls;

namespace SelbeVio.Dashboard.Diagnostics.Controls
{
    /// <summary>
    /// The button drawn for one LED in an LED bar. Its Content is the LED id, which LedBarView
    /// reads to place the LED tooltip.
    /// </summary>
    public class LedButton : Button
    {
    }
}
