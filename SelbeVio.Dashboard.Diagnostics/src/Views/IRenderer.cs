/*
 * An abstract FrameworkElement base for point-driven drawing layers that can be cleared, updated
 * with a point, and frozen.
 */
using System.Windows;
using SelbeVio.Dashboard.Core;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public abstract class IRenderer : FrameworkElement {
        public abstract void Clear();

        public abstract void Update(PointEx pt);

        public abstract void Freeze();

        protected LineEx line = new LineEx();
    }
}
