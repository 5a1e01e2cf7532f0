/*
 * Distinguishes vertical from horizontal, with Vertical as the default value 0.
 */
namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public enum Dimension
    {
        Vertical, Horizontal
    }
}
