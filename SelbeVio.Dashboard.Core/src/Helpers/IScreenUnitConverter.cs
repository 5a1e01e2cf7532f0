using System;
using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// Turns lengths on the screen (millimetres or physical pixels) into WPF pixels, across
    /// (width) or down (height) the screen.
    /// </summary>
    public interface IScreenUnitConverter : IReactiveObject
    {
        /// <summary>
        /// The screen's size in WPF pixels.
        /// </summary>
        double ScreenWidthPixels { get; }

        double ScreenHeightPixels { get; }

        /// <summary>
        /// The screen's size in millimetres.
        /// </summary>
        double ScreenWidthMM { get; }

        double ScreenHeightMM { get; }

        double ScaleWidthUnitToPixels(double value, ScreenUnit unit = ScreenUnit.Millimeter);

        double ScaleHeightUnitToPixels(double value, ScreenUnit unit = ScreenUnit.Millimeter);

        IObservable<double> ScaleWidthUnitToPixelsObservable(IObservable<double> valueObservable, ScreenUnit unit = ScreenUnit.Millimeter);

        IObservable<double> ScaleHeightUnitToPixelsObservable(IObservable<double> valueObservable, ScreenUnit unit = ScreenUnit.Millimeter);
    }
}
