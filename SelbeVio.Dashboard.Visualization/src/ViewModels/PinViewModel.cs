using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// A view model for the Pins displayed on the visualization.
    /// </summary>
    public class PinViewModel : ReactiveObject
    {
        /// <summary>
        /// Disposables which will be cleaned up when our view model is dropped
        /// </summary>
        private CompositeDisposable viewModelDisposables = new CompositeDisposable();

        /// <summary>
        /// These are the offsets at scale 1. Editing them only takes effect on the next
        /// HandleScaleChange call.
        /// </summary>
        public double INIT_PIN_OFFSET_X = -5;
        public double INIT_PIN_OFFSET_Y = -9.16668;
        public double INIT_TEXT_OFFSET_X = -52;
        public double INIT_TEXT_OFFSET_Y = -1;
        /// <summary>
        /// Pixel location of pin
        /// </summary>
        private double xPixel;
        public double XPixel
        {
            get { return xPixel; }
            set { this.RaiseAndSetIfChanged(ref xPixel, value); }
        }

        private double yPixel;
        public double YPixel
        {
            get { return yPixel; }
            set { this.RaiseAndSetIfChanged(ref yPixel, value); }
        }

        private double xPin;
        public double XPin
        {
            get { return xPin; }
            set { this.RaiseAndSetIfChanged(ref xPin, value); }
        }

        private double yPin;
        public double YPin
        {
            get { return yPin; }
            set { this.RaiseAndSetIfChanged(ref yPin, value); }
        }

        private double yText;
        public double YText
        {
            get { return yText; }
            set { this.RaiseAndSetIfChanged(ref yText, value); }
        }

        private double xText;
        public double XText
        {
            get { return xText; }
            set { this.RaiseAndSetIfChanged(ref xText, value); }
        }

        private double xFrame;
        public double XFrame
        {
            get { return xFrame; }

            // Setting this raises no change notification, so bindings only see the value read when
            // they first bind.
            set { if (xFrame != value) xFrame = value; }
        }

        private double yFrame;
        public double YFrame
        {
            get { return yFrame; }

            // Like XFrame, this raises no change notification when the value changes.
            set { if (yFrame != value) yFrame = value; }
        }

        private double initXPixel;
        private double initYPixel;

        private VisualizationViewModel vVM;


        /// <summary>
        /// The command to delete a pin from the visualizer
        /// </summary>
        public ReactiveCommand<Unit, Unit> DeletePin { get; protected set; }

        /// <summary>
        /// Initializes a new InstanceType of the <see cref="PinViewModel"/> class. A ViewModel that represents a pin
        /// </summary>
        /// <refparam name="xPixelParameter">X location of pin in pixels</refparam>
        /// <refparam name="yPixelParameter">Y location of pin in pixels</refparam>
        public PinViewModel( double xPixelParameter, double yPixelParameter, double xFrameParameter, double yFrameParameter, VisualizationViewModel visVM, double currentCounterScale)
        {
            initXPixel = xPixelParameter;
            initYPixel = yPixelParameter;
            XPixel = xPixelParameter;
            YPixel = yPixelParameter;

            

            XFrame = xFrameParameter;
            YFrame = yFrameParameter;

            // Sizes the offsets for the current zoom, so a pin added while zoomed in matches the
            // others. This does not need vVM, so it can run before vVM is set.
            HandleScaleChange(currentCounterScale);

            vVM = visVM;

            // Create our delete command and add it to the disposables
            DeletePin = ReactiveCommand.Create(() =>
            {
                // Without a visualization view model or with deletion off, the command does
                // nothing.
                if (vVM == null) return;
                if (vVM.PinDelete)
                {
                    vVM.PinList.Remove(this);
                }
            }).DisposeWith(viewModelDisposables); 
        }

        ~PinViewModel()
        {
            // This runs only when the collector finalizes the pin, on the finalizer thread.
            viewModelDisposables.Dispose();
        }

        /// <summary>
        /// Handle changes in scale here
        /// </summary>
        /// <param name="newScale"></param>
        public void HandleScaleChange(double newScale)
        {
            // Scale underlying pin
            XPin = INIT_PIN_OFFSET_X / newScale;
            // Offsets shrink in inverse proportion to the scale. At scale 2, XPin is -2.5 and YPin
            // is -4.58334. A scale of zero gives infinities, not an exception.
            YPin = INIT_PIN_OFFSET_Y / newScale;
            // Scale text
            XText = INIT_TEXT_OFFSET_X / newScale;
            // This is logarithmic rather than inverse. Scale 0.5 gives 0 and scale 1 gives about
            // -1.213. A scale of zero or less gives negative infinity or NaN.
            YText = -1.75 * Math.Log(2*newScale);
        }
    }
}
