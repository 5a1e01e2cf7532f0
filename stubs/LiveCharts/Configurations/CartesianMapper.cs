// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
using System;

namespace LiveCharts.Configurations
{
    /// <summary>
    /// How a value of type T becomes a point: its X, its Y and its fill. Each call keeps its
    /// function and returns the mapper, so the calls chain.
    /// </summary>
    public class CartesianMapper<T>
    {
        private Func<T, double> x;
        private Func<T, double> y;
        private Func<T, object> fill;

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            x = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            y = predicate;
            return this;
        }

        public CartesianMapper<T> Fill(Func<T, object> predicate)
        {
            fill = predicate;
            return this;
        }
    }
}
