/*
 * Holds the display state of one LED's BIT result and works out where its score bar, full-length
 * outline, hover button and info panel sit on screen. The constructor fixes the LED's screen edge
 * from zone and orientation and creates one OpticalRange per sensor. Update is then called with
 * each new status sample and a noise threshold in percent. It refreshes score and noise text and
 * flags every time, then recomputes only the geometry the change needs, reading shared screen
 * metrics from static VisualizationViewModel members. MouseOnCommand and MouseOffCommand toggle
 * VisualInfoVisible, which makes every later Update reposition the info panel.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// Everything disposable it creates goes into disposables, so one Dispose call releases the
    /// watch strings, the OpticalRange items and both commands.
    /// </summary>
    public class BITViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Id of the first LED on this bar; the Right, Left, BottomLeftrInner and BottomLeftInner
        /// layouts count slots from it, so LedId equal to startLed takes the slot next to the
        /// screen edge.
        /// </summary>
        private readonly int startLed;
        /// <summary>
        /// Update reads this many entries from the sample's OpticalRangeStatus and SensorNoise
        /// arrays, so each must hold at least numSensors items.
        /// </summary>
        private readonly int numSensors;

        private int ledScore;
        private bool isLedDead;
        private bool sensorNoiseMinFailsThreshold;
        private bool sensorNoiseMaxFailsThreshold;
        private bool sensorNoiseAverageFailsThreshold;

        /// <summary>
        /// Screen size seen at the last Update; it starts at 0, so the first call with a nonzero
        /// static size counts as a screen change and computes all sizes.
        /// </summary>
        private double screenWidth;
        private double screenHeight;

        private double visualX;
        private double visualY;
        private double maxVisualX;
        private double maxVisualY;
        private double visualWidth;
        private double visualHeight;
        /// <summary>
        /// Negative slot count from the edge, -((LedId + 1) - startLed); for LedId 5 and startLed 3
        /// it is -3, so ScreenHeight + factor * VisualHeight puts the bar three rows above the
        /// bottom.
        /// </summary>
        private int ledMultiplierFactor;

        private double visualInfoX;
        private double visualInfoY;
        private bool visualInfoVisible;
        /// <summary>
        /// Starts true; the view combines it with VisualInfoVisible to choose the bar's opacity.
        /// </summary>
        private bool visualMaxVisible = true;

        /// <summary>
        /// Set from outside; Update treats them as the info panel's size when deciding whether the
        /// panel fits beside the bar or must be moved.
        /// </summary>
        private double actualHeight;
        private double actualWidth;

        private double buttonX;
        private double buttonY;
        private double buttonSize;

        /// <summary>
        /// Per-call flags reset at the start of Update: screenUpdateNeeded recomputes sizes, bounds
        /// and button, visualUpdateNeeded moves the score bar, infoUpdateNeeded moves the info
        /// panel.
        /// </summary>
        private bool visualUpdateNeeded;
        private bool infoUpdateNeeded;
        private bool screenUpdateNeeded;
        /// <summary>
        /// A VisualLocation value stored as int; a zone outside the three handled matches no case
        /// and leaves it at 0.
        /// </summary>
        private int ledLocation;

        private bool disposed;
        private ReactiveList<OpticalRange> opticalRangeData = new ReactiveList<OpticalRange>();
        private CompositeDisposable disposables = new CompositeDisposable();

        public BITViewModel(int id, LedBarZone zone, LedBarOrientation orientation, int startLed, int numSensors)
        {
            LedId = id;
            this.startLed = startLed;
            this.numSensors = numSensors;

            // Computed once from the constructor arguments; Update reuses it for layouts that
            // count slots from the right or bottom edge.
            ledMultiplierFactor = -((LedId + 1) - this.startLed);

            // Each string starts as "-", the same text Update shows when no data was expected or
            // received.
            LEDScoreString = new LiveWatchString("-").DisposeWith(disposables);
            SensorNoiseMinString = new LiveWatchString("-").DisposeWith(disposables);
            SensorNoiseMaxString = new LiveWatchString("-").DisposeWith(disposables);
            SensorNoiseAverageString = new LiveWatchString("-").DisposeWith(disposables);
            SensorNoiseCountString = new LiveWatchString("-").DisposeWith(disposables);


            // Horizontal bars map the three zones to the top, right and left edges; any other
            // orientation maps them to the inner layouts.
            if (orientation == LedBarOrientation.Horizontal)
            {
                switch (zone)
                {
                    case LedBarZone.Zone1:
                        ledLocation = (int)VisualLocation.Top;
                        break;
                    case LedBarZone.Zone2:
                        ledLocation = (int)VisualLocation.Right;
                        break;
                    case LedBarZone.Zone3:
                        ledLocation = (int)VisualLocation.Left;
                        break;
                }
            }
            else
            {
                switch (zone)
                {
                    case LedBarZone.Zone1:
                        ledLocation = (int) VisualLocation.TopLeftInner;
                        break;
                    case LedBarZone.Zone2:
                        ledLocation = (int) VisualLocation.BottomLeftrInner;
                        break;
                    case LedBarZone.Zone3:
                        ledLocation = (int) VisualLocation.BottomLeftInner;
                        break;
                }
            }
            

            // One OpticalRange per sensor, in sensor order, so Update can address
            // OpticalRangeData[i] for sensor i.
            OpticalRangeData.Clear();
            for (var i = 0; i < numSensors; i++)
            {
                OpticalRangeData.Add(new OpticalRange(i).DisposeWith(disposables));
            }

            // The hover commands only flip VisualInfoVisible; the panel's position is filled in by
            // the next Update, which sees the flag through infoUpdateNeeded.
            MouseOnCommand = ReactiveCommand.Create(() =>
            {
                VisualInfoVisible = true;
            }).DisposeWith(disposables);

            MouseOffCommand = ReactiveCommand.Create(() =>
            {
                VisualInfoVisible = false;
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Changing LedId after construction does not recompute ledMultiplierFactor.
        /// </summary>
        public int LedId { get; set; }

        public int LedScore
        {
            get => ledScore;
            set => this.RaiseAndSetIfChanged(ref ledScore, value);
        }
        public bool IsLedDead
        {
            get => isLedDead;
            set => this.RaiseAndSetIfChanged(ref isLedDead, value);
        }
        public LiveWatchString LEDScoreString { get; set; }

        /// <summary>
        /// Dispose sets this to null, so Update must not be called on a disposed instance.
        /// </summary>
        public ReactiveList<OpticalRange> OpticalRangeData
        {
            get => opticalRangeData;
            set
            {
                this.RaiseAndSetIfChanged(ref opticalRangeData, value);
            }
        }
        
        public LiveWatchString SensorNoiseMinString { get; set; }
        public LiveWatchString SensorNoiseMaxString { get; set; }
        public LiveWatchString SensorNoiseAverageString { get; set; }
        public bool SensorNoiseMinFailsThreshold
        {
            get => sensorNoiseMinFailsThreshold;
            set => this.RaiseAndSetIfChanged(ref sensorNoiseMinFailsThreshold, value);
        }
        public bool SensorNoiseMaxFailsThreshold
        {
            get => sensorNoiseMaxFailsThreshold;
            set => this.RaiseAndSetIfChanged(ref sensorNoiseMaxFailsThreshold, value);
        }
        public bool SensorNoiseAverageFailsThreshold
        {
            get => sensorNoiseAverageFailsThreshold;
            set => this.RaiseAndSetIfChanged(ref sensorNoiseAverageFailsThreshold, value);
        }
        public LiveWatchString SensorNoiseCountString { get; set; }

        public double VisualX
        {
            get => visualX;
            private set => this.RaiseAndSetIfChanged(ref visualX, value);
        }
        public double VisualY
        {
            get => visualY;
            private set => this.RaiseAndSetIfChanged(ref visualY, value);
        }

        public double MaxVisualX
        {
            get => maxVisualX;
            private set => this.RaiseAndSetIfChanged(ref maxVisualX, value);
        }
        public double MaxVisualY
        {
            get => maxVisualY;
            private set => this.RaiseAndSetIfChanged(ref maxVisualY, value);
        }
        public double VisualWidth
        {
            get => visualWidth;
            private set => this.RaiseAndSetIfChanged(ref visualWidth, value);
        }
        public double VisualHeight
        {
            get => visualHeight;
            private set => this.RaiseAndSetIfChanged(ref visualHeight, value);
        }

        public double VisualInfoX
        {
            get => visualInfoX;
            private set => this.RaiseAndSetIfChanged(ref visualInfoX, value);
        }

        public double VisualInfoY
        {
            get => visualInfoY;
            private set => this.RaiseAndSetIfChanged(ref visualInfoY, value);
        }

        public bool VisualInfoVisible
        {
            get => visualInfoVisible;
            private set => this.RaiseAndSetIfChanged(ref visualInfoVisible, value);
        }

        public bool VisualMaxVisible
        {
            get => visualMaxVisible;
            private set => this.RaiseAndSetIfChanged(ref visualMaxVisible, value);
        }

        public double ActualHeight
        {
            get => actualHeight;
            set => this.RaiseAndSetIfChanged(ref actualHeight, value);
        }
        public double ActualWidth
        {
            get => actualWidth;
            set => this.RaiseAndSetIfChanged(ref actualWidth, value);
        }

        public double ButtonX
        {
            get => buttonX;
            private set => this.RaiseAndSetIfChanged(ref buttonX, value);
        }
        public double ButtonY
        {
            get => buttonY;
            private set => this.RaiseAndSetIfChanged(ref buttonY, value);
        }
        public double ButtonSize
        {
            get => buttonSize;
            private set => this.RaiseAndSetIfChanged(ref buttonSize, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MouseOnCommand { get; protected set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MouseOffCommand { get; protected set; }

        /// <summary>
        /// Text and flags are refreshed on every call, while geometry is recomputed only when the
        /// screen size or LedScore changed or the info panel is visible. failureThreshold is a
        /// percentage: 40 means a relative noise above 0.4 fails.
        /// </summary>
        public void Update(BITLEDScoreStatusAndNoise bitLEDScoreAndStatus, Double failureThreshold)
        {
            screenUpdateNeeded = false;
            visualUpdateNeeded = false;
            // While the panel is shown it is repositioned on every call, since ActualWidth and
            // ActualHeight may have changed.
            infoUpdateNeeded = VisualInfoVisible;

            // A change of the static screen size forces all three layout steps for this LED.
            if (screenWidth != VisualizationViewModel.ScreenWidth || screenHeight != VisualizationViewModel.ScreenHeight)
            {
                screenWidth = VisualizationViewModel.ScreenWidth;
                screenHeight = VisualizationViewModel.ScreenHeight;
                screenUpdateNeeded = true;
                visualUpdateNeeded = true;
                infoUpdateNeeded = true;
            }

            var tmpBitLEDScoreStatusAndNoise = bitLEDScoreAndStatus.Clone();

            // Only a changed score moves the bar; IsLedDead and the score text are refreshed on
            // every call.
            if (LedScore != tmpBitLEDScoreStatusAndNoise.LedScore)
            {
                LedScore = tmpBitLEDScoreStatusAndNoise.LedScore;
                visualUpdateNeeded = true;
                infoUpdateNeeded = true;
            }

            IsLedDead = tmpBitLEDScoreStatusAndNoise.IsLedDead;
            // Score text by case: expected and received shows the number, expected but missing
            // shows "X", neither shows "-", and received without being expected shows "?".
            if (tmpBitLEDScoreStatusAndNoise.WasDataExpected)
            {
                if (!tmpBitLEDScoreStatusAndNoise.WasDataReceived)
                {
                    LEDScoreString.WatchString = "X";
                }
                else
                {
                    LEDScoreString.WatchString = LedScore.ToString();
                }
            }
            else
            {
                if (!tmpBitLEDScoreStatusAndNoise.WasDataReceived)
                {
                    LEDScoreString.WatchString = "-";
                }
                else
                {
                    LEDScoreString.WatchString = "?";
                }
            }

            // Uses the same "X", "-" and "?" rules per sensor; only a relative noise reading can
            // fail the threshold, and every other case clears SensorNoiseFailsThreshold.
            for (var i = 0; i < numSensors; i++)
            {
                OpticalRangeData[i].SensorBitStatus = tmpBitLEDScoreStatusAndNoise.OpticalRangeStatus[i];

                if (tmpBitLEDScoreStatusAndNoise.SensorNoise[i].DataExpected)
                {
                    if (!tmpBitLEDScoreStatusAndNoise.SensorNoise[i].GotData)
                    {
                        OpticalRangeData[i].SensorNoiseString.WatchString = "X";
                        OpticalRangeData[i].SensorNoiseFailsThreshold = false;
                    }
                    else
                    {
                        // Absolute readings are shown as the raw value and are never tested
                        // against the threshold.
                        if (tmpBitLEDScoreStatusAndNoise.SensorNoise[i].AbsoluteNoiseValueFlag)
                        {
                            OpticalRangeData[i].SensorNoiseString.WatchString = tmpBitLEDScoreStatusAndNoise.SensorNoise[i].NoiseValue.ToString();
                            OpticalRangeData[i].SensorNoiseFailsThreshold = false;
                        }
                        else
                        {
                            // Relative reading: NoiseValue 512 gives 512 / 1024 = 0.5, formatted
                            // with P2 as fifty percent to two decimals, and it fails when
                            // failureThreshold is below 50.
                            var percentage = (Double)tmpBitLEDScoreStatusAndNoise.SensorNoise[i].NoiseValue/1024;
                            OpticalRangeData[i].SensorNoiseString.WatchString = $"{percentage:P2}";
                            OpticalRangeData[i].SensorNoiseFailsThreshold = (percentage > (failureThreshold / 100));
                        }
                    }
                }
                else
                {
                    OpticalRangeData[i].SensorNoiseFailsThreshold = false;
                    if (!tmpBitLEDScoreStatusAndNoise.SensorNoise[i].GotData)
                    {
                        OpticalRangeData[i].SensorNoiseString.WatchString = "-";
                    }
                    else
                    {
                        OpticalRangeData[i].SensorNoiseString.WatchString = "?";
                    }
                    
                }

            }

            // When the source value is null, tmp is null, the text shows "-" and the lifted
            // comparison with null is false, so the flag is cleared.
            Double? tmp = (Double?)tmpBitLEDScoreStatusAndNoise.SensorNoiseLEDMin / 1024;
            SensorNoiseMinString.WatchString = tmp != null ? $"{tmp:P2}" : "-";
            SensorNoiseMinFailsThreshold = (tmp > (failureThreshold / 100));

            tmp = (Double?)tmpBitLEDScoreStatusAndNoise.SensorNoiseLEDMax / 1024;
            SensorNoiseMaxString.WatchString = tmp != null ? $"{tmp:P2}" : "-";
            SensorNoiseMaxFailsThreshold = (tmp > (failureThreshold / 100));

            // The average uses the same display and threshold rule as min and max.
            tmp = (Double?)(tmpBitLEDScoreStatusAndNoise.SensorNoiseLEDAverage / 1024);
            SensorNoiseAverageString.WatchString = tmp != null ? $"{tmp:P2}" : "-";
            SensorNoiseAverageFailsThreshold = (tmp > (failureThreshold / 100));

            SensorNoiseCountString.WatchString = tmpBitLEDScoreStatusAndNoise.SensorNoiseLEDCount.ToString();
            
            // Each case runs its steps in order: the screen step sets VisualWidth, VisualHeight
            // and the Max bounds that the later steps read, so it must stay first.
            if (visualUpdateNeeded || infoUpdateNeeded)
            {
                switch (ledLocation)
                {
                    // Top: rows stack downward by LedId and the bar grows leftward from the right
                    // edge; with ScreenWidth 1920, BITLengthFactor 2 and LedScore 30 it starts at
                    // VisualX 1860.
                    case (int)VisualLocation.Top:
                        if (screenUpdateNeeded)
                        {
                            VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                            // MaxVisualX and MaxVisualY are the origin of a full-length bar; the
                            // hover button is a square of the row's height at the right end of
                            // that row.
                            MaxVisualX = VisualizationViewModel.ScreenWidth - VisualWidth;
                            MaxVisualY = LedId * VisualHeight;
                            ButtonSize = VisualHeight;
                            ButtonX = VisualizationViewModel.ScreenWidth - ButtonSize;
                            ButtonY = MaxVisualY;
                        }

                        if (visualUpdateNeeded)
                        {
                            VisualX = VisualizationViewModel.ScreenWidth + (VisualizationViewModel.BITLengthFactor * -(LedScore));
                            VisualY = LedId * VisualHeight;
                        }

                        if (infoUpdateNeeded)
                        {
                            // The panel goes left of the full-length bar with a gap of 10, level
                            // with the row unless it would pass the screen bottom, in which case
                            // it is lifted above the row.
                            VisualInfoX = (MaxVisualX - ActualWidth) - 10;
                            if ((MaxVisualY + ActualHeight) < VisualizationViewModel.ScreenHeight)
                            {
                                VisualInfoY = MaxVisualY;
                            }
                            else
                            {
                                VisualInfoY = (MaxVisualY - ActualHeight) - 10;
                            }
                        }
                        break;
                    // Right: columns count leftward from the right edge starting at startLed, and
                    // the bar grows upward from the bottom by BITLengthFactor * LedScore.
                    case (int)VisualLocation.Right:
                        if (screenUpdateNeeded)
                        {
                            VisualWidth = VisualizationViewModel.LedWidthOnHorizontal;
                            VisualHeight = VisualizationViewModel.LedMaxVisualLength;
                            MaxVisualX = VisualizationViewModel.ScreenWidth - ((LedId + 1 - startLed) * VisualWidth);
                            MaxVisualY = VisualizationViewModel.ScreenHeight - VisualHeight;
                            ButtonSize = VisualWidth;
                            ButtonX = MaxVisualX;
                            ButtonY = VisualizationViewModel.ScreenHeight - ButtonSize;
                        }

                        if (visualUpdateNeeded)
                        {
                            // Because ledMultiplierFactor is -(LedId + 1 - startLed), VisualX
                            // equals MaxVisualX; only VisualY depends on the score.
                            VisualX = VisualizationViewModel.ScreenWidth + (ledMultiplierFactor * VisualWidth);
                            VisualY = VisualizationViewModel.ScreenHeight + (VisualizationViewModel.BITLengthFactor * -(LedScore));
                        }

                        if (infoUpdateNeeded)
                        {
                            // The panel starts at the column's left edge unless it would pass the
                            // right screen edge, in which case it moves left of the column; it
                            // always sits 10 above the full-length bar.
                            if ((MaxVisualX + ActualWidth) < VisualizationViewModel.ScreenWidth)
                            {
                                VisualInfoX = MaxVisualX;
                            }
                            else
                            {
                                VisualInfoX = (MaxVisualX - ActualWidth) - 10;
                            }
                            VisualInfoY = (MaxVisualY - ActualHeight) - 10;
                        }

                        break;
                    // Left: rows count upward from the bottom starting at startLed, and the bar
                    // slides in from the left edge.
                    case (int)VisualLocation.Left:
                        if (screenUpdateNeeded)
                        {
                            VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                            MaxVisualX = 0;
                            MaxVisualY = VisualizationViewModel.ScreenHeight - ((LedId + 1 - startLed) * VisualHeight);
                            ButtonSize = VisualHeight;
                            ButtonX = 0;
                            ButtonY = MaxVisualY;
                        }

                        if (visualUpdateNeeded)
                        {
                            // At LedScore 60 VisualX is 0, matching MaxVisualX; with
                            // BITLengthFactor 2 and a score of 40 it is -40, so part of the bar
                            // lies past the left edge.
                            VisualX = VisualizationViewModel.BITLengthFactor * (LedScore - 60);
                            VisualY = VisualizationViewModel.ScreenHeight + (ledMultiplierFactor * VisualHeight);
                        }

                        if (infoUpdateNeeded)
                        {
                            // The panel goes right of the full-length bar with a gap of 10; its
                            // vertical rule is the same as for Top.
                            VisualInfoX = MaxVisualX + VisualWidth + 10;
                            if ((MaxVisualY + ActualHeight) < VisualizationViewModel.ScreenHeight)
                            {
                                VisualInfoY = MaxVisualY;
                            }
                            else
                            {
                                VisualInfoY = (MaxVisualY - ActualHeight) - 10;
                            }
                        }
                        break;
                    // TopLeftInner: the same horizontal placement as Left, but rows stack downward
                    // from the top by LedId without using startLed.
                    case (int)VisualLocation.TopLeftInner:
                        if (screenUpdateNeeded)
                        {
                            VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                            MaxVisualX = 0;
                            MaxVisualY = LedId * VisualHeight;
                            ButtonSize = VisualHeight;
                            ButtonX = 0;
                            ButtonY = MaxVisualY;
                        }

                        if (visualUpdateNeeded)
                        {
                            VisualX = VisualizationViewModel.BITLengthFactor * (LedScore - 60);
                            VisualY = LedId * VisualHeight;
                        }

                        if (infoUpdateNeeded)
                        {
                            VisualInfoX = MaxVisualX + VisualWidth + 10;
                            if ((MaxVisualY + ActualHeight) < VisualizationViewModel.ScreenHeight)
                            {
                                VisualInfoY = MaxVisualY;
                            }
                            else
                            {
                                VisualInfoY = (MaxVisualY - ActualHeight) - 10;
                            }
                        }
                        break;
                    // BottomLeftrInner: columns count rightward from the left edge starting at
                    // startLed. -(ledMultiplierFactor + 1) equals LedId - startLed, so VisualX
                    // equals MaxVisualX (LedId 5 and startLed 3 give 2 * VisualWidth), and the bar
                    // grows up from the bottom.
                    case (int)VisualLocation.BottomLeftrInner:
                        if (screenUpdateNeeded)
                        {
                            VisualWidth = VisualizationViewModel.LedWidthOnHorizontal;
                            VisualHeight = VisualizationViewModel.LedMaxVisualLength;
                            MaxVisualX = (LedId - startLed) * VisualWidth;
                            MaxVisualY = VisualizationViewModel.ScreenHeight - VisualHeight;
                            ButtonSize = VisualWidth;
                            ButtonX = MaxVisualX;
                            ButtonY = VisualizationViewModel.ScreenHeight - ButtonSize;
                        }

                        if (visualUpdateNeeded)
                        {
                            VisualX = -(ledMultiplierFactor + 1) * VisualWidth;
                            VisualY = VisualizationViewModel.ScreenHeight + VisualizationViewModel.BITLengthFactor * -LedScore;
                        }

                        if (infoUpdateNeeded)
                        {
                            if ((MaxVisualX + ActualWidth) < VisualizationViewModel.ScreenWidth)
                            {
                                VisualInfoX = MaxVisualX;
                            }
                            else
                            {
                                VisualInfoX = (MaxVisualX - ActualWidth) - 10;
                            }
                            VisualInfoY = (MaxVisualY - ActualHeight) - 10;
                        }
                        break;
                    // BottomLeftInner: combines Top's horizontal rule, growing leftward from the
                    // right edge, with Left's rows counted upward from the bottom from startLed.
                    case (int)VisualLocation.BottomLeftInner:
                        if (screenUpdateNeeded)
                        {
                            VisualWidth = VisualizationViewModel.LedMaxVisualLength;
                            VisualHeight = VisualizationViewModel.LedWidthOnVertical;
                            MaxVisualX = VisualizationViewModel.ScreenWidth - VisualWidth;
                            MaxVisualY = VisualizationViewModel.ScreenHeight - ((LedId + 1 - startLed) * VisualHeight);
                            ButtonSize = VisualHeight;
                            ButtonX = VisualizationViewModel.ScreenWidth - ButtonSize;
                            ButtonY = MaxVisualY;
                        }

                        if (visualUpdateNeeded)
                        {
                            VisualX = VisualizationViewModel.ScreenWidth + (VisualizationViewModel.BITLengthFactor * -(LedScore));
                            VisualY = VisualizationViewModel.ScreenHeight + (ledMultiplierFactor * VisualHeight);
                        }

                        if (infoUpdateNeeded)
                        {
                            VisualInfoX = (MaxVisualX - ActualWidth) - 10;
                            if ((MaxVisualY + ActualHeight) < VisualizationViewModel.ScreenHeight)
                            {
                                VisualInfoY = MaxVisualY;
                            }
                            else
                            {
                                VisualInfoY = (MaxVisualY - ActualHeight) - 10;
                            }
                        }
                        break;
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Runs its body only once, guarded by disposed. Only an explicit Dispose releases managed
        /// objects: the list is emptied and dropped, and the composite disposes the watch strings,
        /// sensor items and commands. The finalizer path only marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    OpticalRangeData?.Clear();
                    OpticalRangeData = null;
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Passes false so that no managed objects are touched from the finalizer thread.
        /// </summary>
        ~BITViewModel()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Suppressing finalization after the managed cleanup means the finalizer does not run
            // for an instance that is already disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
