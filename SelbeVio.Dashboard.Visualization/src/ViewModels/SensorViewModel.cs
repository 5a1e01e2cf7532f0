/*
 * Holds the drawing state of one sensor on the dashboard. It binds to the shared
 * VisualizationViewModel from the Splat locator and keeps fixed pools of blob view models, whose
 * entries are reused on every update. Two subscriptions to the device model follow changes: one
 * recomputes screen geometry, the other rebuilds the LED list when the LED count changes. The
 * public Update method copies toggle flags from the shared SensorCollection entry, then copies
 * blob data into the pools, turning entry and exit angles into wedge vertices through
 * AngleToPoint. The toggle methods and commands flip flags on that shared entry, not on local
 * fields, so their effect shows on the next Update.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Core;
using System.IO;
using System.Windows.Shapes;
using Ellipse = System.Windows.Shapes.Ellipse;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// Every subscription, command and child view model created here is added to disposables, so
    /// one Dispose(true) call tears them all down together.
    /// </summary>
    public class SensorViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Owns the two subscriptions, the three commands and each BlobViewModel and LedViewModel;
        /// it is disposed only in Dispose(true).
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Divides a raw blob transparency into an opacity, so a raw value of 1000 gives 0.5.
        /// </summary>
        private static readonly double TransparencyScaleFactor = 2000.0;

        /// <summary>
        /// Resolved once in the constructor; all sensor, device and screen data is read through it.
        /// </summary>
        private VisualizationViewModel VisualizationVM;

        /// <summary>
        /// sensorIndex is this sensor's position in SensorCollection.SensorList, while sensorId is
        /// the SensorId stored in that entry; the lists are indexed by the first, and child view
        /// models are tagged with the second.
        /// </summary>
        private int sensorId;
        private int sensorIndex;

        private int actualXPos;
        private int actualYPos;

        private int screenXPos;
        private int screenYPos;

        ReactiveList<BlobViewModel> blobList;
        ReactiveList<BlobViewModel> beldazaBlobList;
        ReactiveList<LedViewModel> ledList;

        DebugLedMode debugLedMode;

        double sensorVisualSize;

        double sensorVisualCenterX;
        double sensorVisualCenterY;

        /// <summary>
        /// Starts at 7 and keeps that value until the geometry subscription first passes its guard.
        /// </summary>
        double sensorVisualBeldazaCenterSize = 7;

        double sensorVisualBeldazaCenterX;
        double sensorVisualBeldazaCenterY;

        double sensorVisualX;
        double sensorVisualY;

        bool sensorDebugLedVisiblityEnabled;

        /// <summary>
        /// Both blob kinds start visible; the first Update replaces these values with the toggle
        /// flags from the shared sensor entry.
        /// </summary>
        bool sensorBlobVisiblityEnabled = true;
        bool sensorBeldazaBlobVisiblityEnabled = true;
        bool sensorDataVisiblityEnabled;

        double sensorInfoVisualX;
        double sensorInfoVisualY;

        // To detect redundant calls
        private bool disposed;

        /// <summary>
        /// id is a position in SensorList, not a SensorId. A VisualizationViewModel must already be
        /// registered with the locator, and SensorList must have an entry at id, before this runs.
        /// </summary>
        public SensorViewModel(int id)
        {
            VisualizationVM = Locator.Current.GetService<VisualizationViewModel>();

            sensorId = VisualizationVM.SensorCollection.SensorList[id].SensorId;
            sensorIndex = id;

            this.BlobList = new ReactiveList<BlobViewModel>();
            // One BlobViewModel per slot up to MAX_SHAPES; updateBlobsVisuals writes to these by
            // position, so the model's blob list must not be longer than this pool.
            for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; i++)
            {
                this.BlobList.Add(new BlobViewModel(this.SensorId, i).DisposeWith(disposables));
            }

            this.BeldazaBlobList = new ReactiveList<BlobViewModel>();
            // Filled once with MAX_BELDAZA_BLOBS entries, which updateBeldazaBlobsVisuals indexes by
            // position.
            for (int i = 0; i < VisualizationViewModel.MAX_BELDAZA_BLOBS; i++)
            {
                this.BeldazaBlobList.Add(new BlobViewModel(this.SensorId, i).DisposeWith(disposables));
            }

            this.LedList = new ReactiveList<LedViewModel>();

            //Observable for update changes in sensor position and screen size
            VisualizationVM.WhenAnyValue(
                s => s.BufferService.DeviceModel.SensorDictionary,
                w => w.CurrentWidth,
                h => h.CurrentHeight,
                o => o.BufferService.DeviceModel.SensorOrderCounterClockwise
                ).Subscribe(observer =>
                {
                    // Fires whenever the sensor dictionary, width, height or sensor order changes.
                    // Geometry is recomputed only when the dictionary has a key equal to id and
                    // both dimensions are positive; the sensor order value only triggers a
                    // recompute and is not read in the body.
                    if (observer.Item1 != null &&
                        observer.Item1.Count > 0 &&
                        observer.Item1.ContainsKey(id) &&
                        observer.Item2 > 0 &&
                        observer.Item3 > 0)
                    {

                        // Device coordinates are cast to int here, so any fractional part is
                        // dropped before scaling.
                        ScreenXPos = (int)observer.Item1[id].X;
                        ScreenYPos = (int)observer.Item1[id].Y;


                        // Scales the device coordinate as a fraction of FRAME_RESOLUTION, then
                        // multiplies it by the current width or height to get a pixel centre.
                        SensorVisualCenterX = (ScreenXPos / VisualizationViewModel.FRAME_RESOLUTION) * observer.Item2;
                        SensorVisualCenterY = (ScreenYPos / VisualizationViewModel.FRAME_RESOLUTION) * observer.Item3;

                        // Size shrinks linearly as the centre Y grows: at Y 0 it is 22, and at Y 2
                        // it is 16.
                        SensorVisualSize = (-SensorVisualCenterY * 3) + 22;

                        // Moves from the centre to the top-left corner of the sensor circle; with
                        // a centre of 100 and a size of 16 the corner is at 92.
                        SensorVisualX = SensorVisualCenterX - (SensorVisualSize / 2);
                        SensorVisualY = SensorVisualCenterY - (SensorVisualSize / 2);

                        // Keeps the info panel on screen. Within 50 px of the right edge it shifts
                        // 150 px left, so with a width of 800 and a centre X of 770 it starts at
                        // 620. Within 50 px of the left edge it starts at the centre, and
                        // elsewhere it starts 50 px left of the centre.
                        if (SensorVisualCenterX >= observer.Item2 - 50)
                        {
                            SensorInfoVisualX = SensorVisualCenterX - 150;
                        }
                        else if (SensorVisualCenterX <= 50)
                        {
                            SensorInfoVisualX = SensorVisualCenterX;
                        }
                        else
                        {
                            SensorInfoVisualX = SensorVisualCenterX - 50;
                        }

                        // Places the panel 5 px below the bottom of the sensor circle.
                        SensorInfoVisualY = SensorVisualCenterY + (SensorVisualSize / 2) + 5;

                        // The same idea as the sensor size, with slope 2 and base 20, so a centre
                        // Y of 2 gives 16; the next two lines convert to a top-left corner.
                        SensorVisualBeldazaCenterSize = (-SensorVisualCenterY * 2) + 20;
                        SensorVisualBeldazaCenterX = SensorVisualCenterX - (SensorVisualBeldazaCenterSize / 2);
                        SensorVisualBeldazaCenterY = SensorVisualCenterY - (SensorVisualBeldazaCenterSize / 2);
                    }
                }).DisposeWith(disposables);

            // The LED list is rebuilt only when the device reports a positive LED count that
            // differs from the current list's count. A count of 0 keeps the existing list.
            VisualizationVM.WhenAnyValue(
                t => t.BufferService.DeviceModel.TotalNumLeds,
                n => n.BufferService.DeviceModel.DeviceName).
                Subscribe(async observer =>
                {
                    // LedList is already set in the constructor, so in practice the count
                    // comparison decides whether to rebuild.
                    if (LedList == null || (LedList?.Count != observer.Item1 && observer.Item1 > 0))
                    {
                        ReactiveList<LedViewModel> tempLedList = new ReactiveList<LedViewModel>();

                        for (int i = 0; i < observer.Item1; i++)
                        {
                            LedBarZone currentLedBarzone;

                            // The first TotalVertLeds indices are Zone1, the last TotalVertLeds
                            // are Zone3, and the rest are Zone2. With 20 LEDs and 4 vertical:
                            // indices 0 to 3 are Zone1, 4 to 15 are Zone2, and 16 to 19 are Zone3.
                            if (i < VisualizationVM.BufferService.DeviceModel.TotalVertLeds)
                            {
                                currentLedBarzone = LedBarZone.Zone1;
                            }
                            else if (i >= VisualizationVM.BufferService.DeviceModel.TotalVertLeds && i < (observer.Item1 - VisualizationVM.BufferService.DeviceModel.TotalVertLeds))
                            {
                                currentLedBarzone = LedBarZone.Zone2;
                            }
                            else
                            {
                                currentLedBarzone = LedBarZone.Zone3;
                            }

                            // ledsBeforeStart is the index where the LED's zone begins. In the
                            // 20/4 example it is 0 for Zone1, 4 for Zone2 and 16 for Zone3.
                            int ledsBeforeStart = 0;

                            if (currentLedBarzone == LedBarZone.Zone1 || currentLedBarzone == LedBarZone.Zone3)
                            {
                                // Writes static fields of VisualizationViewModel shared by every
                                // sensor view model, so the last rebuild sets them for all
                                // sensors.
                                VisualizationViewModel.NumVerticalLeds = VisualizationVM.BufferService.DeviceModel.TotalVertLeds;
                                if (currentLedBarzone == LedBarZone.Zone3)
                                {
                                    ledsBeforeStart = observer.Item1 - VisualizationVM.BufferService.DeviceModel.TotalVertLeds;
                                }

                            }
                            else
                            {
                                // The horizontal count is the total minus both vertical runs, so
                                // 20 minus 2 times 4 gives 12.
                                VisualizationViewModel.NumHorizontalLeds = observer.Item1 - (VisualizationVM.BufferService.DeviceModel.TotalVertLeds * 2);
                                ledsBeforeStart = VisualizationVM.BufferService.DeviceModel.TotalVertLeds;
                            }

                            // Each LED is registered in disposables, so it is disposed with this
                            // view model.
                            tempLedList.Add(new LedViewModel(this.SensorId, i, currentLedBarzone, VisualizationVM.BufferService.DeviceModel.LEDOrientation, ledsBeforeStart).DisposeWith(disposables));
                        }

                        // The new list is filled off to the side and swapped in with one
                        // assignment on the UI thread, so bindings never see a half-built list and
                        // the change notification is raised there.
                        await UIThreadHelper.RunAsync(() =>
                        {
                            LedList = tempLedList;
                        });
                    }
                }).DisposeWith(disposables);

            // Hover commands show and hide the sensor data panel by setting
            // SensorDataVisiblityEnabled.
            MouseOnCommand = ReactiveCommand.Create(() =>
            {
                this.SensorDataVisiblityEnabled = true;
            }).DisposeWith(disposables);

            MouseOffCommand = ReactiveCommand.Create(() =>
            {
                this.SensorDataVisiblityEnabled = false;
            }).DisposeWith(disposables);

            //Attach command to click on the "show blob data" button, the following function will be exectued.
            this.ToggleBlobs = ReactiveCommand.Create(() =>
            {
                //Toggle the blob data visibility status on the output of blob position. Switch to opposite state.
                VisualizationVM.SensorCollection.SensorList[this.SensorIndex].BlobToggleEnabled = !VisualizationVM.SensorCollection.SensorList[this.SensorIndex].BlobToggleEnabled;

            }).DisposeWith(disposables);
         }

        /// <summary>
        /// Flips the BELDAZA flag on the shared SensorList entry; SensorBeldazaBlobVisiblityEnabled
        /// follows on the next Update.
        /// </summary>
        public void ToggleBeldazaBlobs()
        {
            VisualizationVM.SensorCollection.SensorList[this.SensorIndex].BeldazaToggleEnabled = !VisualizationVM.SensorCollection.SensorList[this.SensorIndex].BeldazaToggleEnabled;
        }

        /// <summary>
        /// Runs on the thread pool and returns at once without waiting. It flips the shared debug
        /// LED flag, then, unless the device data comes from a file, sends the device's current
        /// DebugLedMode back through ChangeDebugLedMode.
        /// </summary>
        public void ToggleDebugLed()
        {
            Task.Run(async () =>
            {
                VisualizationVM.SensorCollection.SensorList[this.SensorIndex].DebugLedToggleEnabled = !VisualizationVM.SensorCollection.SensorList[this.SensorIndex].DebugLedToggleEnabled;

                if (!VisualizationVM.BufferService.DeviceModel.FromFile)
                {
                    await VisualizationVM.ChangeDebugLedMode(VisualizationVM.BufferService.DeviceModel.DebugLedMode);
                }
            });
        }

        /// <summary>
        /// Does nothing while SensorListUpdating is true. Toggle flags are copied before any
        /// visuals are updated, so each visibility decision below uses the current toggle state.
        /// </summary>
        public void Update()
        {
            if (VisualizationVM.SensorCollection.SensorListUpdating == false)
            {
                // The null-conditional lifts the flag to a nullable bool, so the copy is skipped
                // when SensorCollection or SensorList is null.
                if (VisualizationVM.SensorCollection?.SensorList?[SensorIndex].BlobToggleEnabled != null)
                {
                    SensorBlobVisiblityEnabled = VisualizationVM.SensorCollection.SensorList[SensorIndex].BlobToggleEnabled;
                }

                if (VisualizationVM.SensorCollection?.SensorList?[SensorIndex].BeldazaToggleEnabled != null)
                {
                    SensorBeldazaBlobVisiblityEnabled = VisualizationVM.SensorCollection.SensorList[SensorIndex].BeldazaToggleEnabled;
                }

                if (VisualizationVM.SensorCollection?.SensorList?[SensorIndex].DebugLedToggleEnabled != null)
                {
                    SensorDebugLedVisiblityEnabled = VisualizationVM.SensorCollection.SensorList[SensorIndex].DebugLedToggleEnabled;
                }

                //Update blob information
                if (SensorBlobVisiblityEnabled)
                {
                    updateBlobsVisuals();
                }

                //update BELDAZA blob information
                if (SensorBeldazaBlobVisiblityEnabled)
                {
                    updateBeldazaBlobsVisuals();
                }

                // When the debug LED toggle is off, the mode is forced to off; otherwise it
                // mirrors the device's mode. LEDs are refreshed only when the toggle is on and the
                // mode is not off.
                if (!SensorDebugLedVisiblityEnabled)
                {
                    DebugLedMode = DebugLedMode.off;
                }
                else
                {
                    DebugLedMode = VisualizationVM.BufferService.DeviceModel.DebugLedMode;
                }

                //Update LED information
                if (SensorDebugLedVisiblityEnabled && DebugLedMode != DebugLedMode.off)
                {
                    updateLedVisuals();
                }
            }
        }

        /// <summary>
        /// The local blobList is the model's list for this sensor, not the BlobList property.
        /// Values are copied slot by slot into the pooled view models. A hidden blob only has
        /// BlobVisible updated and keeps its other fields from the last time it was visible.
        /// </summary>
        private void updateBlobsVisuals()
        {
            var blobList = VisualizationVM.SensorCollection.SensorList[SensorIndex]?.BlobList;

            for (int i = 0; i < blobList.Count; i++)
            {
                //if the visibility status changes in the model..
                BlobList[i].BlobVisible = blobList[i].BlobVisible;

                if (BlobList[i].BlobVisible)
                {
                    //Join all blob angles together for path creation

                    BlobList[i].BlobId = blobList[i].BlobId;
                    BlobList[i].BlobTransprency = blobList[i].BlobTransprency;
                    BlobList[i].BlobEntryAngle = blobList[i].BlobEntryAngle;
                    BlobList[i].BlobExitAngle = blobList[i].BlobExitAngle;
                    BlobList[i].BlobEntryValid = blobList[i].BlobEntryValid;
                    BlobList[i].BlobExitValid = blobList[i].BlobExitValid;

                    // Builds a triangle wedge with its apex at the origin and far corners at the
                    // entry and exit angles.
                    BlobList[i].BlobVerticesInPixels = new ReactiveList<Point>() {
                                                                new Point( 0,0),
                                                                AngleToPoint(BlobList[i].BlobEntryAngle),
                                                                AngleToPoint(BlobList[i].BlobExitAngle)
                                                             };

                    // For example, a raw transparency of 500 gives an opacity of 0.25.
                    BlobList[i].BlobVisualTransparency = BlobList[i].BlobTransprency / TransparencyScaleFactor;

                    // The colour depends on whether the model marks the blob as persistent.
                    BlobList[i].UpdateVisualBlobColour(blobList[i].BlobPersistant);
                }
            }
        }

        /// <summary>
        /// Fills the BELDAZA pool from the device's BELDAZA data for this sensor index. The pool
        /// keeps its previous contents when no data is available.
        /// </summary>
        private void updateBeldazaBlobsVisuals()
        {
            // Nothing is updated when the device has no BELDAZA data.
            if (VisualizationVM?.BufferService?.DeviceModel?.BELDAZABlobs == null)
                return;

            List<SelbeVioAngleBlobJsonObject> blobList = null;

            // Any exception from the lookup, such as a missing sensor entry, is swallowed and
            // leaves blobList null, so nothing is updated this cycle.
            try
            {
                blobList = VisualizationVM.BufferService.DeviceModel.BELDAZABlobs.Sensors[SensorIndex].Blobs;
            }
            catch { }

                if (blobList != null)
            {
                for (int i = 0; i < blobList.Count; i++)
                {
                    // A blob whose entry and exit angles are both 0 is treated as an empty slot
                    // and hidden. Writes go by position into the pool of MAX_BELDAZA_BLOBS
                    // entries.
                    BeldazaBlobList[i].BlobVisible = (blobList[i].EntryAngle == 0 && blobList[i].ExitAngle == 0) ? false : true;

                    if (BeldazaBlobList[i].BlobVisible)
                    {
                        BeldazaBlobList[i].BlobId = blobList[i].BlobId;
                        BeldazaBlobList[i].BlobEntryAngle = blobList[i].EntryAngle;
                        BeldazaBlobList[i].BlobExitAngle = blobList[i].ExitAngle;

                        BeldazaBlobList[i].BlobVerticesInPixels = new ReactiveList<Point>() {
                                                                new Point( 0,0),
                                                                AngleToPoint(BeldazaBlobList[i].BlobEntryAngle),
                                                                AngleToPoint(BeldazaBlobList[i].BlobExitAngle)
                                                             };

                        // BELDAZA wedges always use a fixed opacity of 0.1 and ignore any device
                        // transparency.
                        BeldazaBlobList[i].BlobVisualTransparency = 0.1;
                    }
                }
            }
        }


        /// <summary>
        /// Negates the angle when the sensor order is counter-clockwise, so a raw 30 becomes -30.
        /// It then projects the angle to a point two screen heights below the apex.
        /// </summary>
        private Point AngleToPoint(int rawAngle)
        {
            // Sign the angle based on the value received from device
            int angle = rawAngle * (VisualizationVM.BufferService.DeviceModel.SensorOrderCounterClockwise ? -1 : 1);

            // With ScreenHeight 400 and a transformed value of 0.5, the vertex is at (400, 800).
            return calculateVertexFromAngle(angleTransform(angle), VisualizationViewModel.ScreenHeight + VisualizationViewModel.ScreenHeight);
        }

        /// <summary>
        /// Negates the angle, divides it by FRAME_RESOLUTION, takes the tangent and scales it by
        /// AngleTransformMultiplier. An angle of 0 gives 0, so the vertex lies straight down from
        /// the apex.
        /// </summary>
        private double angleTransform(int angle)
        {
            return Math.Tan(-(angle) / VisualizationViewModel.FRAME_RESOLUTION) * VisualizationViewModel.AngleTransformMultiplier;
        }

        /// <summary>
        /// theta acts as the horizontal offset per unit of vertical distance, so x is height times
        /// theta and y is height.
        /// </summary>
        private Point calculateVertexFromAngle(double theta, double height)
        {
            return new Point(height * theta, height);
        }

        /// <summary>
        /// Each LED view model refreshes its own visual; this method only iterates the current
        /// list.
        /// </summary>
        private void updateLedVisuals()
        {
            if (SensorDebugLedVisiblityEnabled)
            {
                for (int i = 0; i < LedList.Count; i++)
                {
                    LedList[i].UpdateVisual();
                }
            }
        }

        /// <summary>
        /// Every property below uses RaiseAndSetIfChanged, which notifies bindings only when the
        /// new value differs from the stored one.
        /// </summary>
        public ReactiveList<BlobViewModel> BlobList
        {
            get
            {
                return this.blobList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.blobList, value);
            }
        }

        public ReactiveList<BlobViewModel> BeldazaBlobList
        {
            get
            {
                return this.beldazaBlobList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.beldazaBlobList, value);
            }
        }

        public ReactiveList<LedViewModel> LedList
        {
            get
            {
                return this.ledList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.ledList, value);
            }
        }

        public DebugLedMode DebugLedMode
        {
            get
            {
                return this.debugLedMode;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.debugLedMode, value);
            }
        }

        public double SensorVisualSize
        {
            get
            {
                return this.sensorVisualSize;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualSize, value);
            }
        }

        public double SensorVisualCenterX
        {
            get
            {
                return this.sensorVisualCenterX;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualCenterX, value);
            }
        }

        public double SensorVisualCenterY
        {
            get
            {
                return this.sensorVisualCenterY;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualCenterY, value);
            }
        }

        public double SensorVisualBeldazaCenterSize
        {
            get
            {
                return this.sensorVisualBeldazaCenterSize;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualBeldazaCenterSize, value);
            }
        }

        public double SensorVisualBeldazaCenterX
        {
            get
            {
                return this.sensorVisualBeldazaCenterX;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualBeldazaCenterX, value);
            }
        }

        public double SensorVisualBeldazaCenterY
        {
            get
            {
                return this.sensorVisualBeldazaCenterY;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualBeldazaCenterY, value);
            }
        }

        public double SensorVisualX
        {
            get
            {
                return this.sensorVisualX;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualX, value);
            }
        }

        public double SensorVisualY
        {
            get
            {
                return this.sensorVisualY;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorVisualY, value);
            }
        }

        public bool SensorBlobVisiblityEnabled
        {
            get
            {
                return this.sensorBlobVisiblityEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorBlobVisiblityEnabled, value);
            }
        }

        public bool SensorBeldazaBlobVisiblityEnabled
        {
            get
            {
                return this.sensorBeldazaBlobVisiblityEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorBeldazaBlobVisiblityEnabled, value);
            }
        }

        public bool SensorDebugLedVisiblityEnabled
        {
            get
            {
                return this.sensorDebugLedVisiblityEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorDebugLedVisiblityEnabled, value);
            }
        }

        public bool SensorDataVisiblityEnabled
        {
            get
            {
                return this.sensorDataVisiblityEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorDataVisiblityEnabled, value);
            }
        }

        public double SensorInfoVisualX
        {
            get
            {
                return this.sensorInfoVisualX;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorInfoVisualX, value);
            }
        }

        public double SensorInfoVisualY
        {
            get
            {
                return this.sensorInfoVisualY;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorInfoVisualY, value);
            }
        }

        /// <summary>
        /// Taken from the SensorList entry in the constructor and passed to every child blob and
        /// LED view model.
        /// </summary>
        public int SensorId
        {
            get
            {
                return this.sensorId;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorId, value);
            }
        }

        /// <summary>
        /// The position used for every SensorList and BELDAZA sensor lookup in this class.
        /// </summary>
        public int SensorIndex
        {
            get
            {
                return this.sensorIndex;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.sensorIndex, value);
            }
        }

        public int ActualXPos
        {
            get
            {
                return this.actualXPos;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.actualXPos, value);
            }
        }

        public int ActualYPos
        {
            get
            {
                return this.actualYPos;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.actualYPos, value);
            }
        }

        /// <summary>
        /// The device position truncated to int; the geometry subscription scales it to pixels.
        /// </summary>
        public int ScreenXPos
        {
            get
            {
                return this.screenXPos;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.screenXPos, value);
            }
        }

        public int ScreenYPos
        {
            get
            {
                return this.screenYPos;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.screenYPos, value);
            }
        }

        /// <summary>
        /// These commands are assigned once in the constructor and registered in disposables.
        /// </summary>
        public ReactiveCommand<Unit, Unit> MouseOnCommand { get; protected set; }

        public ReactiveCommand<Unit, Unit> MouseOffCommand { get; protected set; }

        public ReactiveCommand<Unit, Unit> ToggleBlobs { get; protected set; }


        #region Dispose Methods
        /// <summary>
        /// The disposed flag makes repeated calls do nothing. On the disposing path, the lists are
        /// cleared and set to null, which raises change notifications, and then disposables
        /// disposes every subscription, command and child view model. The finalizer path only sets
        /// the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    BlobList?.Clear();
                    BeldazaBlobList?.Clear();
                    LedList?.Clear();

                    this.BlobList = null;
                    this.BeldazaBlobList = null;
                    this.LedList = null;

                    // Dispose any Disposables held within this object.
                    this.disposables.Dispose();
                }

                // Indicate that the instance has been disposed.

                disposed = true;
            }
        }


        // This finalizer is called when Garbage collection occurs, but only if
        // the Dispose() method hasn't already been called.
        ~SensorViewModel()
        {
            // Passes false so no managed object is touched during finalization.
            Dispose(false);
        }


        // Call this when you *explicitly* want to clean-up this instance.
        // Instance cleared by Garbage collection if this method is not called.
        /// <remarks>
        /// <para>
        /// If we implement IDisposable(), we must *always* call Dispose when finished with an object.
        /// If we choose not to call Dispose() and the class has resources that need an explicit tear down, (close db connection, close file etc)
        /// the finalizer on the object will provide an implicit tear down, but the results will *indeterminate*.
        /// </para>
        /// <para>
        /// Bottom line is when class implements IDisposable() we *must* call Dispose when finished with the instance!
        /// Don't call Dispose() and we don't follow the contract, with unknown results.
        /// </para>
        /// 
        /// 
        /// </remarks>
        public void Dispose()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose ( true ) is the best option for readability and maintainability.
            Dispose(true);

            // Take object off the finalization queue and prevent finalization code from executing a second time.
            // Good habit to suppress, will have perf issues with large number of objects otherwise.
            GC.SuppressFinalize(this);
        }
        #endregion


    }
}
