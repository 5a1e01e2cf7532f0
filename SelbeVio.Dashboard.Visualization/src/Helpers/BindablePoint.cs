/*
 * Bindable 2D point: each coordinate setter raises a change notification only when the value
 * differs, and a WPF Point converts to it explicitly by copying X and Y.
 */
using System.Windows;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Helpers
{
	public class BindablePoint : ReactiveObject
	{
		private double x;

		public double X
		{
			get => x;
			set => this.RaiseAndSetIfChanged(ref x, value);
		}

		private double y;

		public double Y
		{
			get => y;
			set => this.RaiseAndSetIfChanged(ref y, value);
		}

		public BindablePoint()
		{
			X = 0;
			Y = 0;
		}
		public BindablePoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public static explicit operator BindablePoint(Point p) => new BindablePoint(p.X, p.Y);
	}
}
