/*
 * Defines three LED bar zones, numbered 0 to 2.
 */
namespace SelbeVio.Dashboard.Visualization.Models
{
  public enum LedBarZone
    {
        Zone1,Zone2,Zone3
    }
}
