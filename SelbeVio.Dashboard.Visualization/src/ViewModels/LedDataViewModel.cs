/*
 * Places the hit area and the hover info panel for one LED index, shared across every sensor. The
 * constructor resolves the shared VisualizationViewModel through Splat's locator, creates one
 * DataViewModel per sensor, and creates commands that show or hide the info panel. Update
 * recomputes the bar and button geometry only when the static screen size differs from its
 * previous call. While the panel is visible, it then copies each sensor's enable flag and its
 * value for this LED into LedData and places the panel beside the bar. Orientation and zone choose
 * the screen edge and the direction of stacking.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Models;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class LedDataViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Resolved once in the constructor. Update dereferences it without a null check, so a
        /// VisualizationViewModel must already be registered with the locator.
        /// </summary>
        private VisualizationViewModel VisualizationVM { get; set; }
        private ReactiveList<DataViewModel> ledData = new ReactiveList<DataViewModel>();
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Index of the first LED in this zone. Zone2 and Zone3 subtract it from ledId to get the
        /// position along their edge.
        /// </summary>
        private int startLed;
        private LedBarOrientation ledOrientation;
        private LedBarZone ledZone;

        /// <summary>
        /// Screen size at the last layout pass. Both start at 0, so if the screen is still 0 by 0
        /// the first Update keeps the default zero geometry.
        /// </summary>
        private double screenWidth;
        private double screenHeight;

        public LedDataViewModel(int id, LedBarZone zone, LedBarOrientation orientation, int startLed, int numSensors)
        {
            VisualizationVM = Locator.Current.GetService<VisualizationViewModel>();

            // The backing field is set directly, so construction raises no LedId notification.
            ledId = id;
            ledZone = zone;
            ledOrientation = orientation;
            this.startLed = startLed;

            // Entries are numbered 0 to numSensors - 1. Update indexes LedData by position in
            // SensorList, so numSensors must be at least that list's count or the indexer throws.
            for (int i = 0; i < numSensors; i++)
            {
                // DisposeWith adds each child to disposables, so disposing this view model also
                // disposes the children.
                LedData.Add(new DataViewModel(i).DisposeWith(disposables));
            }

            // The commands only toggle visibility. Sensor data and panel position are filled in on
            // the next Update.
            MouseOnCommand = ReactiveCommand.Create(()
                    =>
                {
                    VisualInfoVisible = true;

                }).DisposeWith(disposables);
            MouseOffCommand = ReactiveCommand.Create(()
                =>
            {
                VisualInfoVisible = false;

            }).DisposeWith(disposables);
        }

        public void Update()
        {
            // Layout depends only on screen size and fixed constructor arguments, so it is redone
            // only when the size changes.
            if ((screenWidth != VisualizationViewModel.ScreenWidth) || (screenHeight != VisualizationViewModel.ScreenHeight))
            {
                screenWidth = VisualizationViewModel.ScreenWidth;
                screenHeight = VisualizationViewModel.ScreenHeight;

                // Vertical places Zone1 on the right edge stacked downward, Zone2 along the bottom
                // running leftward, and Zone3 on the left edge running upward. Horizontal mirrors
                // this: Zone1 on the left, Zone2 running rightward, and Zone3 on the right running
                // upward.
                if (ledOrientation == LedBarOrientation.Vertical)
                {
                    if (ledZone == LedBarZone.Zone1)
                    {
                        VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                        VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                        VisualX = VisualizationViewModel.ScreenWidth - VisualWidth;
                        // Zone1 offsets by ledId alone and does not subtract startLed. For
                        // example, ledId 3 with a height of 20 gives Y = 60.
                        VisualY = ledId * VisualHeight;

                        // The button is a square sized to the bar's thickness and pinned to the
                        // same screen edge as the bar.
                        ButtonSize = VisualHeight;
                        ButtonX = VisualizationViewModel.ScreenWidth - ButtonSize;
                        ButtonY = VisualY;
                    }
                    else if (ledZone == LedBarZone.Zone2)
                    {
                        VisualWidth = VisualizationViewModel.LedWidthOnHorizontal;
                        VisualHeight = VisualizationViewModel.LedMaxVisualLength;
                        // For example, ScreenWidth 1000, width 20 and startLed 10 give ledId 10 X
                        // = 980 and ledId 11 X = 960.
                        VisualX = VisualizationViewModel.ScreenWidth - (ledId + 1 - startLed) * VisualWidth;
                        VisualY = VisualizationViewModel.ScreenHeight - VisualHeight;

                        ButtonSize = VisualWidth;
                        ButtonX = VisualX;
                        ButtonY = VisualizationViewModel.ScreenHeight - ButtonSize;
                    }
                    else if (ledZone == LedBarZone.Zone3)
                    {
                        VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                        VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                        VisualX = 0;
                        // For example, ScreenHeight 600, height 20 and startLed 30 give ledId 30 Y
                        // = 580, the bottom slot, with later LEDs moving up.
                        VisualY = VisualizationViewModel.ScreenHeight - (ledId + 1 - startLed) * VisualHeight;

                        ButtonSize = VisualHeight;
                        ButtonX = 0;
                        ButtonY = VisualY;
                    }
                }
                else
                {
                    if (ledZone == LedBarZone.Zone1)
                    {
                        VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                        VisualHeight = VisualizationViewModel.LedWidthOnVertical;

                        VisualX = 0;
                        VisualY = ledId * VisualHeight;

                        ButtonSize = VisualHeight;
                        ButtonX = 0;
                        ButtonY = VisualY;
                    }
                    else if (ledZone == LedBarZone.Zone2)
                    {
                        VisualWidth = VisualizationViewModel.LedWidthOnHorizontal;
                        VisualHeight = VisualizationViewModel.LedMaxVisualLength;
                        // For example, ledId 12, startLed 10 and width 20 give X = 40, the third
                        // slot from the left.
                        VisualX = (ledId - startLed) * VisualWidth;
                        VisualY = VisualizationViewModel.ScreenHeight - VisualHeight;

                        ButtonSize = VisualWidth;
                        ButtonX = VisualX;
                        ButtonY = VisualizationViewModel.ScreenHeight - ButtonSize;
                    }
                    else if (ledZone == LedBarZone.Zone3)
                    {
                        VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                        VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                        VisualX = VisualizationViewModel.ScreenWidth - VisualWidth;
                        VisualY = VisualizationViewModel.ScreenHeight - (ledId + 1 - startLed) * VisualHeight;

                        ButtonSize = VisualHeight;
                        ButtonX = VisualizationViewModel.ScreenWidth - ButtonSize;
                        ButtonY = VisualY;
                    }
                }
            }
            
            // Panel placement reads ActualWidth and ActualHeight, so it uses whatever panel size
            // was last written to those properties.
            if (VisualInfoVisible)
            {
                // The loop bound is SensorList.Count, not LedData.Count, which is why the
                // constructor's numSensors matters.
                for (int i = 0; i < VisualizationVM.SensorCollection.SensorList.Count; i++)
                {
                    LedData[i].SensorEnabled = VisualizationVM.SensorCollection.SensorList[i].DebugLedToggleEnabled;
                    // ledId serves as the index into every sensor's LED collection, so each sensor
                    // needs more than ledId LEDs.
                    LedData[i].LedValue = VisualizationVM.SensorCollection.SensorList[i].DebugLedCollection.LedCollection[ledId].Value;
                }

                if (ledOrientation == LedBarOrientation.Vertical)
                {
                    if (ledZone == LedBarZone.Zone1)
                    {
                        // The panel sits 10 units to the left of the bar. It aligns with the bar's
                        // top unless it would run past the bottom, in which case it moves above.
                        // For example, height 600, VisualY 550 and ActualHeight 100 give 650 ≥
                        // 600, so Y = 550 - 110 = 440.
                        VisualInfoX = VisualX - ActualWidth - 10;

                        if (VisualY + ActualHeight < VisualizationViewModel.ScreenHeight)
                            VisualInfoY = VisualY;
                        else
                            VisualInfoY = VisualY - ActualHeight - 10;
                    }
                    else if (ledZone == LedBarZone.Zone2)
                    {
                        // Bottom-edge bars put the panel 10 units above. It is left-aligned with
                        // the bar unless it would pass the right edge, in which case it shifts
                        // left by its width plus 10.
                        if (VisualX + ActualWidth < VisualizationViewModel.ScreenWidth)
                            VisualInfoX = VisualX;
                        else
                            VisualInfoX = VisualX - ActualWidth - 10;

                        VisualInfoY = VisualY - (ActualHeight + 10);
                    }
                    else if (ledZone == LedBarZone.Zone3)
                    {
                        // Left-edge bars put the panel 10 units to the right of the bar, with the
                        // same bottom-overflow rule as the right-edge case.
                        VisualInfoX = VisualX + VisualWidth + 10;

                        if (VisualY + ActualHeight < VisualizationViewModel.ScreenHeight)
                            VisualInfoY = VisualY;
                        else
                            VisualInfoY = VisualY - ActualHeight - 10;
                    }
                }
                else
                {
                    if (ledZone == LedBarZone.Zone1)
                    {
                        // Horizontal Zone1 sits on the left edge, so the panel goes to its right.
                        VisualInfoX = VisualX + VisualWidth + 10;

                        if (VisualY + ActualHeight < VisualizationViewModel.ScreenHeight)
                            VisualInfoY = VisualY;
                        else
                            VisualInfoY = VisualY - ActualHeight - 10;
                    }
                    else if (ledZone == LedBarZone.Zone2)
                    {
                        if (VisualX + ActualWidth < VisualizationViewModel.ScreenWidth)
                            VisualInfoX = VisualX;
                        else
                            VisualInfoX = VisualX - ActualWidth - 10;

                        VisualInfoY = VisualY - (ActualHeight + 10);
                    }
                    else if (ledZone == LedBarZone.Zone3)
                    {
                        // Horizontal Zone3 sits on the right edge, so the panel goes to its left.
                        VisualInfoX = VisualX - ActualWidth - 10;

                        if (VisualY + ActualHeight < VisualizationViewModel.ScreenHeight)
                            VisualInfoY = VisualY;
                        else
                            VisualInfoY = VisualY - ActualHeight - 10;
                    }
                }
            }
        }

        private int ledId;
        public int LedId
        {
            get { return ledId; }
            private set { this.RaiseAndSetIfChanged(ref ledId, value); }
        }

        public ReactiveList<DataViewModel> LedData
        {
            get { return ledData; }
            set { this.RaiseAndSetIfChanged(ref ledData, value); }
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

        private double buttonX;
        public double ButtonX
        {
            get { return buttonX; }
            private set { this.RaiseAndSetIfChanged(ref buttonX, value); }
        }

        private double buttonY;
        public double ButtonY
        {
            get { return buttonY; }
            private set { this.RaiseAndSetIfChanged(ref buttonY, value); }
        }

        private double buttonSize;
        public double ButtonSize
        {
            get { return buttonSize; }
            private set { this.RaiseAndSetIfChanged(ref buttonSize, value); }
        }

        /// <summary>
        /// Starts true. Within this class, only its private setter can change it.
        /// </summary>
        private bool visualMaxVisible = true;
        private double visualInfoX;
        public double VisualInfoX
        {
            get { return visualInfoX; }
            private set { this.RaiseAndSetIfChanged(ref visualInfoX, value); }
        }

        private double visualInfoY;
        public double VisualInfoY
        {
            get { return visualInfoY; }
            private set { this.RaiseAndSetIfChanged(ref visualInfoY, value); }
        }

        private bool visualInfoVisible;
        public bool VisualInfoVisible
        {
            get { return visualInfoVisible; }
            private set { this.RaiseAndSetIfChanged(ref visualInfoVisible, value); }
        }

        public bool VisualMaxVisible
        {
            get { return visualMaxVisible; }
            private set { this.RaiseAndSetIfChanged(ref visualMaxVisible, value); }
        }

        /// <summary>
        /// The public setters are the only way these change, and Update reads them to keep the
        /// panel on screen.
        /// </summary>
        public double ActualHeight
        {
            get { return actualHeight; }
            set { this.RaiseAndSetIfChanged(ref actualHeight, value); }
        }

        private double actualHeight;
        public double ActualWidth
        {
            get { return actualWidth; }
            set { this.RaiseAndSetIfChanged(ref actualWidth, value); }
        }
        private double actualWidth;

        /// <summary>
        /// The setters are protected, so the constructor's commands can be swapped only by a
        /// subclass.
        /// </summary>
        public ReactiveCommand<Unit, Unit> MouseOnCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> MouseOffCommand { get; protected set; }

        private bool disposed;
        /// <summary>
        /// LedData is emptied and nulled before disposables is disposed. The children are still
        /// disposed because the composite keeps its own references to them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed objects here
                    LedData?.Clear();
                    LedData = null;
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~LedDataViewModel()
        {
            // Passing false skips the managed cleanup, so a finalized instance leaves its children
            // and commands undisposed.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
