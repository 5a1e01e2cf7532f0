using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// A mask given as the margin on each side, in percent of the screen: Left and Top from their
    /// own edges, Right and Bottom from the right and bottom edges.
    /// </summary>
    public class ReactiveScreenMask : ReactiveObject
    {
        private double left;
        private double top;
        private double right;
        private double bottom;

        public ReactiveScreenMask()
        {
        }

        public ReactiveScreenMask(double left, double top, double right, double bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public double Left
        {
            get => left;
            set => this.RaiseAndSetIfChanged(ref left, value);
        }

        public double Top
        {
            get => top;
            set => this.RaiseAndSetIfChanged(ref top, value);
        }

        public double Right
        {
            get => right;
            set => this.RaiseAndSetIfChanged(ref right, value);
        }

        public double Bottom
        {
            get => bottom;
            set => this.RaiseAndSetIfChanged(ref bottom, value);
        }
    }
}
