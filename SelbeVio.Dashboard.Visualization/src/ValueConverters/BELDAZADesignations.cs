/*
 * Defines four designations, Neither, E, X and Both, numbered 0 to 3.
 */
namespace SelbeVio.Dashboard.Visualization.ValueConverters
{
    public enum BELDAZADesignations
    {
        Neither,
        E,
        X,
        Both,
    }
}
