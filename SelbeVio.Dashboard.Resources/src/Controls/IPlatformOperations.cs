/*
 * Contract with one method returning the orientation as a string.
 */
namespace SelbeVio.Dashboard.Resources.Controls
{
    public interface IPlatformOperations
    {
        string GetOrientation();
    }
}
