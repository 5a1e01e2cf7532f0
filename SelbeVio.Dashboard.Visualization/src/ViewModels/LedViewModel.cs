/*
 * Computes the rectangle for one sensor's LED bar, with the bar's reach set by the LED's current
 * value. UpdateVisual reads that value from the shared VisualizationViewModel's sensor collection.
 * It recomputes geometry only when the value or the static screen size has changed, and it skips
 * reading altogether while the collection reports it is updating. Results are staged in temp
 * fields and copied to the notifying Visual properties at the end of every call, so those
 * properties always show the last computed geometry. Zone and orientation choose the screen edge
 * the bar grows from and the direction along that edge.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Models;
using Splat;
using System;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class LedViewModel : ReactiveObject, IDisposable
    {
        private CompositeDisposable disposables = new CompositeDisposable();
        private VisualizationViewModel VisualizationVM { get; set; }

        public LedViewModel(int parentSensor, int id, LedBarZone zone, LedBarOrientation orientation, int startLed)
        {
            // Resolved once. UpdateVisual dereferences it without a null check, so a
            // VisualizationViewModel must already be registered with the locator.
            VisualizationVM = Locator.Current.GetService<VisualizationViewModel>();

            sensorId = parentSensor;
            ledId = id;
            ledZone = zone;
            ledOrientation = orientation;
            this.startLed = startLed;

            // Precomputed slot offset. For example, startLed 10 and ledId 12 give -3, which steps
            // the bar three widths in from the right or bottom edge.
            ledMultiplierFactor = -(ledId + 1 - this.startLed);
        }

        public void UpdateVisual()
        {
            // While the list is updating, nothing is read from it, and the staged temp values from
            // the previous pass are published again.
            if (!VisualizationVM.SensorCollection.SensorListUpdating)
            {
                // ledValue and the cached screen size all start at 0, so the first call computes
                // only if the value or the screen size is nonzero.
                if ((ledValue != VisualizationVM.SensorCollection.SensorList[SensorId].DebugLedCollection.LedCollection[ledId].Value) || 
                    (screenWidth != VisualizationViewModel.ScreenWidth) || (screenHeight != VisualizationViewModel.ScreenHeight))
                {
                    ledValue = VisualizationVM.SensorCollection.SensorList[SensorId].DebugLedCollection.LedCollection[ledId].Value;

                    screenWidth = VisualizationViewModel.ScreenWidth;
                    screenHeight = VisualizationViewModel.ScreenHeight;

                    if (ledOrientation == LedBarOrientation.Vertical)
                    {
                        if (ledZone == LedBarZone.Zone1)
                        {
                            tempVisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            tempVisualHeight = VisualizationViewModel.LedWidthOnVertical;

                            // The bar starts left of the right edge by LedVisualLengthFactor per
                            // unit of value. For example, ScreenWidth 1000, a factor of 2 and a
                            // value of 50 give X = 900.
                            tempVisualX = VisualizationViewModel.ScreenWidth +
                                (VisualizationViewModel.LedVisualLengthFactor * (-ledValue));
                            tempVisualY = ledId * tempVisualHeight;
                        }
                        else if (ledZone == LedBarZone.Zone2)
                        {
                            tempVisualWidth = VisualizationViewModel.LedWidthOnHorizontal;
                            tempVisualHeight = VisualizationViewModel.LedMaxVisualLength;
                            // For example, ScreenWidth 1000, width 20 and a multiplier of -3 give
                            // X = 940.
                            tempVisualX = VisualizationViewModel.ScreenWidth + (ledMultiplierFactor * tempVisualWidth);
                            tempVisualY = VisualizationViewModel.ScreenHeight +
                                (VisualizationViewModel.LedVisualLengthFactor * (-ledValue));
                        }
                        else if (ledZone == LedBarZone.Zone3)
                        {
                            tempVisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            tempVisualHeight = VisualizationViewModel.LedWidthOnVertical;
                            // The bar is shifted left of zero by the factor times the shortfall
                            // from LedMaxVisualLengthScaleFactor. For example, a factor of 2, a
                            // value of 50 and a scale of 100 give X = -100.
                            tempVisualX = VisualizationViewModel.LedVisualLengthFactor * (ledValue -
                                VisualizationViewModel.LedMaxVisualLengthScaleFactor);
                            tempVisualY = VisualizationViewModel.ScreenHeight + (ledMultiplierFactor * tempVisualHeight);
                        }
                    }
                    else
                    {
                        if (ledZone == LedBarZone.Zone1)
                        {
                            tempVisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            tempVisualHeight = VisualizationViewModel.LedWidthOnVertical;

                            tempVisualX = VisualizationViewModel.LedVisualLengthFactor * (ledValue -
                                VisualizationViewModel.LedMaxVisualLengthScaleFactor);
                            tempVisualY = ledId * tempVisualHeight;
                        }
                        else if (ledZone == LedBarZone.Zone2)
                        {
                            tempVisualWidth = VisualizationViewModel.LedWidthOnHorizontal;
                            tempVisualHeight = VisualizationViewModel.LedMaxVisualLength;
                            // For example, a multiplier of -3 and width 20 give X = 40, the same
                            // slot LedDataViewModel computes as (ledId - startLed) * width.
                            tempVisualX = -(ledMultiplierFactor + 1) * tempVisualWidth;
                            tempVisualY = VisualizationViewModel.ScreenHeight +
                                (VisualizationViewModel.LedVisualLengthFactor * (-ledValue));
                        }
                        else if (ledZone == LedBarZone.Zone3)
                        {
                            tempVisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            tempVisualHeight = VisualizationViewModel.LedWidthOnVertical;
                            tempVisualX = VisualizationViewModel.ScreenWidth +
                                (VisualizationViewModel.LedVisualLengthFactor * (-ledValue));
                            // For example, ScreenHeight 600, height 20 and a multiplier of -3 give
                            // Y = 540.
                            tempVisualY = VisualizationViewModel.ScreenHeight + (ledMultiplierFactor * tempVisualHeight);
                        }
                    }
                }
            }

            // These copies run on every call, even when nothing was recomputed.
            // RaiseAndSetIfChanged raises notifications only for values that differ.
            VisualWidth = tempVisualWidth;
            VisualHeight = tempVisualHeight;
            VisualX = tempVisualX;
            VisualY = tempVisualY;
        }

        private int ledId;
        private int startLed;
        private int ledValue;
        private LedBarOrientation ledOrientation;
        private LedBarZone ledZone;

        private double screenWidth;
        private double screenHeight;

        /// <summary>
        /// Fixed at construction from ledId and startLed.
        /// </summary>
        private int ledMultiplierFactor;

        /// <summary>
        /// Staging fields that keep the last geometry across skipped calls. Before the first
        /// computation they are all 0.
        /// </summary>
        private double tempVisualWidth;
        private double tempVisualHeight;
        private double tempVisualX;
        private double tempVisualY;

        private int sensorId;
        public int SensorId
        {
            get { return sensorId; }
            private set { this.RaiseAndSetIfChanged(ref sensorId, value); }
        }

        private double visualX;
        public double VisualX
        {
            get { return visualX; }
            private set { this.RaiseAndSetIfChanged(ref visualX, value); }
        }

        private double visualY;
        public double VisualY
        {
            get { return visualY; }
            private set { this.RaiseAndSetIfChanged(ref visualY, value); }
        }

        private double visualWidth;
        public double VisualWidth
        {
            get { return visualWidth; }
            private set { this.RaiseAndSetIfChanged(ref visualWidth, value); }
        }

        private double visualHeight;
        public double VisualHeight
        {
            get { return visualHeight; }
            private set { this.RaiseAndSetIfChanged(ref visualHeight, value); }
        }

        private bool disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed objects here
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~LedViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
