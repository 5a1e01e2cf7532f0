/*
 * Defines the groups a settings page can be listed under. The members take the values 0 upward in
 * the order written, so inserting one shifts the value of every later member.
 */
namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// The group a settings page is listed under.
    /// </summary>
    public enum SettingsGroup
    {
        General,
        Device,
        Touch,
        TouchSettingsGroup,
        AdvancedTouchSettingsGroup,
        Mouse,
        MouseSettingsGroup,
        MouseFocus,
        Pen,
        DrawingProperties,
        Sensor,
        Prediction,
        Port,
        Rule,
        Configuration,
        Settings,
        Advanced,
        Technical,
        Utility,
        Debug,
        Hidden,
        SelbeVio
    }
}
