// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
namespace LiveCharts.Configurations
{
    /// <summary>
    /// Starts a mapper configuration for values of type T.
    /// </summary>
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}
