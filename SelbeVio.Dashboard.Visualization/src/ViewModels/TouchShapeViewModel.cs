/*
 * Turns one touch/shape entry, picked by Id from the shared VisualizationViewModel's
 * TouchShapeCollection, into bindable screen-space values for drawing a touch circle, a shape
 * outline, up to four vertex markers and an info box. UpdateTouchShape is the single entry point:
 * it clones the entry, decides whether anything should be drawn, then runs the touch, shape and
 * info-box updates in that order. The touch and shape steps leave their sizes and centroids in
 * properties and temp fields, and the info-box step reads them to place the box beside whichever
 * of the two extends further. Every public property raises change notifications through
 * ReactiveUI, so the view follows each update.
 */
using ReactiveUI;
using Splat;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Visualization.Models;
using System;
using System.Reactive.Disposables;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class TouchShapeViewModel : ReactiveObject, IDisposable
    {
        #region Private members

        /// <summary>
        /// Reused across updates to build the vertex text; it is cleared right after each build so
        /// text from one update never carries into the next.
        /// </summary>
        private StringBuilder stringBuilder;

        /// <summary>
        /// Scales a normalized coordinate to the raw range shown in the info text, e.g. 0.5 * 4095
        /// = 2047.5, which the vertex text truncates to 2047.
        /// </summary>
        private readonly double normalizationFactor = 4095.0;
        /// <summary>
        /// Fixed number of vertex markers created in the constructor; any shape vertices beyond
        /// this count get no marker and no text line.
        /// </summary>
        private readonly int MaxNumVertices = 4;
        /// <summary>
        /// Offset that turns a vertex point into the top-left corner of a marker centred on it; the
        /// constructor sets it to half of VertexSize.
        /// </summary>
        private readonly double halfVertexSize = 3.5;

        private IScreenUnitConverter screenUnitConverter;
        private IReactiveDeviceMonitor monitor;
        private VisualizationViewModel visualizationVM;

        /// <summary>
        /// Shape values computed on every update that has a shape, even when the shape is not
        /// shown, so that updateInfoPosition can still place the info box around it.
        /// </summary>
        private double tempShapeX, tempShapeY;
        private double tempShapeVisualCentroidX, tempShapeVisualCentroidY;
        private double tempShapeVisualWidth, tempShapeVisualHeight;

        private int id;

        // General
        private bool visualEnabled;
        private bool touchVisualEnabled, touchInfoEnabled;
        private bool shapeVisualEnabled, shapeInfoEnabled, vertexVisualEnabled, vertexInfoEnabled;

        // Touch properties
        private double touchVisualCentroidX, touchVisualCentroidY;
        private double touchVisualDiameterWidth, touchVisualDiameterHeight;
        private double touchVisualDiameterX, touchVisualDiameterY;
        private bool isHover;
        private int touchSize;
        private TouchState touchStatus;
        private TouchType touchType;
        private double touchX, touchY;

        // Shape properties
        private double shapeVisualCentroidX, shapeVisualCentroidY;
        private double shapeVisualWidth, shapeVisualHeight;
        private double shapeX, shapeY;
        private int numVertices;
        /// <summary>
        /// Holds exactly MaxNumVertices items for the whole lifetime; updates only move them and
        /// toggle Visible, never add or remove.
        /// </summary>
        private ReactiveList<VertexItem> vertexVisualCollection = new ReactiveList<VertexItem>();
        private string vertexInfoText = string.Empty;
        /// <summary>
        /// Vertex points in screen pixels, replaced by a new collection on every shape update.
        /// </summary>
        private PointCollection vertexCollection = new PointCollection();
        private double vertexSize = 7.0;
        private ShapeType shapeType;
        private int shapeWidth, shapeHeight, shapeRotation, shapeTransparency;

        // Info properties
        private double infoBoxX, infoBoxY;
        private double infoBoxActualWidth, infoBoxActualHeight;

        // Dispose
        private bool disposed = false;
        /// <summary>
        /// Disposed only when Dispose is called directly, not from the finalizer.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        #endregion

        #region Constructor

        /// <summary>
        /// The id selects which entry of the shared touch/shape list this view model mirrors; the
        /// three services are resolved once here and kept.
        /// </summary>
        public TouchShapeViewModel(int id)
        {
            this.id = id;
            visualizationVM = Splat.Locator.Current.GetService<VisualizationViewModel>();
            screenUnitConverter = Splat.Locator.Current.GetService<IScreenUnitConverter>();
            monitor = Splat.Locator.Current.GetService<IReactiveDeviceMonitor>();

            stringBuilder = new StringBuilder();

            // Pre-creates every vertex marker hidden at the origin so that updateShapeVisuals can
            // index them by vertex number without checking the count.
            for (int i = 0; i < MaxNumVertices; i++)
            {
                VertexVisualCollection.Add(
                    new VertexItem() { Id = i, Visible = false, Position = new Point(0.0, 0.0) });
            }

            VertexSize = 7.0;
            // Computed from VertexSize, so the 7.0 pixel marker is offset by 3.5 to sit centred on
            // its vertex.
            halfVertexSize = VertexSize / 2.0;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Call on each refresh; it either fills the properties from the current entry and sets
        /// VisualEnabled, or clears VisualEnabled and leaves the rest at their last values.
        /// </summary>
        public void UpdateTouchShape()
        {
            if (visualizationVM.TouchShapeCollection?.TouchShapeList == null) { return; }

            // Works on a clone so the shared list entry is not read part-way through while it
            // changes during this update.
            var touchShapeItem = visualizationVM.TouchShapeCollection?.TouchShapeList[Id].Clone();

            // Drawn only when the entry is enabled, has a touch or a shape, and neither present
            // part is in Release; a missing part passes the Release test because its null state
            // compares unequal to Release.
            if (touchShapeItem != null && touchShapeItem.IsEnabled && 
                (touchShapeItem.Touch != null || touchShapeItem.Shape != null) &&
                (touchShapeItem.Touch?.State != SelbeVio.TouchState.Release && touchShapeItem.Shape?.State != SelbeVio.Models.ShapeState.Release))
            {
                // The order matters: updateInfoPosition reads the touch diameter and the temp
                // shape size and centroid that the two calls before it set.
                updateTouchVisuals(touchShapeItem);
                updateShapeVisuals(touchShapeItem);
                updateInfoPosition();

                VisualEnabled = true;
            }
            else
            {
                // Hiding the whole visual is enough; the touch and shape properties keep their
                // previous values until the next visible update.
                VisualEnabled = false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only updates the touch values when both a touch and the device monitor are present;
        /// otherwise the previous touch values stay.
        /// </summary>
        private void updateTouchVisuals(TouchShapeItem touchShapeItem)
        {
            var item = touchShapeItem;

            // The enable flags follow the entry even when there is no touch, so the view can hide
            // touch parts on its own.
            TouchVisualEnabled = item.IsTouchEnabled;
            TouchInfoEnabled = item.IsTouchInfoEnable;

            if (item.Touch != null && monitor != null)
            {
                var deviceWidth = monitor.DeviceWidthPX;
                var deviceHeight = monitor.DeviceWidthPX;

                // Touch X and Y are used as fractions of the screen, e.g. 0.25 * a 1920-pixel
                // width puts the centroid at x = 480.
                TouchVisualCentroidX = item.Touch.X * VisualizationViewModel.ScreenWidth;
                TouchVisualCentroidY = item.Touch.Y * VisualizationViewModel.ScreenHeight;

                // Rescales the touch width from device pixels to screen width, converts it with
                // the unit converter, and uses the result for both axes so the touch is drawn as a
                // circle.
                TouchVisualDiameterWidth = screenUnitConverter.ScaleWidthUnitToPixels(
                    item.Touch.Width * (VisualizationViewModel.ScreenWidth / deviceWidth));
                TouchVisualDiameterHeight = TouchVisualDiameterWidth;
                // Moves from centroid to the top-left corner of the circle by subtracting half its
                // diameter on each axis.
                TouchVisualDiameterX = TouchVisualCentroidX - (TouchVisualDiameterWidth / 2.0);
                TouchVisualDiameterY = TouchVisualCentroidY - (TouchVisualDiameterHeight / 2.0);

                IsHover = item.Touch.Hover;

                // The info fields are only refreshed while touch info is on; when it is off they
                // keep their last values.
                if (TouchInfoEnabled)
                {
                    TouchSize = item.Touch.Width;
                    TouchStatus = item.Touch.State;
                    TouchType = item.Touch.Type;
                    TouchX = item.Touch.RawX;
                    TouchY = item.Touch.RawY;
                }
            }
        }

        /// <summary>
        /// Sets the shape and vertex flags, then, if a shape exists, fills the temp values, the
        /// outline, the vertex markers and the vertex text; with no shape it turns all four flags
        /// off.
        /// </summary>
        private void updateShapeVisuals(TouchShapeItem touchShapeItem)
        {
            var item = touchShapeItem;

            // Each shape-related flag needs both its own switch and the shape's visibility.
            ShapeVisualEnabled = item.IsShapeEnabled && item.IsShapeVisible;
            ShapeInfoEnabled = item.IsShapeInfoEnabled && item.IsShapeVisible;
            VertexVisualEnabled = item.IsVertexEnabled && item.IsShapeVisible;
            VertexInfoEnabled = item.IsVertexInfoEnabled && item.IsShapeVisible;
            // A new collection is assigned first so the property changes, then points are added to
            // it below.
            VertexCollection = new PointCollection();

            if (item.Shape != null)
            {
                // Raw-range position for the info text, e.g. a touch point at 0.5 gives 2047.5.
                tempShapeX = item.Shape.TouchPoint.X * normalizationFactor;
                tempShapeY = item.Shape.TouchPoint.Y * normalizationFactor;

                tempShapeVisualCentroidX = item.Shape.TouchPoint.X * VisualizationViewModel.ScreenWidth;
                tempShapeVisualCentroidY = item.Shape.TouchPoint.Y * VisualizationViewModel.ScreenHeight;

                // Width and height are each rescaled by the ratio of screen to device size on
                // their own axis before going through the unit converter.
                tempShapeVisualWidth = screenUnitConverter.ScaleWidthUnitToPixels(
                    item.Shape.Width * (VisualizationViewModel.ScreenWidth / monitor.DeviceWidthPX));
                tempShapeVisualHeight = screenUnitConverter.ScaleWidthUnitToPixels(
                    item.Shape.Height * (VisualizationViewModel.ScreenHeight / monitor.DeviceHeightPX));

                // The visible outline properties change only when the outline is shown, while the
                // temp values above are always updated.
                if (ShapeVisualEnabled)
                {
                    ShapeVisualCentroidX = tempShapeVisualCentroidX;
                    ShapeVisualCentroidY = tempShapeVisualCentroidY;
                    ShapeVisualWidth = tempShapeVisualWidth;
                    ShapeVisualHeight = tempShapeVisualHeight;
                }

                // Reset & clear vertex items
                for (int i = 0; i < VertexVisualCollection.Count; i++)
                {
                    // VertexCollection gets one point per vertex in order, so index i here matches
                    // the point just added; markers past the vertex count are hidden.
                    if (i < touchShapeItem.Shape.Vertices.Count)
                    {
                        VertexCollection.Add(new Point(
                            touchShapeItem.Shape.Vertices[i].X * VisualizationViewModel.ScreenWidth,
                            touchShapeItem.Shape.Vertices[i].Y * VisualizationViewModel.ScreenHeight));

                        // Adds a line such as "0 [2047,1023]\n" for a vertex at (0.5, 0.25), built
                        // even when vertex info is off.
                        stringBuilder.Append(string.Format("{0} [{1:D},{2:D}]\n", i,
                            (int)(touchShapeItem.Shape.Vertices[i].X * normalizationFactor),
                            (int)(touchShapeItem.Shape.Vertices[i].Y * normalizationFactor)));

                        if (VertexVisualEnabled)
                        {
                            // The marker's position is its top-left corner, so subtracting
                            // halfVertexSize centres the marker on the vertex point.
                            VertexVisualCollection[i].Position = new Point(
                                VertexCollection[i].X - halfVertexSize, VertexCollection[i].Y - halfVertexSize);
                            VertexVisualCollection[i].Visible = true;
                        }
                        else
                        {
                            VertexVisualCollection[i].Visible = false;
                        }
                    }
                    else
                    {
                        VertexVisualCollection[i].Visible = false;
                    }
                }

                // Published and then cleared, so the builder is empty for the next update.
                VertexInfoText = stringBuilder.ToString();
                stringBuilder.Clear();

                // The shape info fields are only refreshed while shape info is enabled, and they
                // keep their last values otherwise.
                if (ShapeInfoEnabled)
                {
                    ShapeX = tempShapeX;
                    ShapeY = tempShapeY;
                    ShapeType = item.Shape.Type;
                    ShapeWidth = item.Shape.Width;
                    ShapeHeight = item.Shape.Height;
                    ShapeRotation = item.Shape.Rotation;
                    ShapeTransparency = item.Shape.Transparency;
                    NumVertices = item.Shape.VertexCount;
                }
            }
            else
            {
                // Forces the flags off even when the entry asks for them, since there is no shape
                // to show.
                ShapeVisualEnabled = false;
                ShapeInfoEnabled = false;
                VertexVisualEnabled = false;
                VertexInfoEnabled = false;
            }
        }

        /// <summary>
        /// Puts the box below and right of the larger of the touch and shape extents, flipping it
        /// above or left when it would run past the screen edge. Example: screen height 1080,
        /// centroid Y 900, sizes 40 and 30 give Y = 940; a 200-high box overflows (1080 - 940 - 200
        /// = -60), so Y becomes 940 - (200 + 40) = 700.
        /// </summary>
        private void updateInfoPosition()
        {
            // Check vertical
            InfoBoxY = Math.Max(TouchVisualCentroidY, tempShapeVisualCentroidY) + Math.Max(TouchVisualDiameterHeight, tempShapeVisualHeight);

            // InfoBoxActualHeight and InfoBoxActualWidth are read but never assigned in this
            // class; the box size they hold must be set from elsewhere before this check means
            // anything.
            if (VisualizationViewModel.ScreenHeight - InfoBoxY - InfoBoxActualHeight < 0.0)
            {
                // Moves the box up by its own height plus the larger size, so it lands above the
                // touch and shape.
                InfoBoxY -= InfoBoxActualHeight + Math.Max(TouchVisualDiameterHeight, tempShapeVisualHeight);
            }

            // Check horizontal
            InfoBoxX = Math.Max(TouchVisualCentroidX, tempShapeVisualCentroidX) + Math.Max(TouchVisualDiameterWidth, tempShapeVisualWidth);

            // Same overflow test against the screen width; on overflow the box moves left by its
            // width plus the larger size.
            if (VisualizationViewModel.ScreenWidth - InfoBoxX - InfoBoxActualWidth < 0.0)
            {
                InfoBoxX -= InfoBoxActualWidth + Math.Max(TouchVisualDiameterWidth, tempShapeVisualWidth);
            }
        }

        #endregion

        #region Properties

        // General
        public Int32 Id
        {
            get { return id; }
            set { this.RaiseAndSetIfChanged(ref id, value); }
        }

        /// <summary>
        /// Master switch for the whole visual, set by UpdateTouchShape.
        /// </summary>
        public Boolean VisualEnabled
        {
            get { return visualEnabled; }
            set { this.RaiseAndSetIfChanged(ref visualEnabled, value); }
        }

        public Boolean TouchVisualEnabled
        {
            get { return touchVisualEnabled; }
            set { this.RaiseAndSetIfChanged(ref touchVisualEnabled, value); }
        }

        public Boolean TouchInfoEnabled
        {
            get { return touchInfoEnabled; }
            set { this.RaiseAndSetIfChanged(ref touchInfoEnabled, value); }
        }

        public Boolean ShapeVisualEnabled
        {
            get { return shapeVisualEnabled; }
            set { this.RaiseAndSetIfChanged(ref shapeVisualEnabled, value); }
        }

        public Boolean ShapeInfoEnabled
        {
            get { return shapeInfoEnabled; }
            set { this.RaiseAndSetIfChanged(ref shapeInfoEnabled, value); }
        }

        public Boolean VertexVisualEnabled
        {
            get { return vertexVisualEnabled; }
            set { this.RaiseAndSetIfChanged(ref vertexVisualEnabled, value); }
        }

        public Boolean VertexInfoEnabled
        {
            get { return vertexInfoEnabled; }
            set { this.RaiseAndSetIfChanged(ref vertexInfoEnabled, value); }
        }

        // Touch
        public Double TouchVisualCentroidX
        {
            get { return touchVisualCentroidX; }
            set { this.RaiseAndSetIfChanged(ref touchVisualCentroidX, value); }
        }

        public Double TouchVisualCentroidY
        {
            get { return touchVisualCentroidY; }
            set { this.RaiseAndSetIfChanged(ref touchVisualCentroidY, value); }
        }

        /// <summary>
        /// Diameter in screen pixels; the height property always gets the same value, so the touch
        /// is drawn as a circle.
        /// </summary>
        public Double TouchVisualDiameterWidth
        {
            get { return touchVisualDiameterWidth; }
            set { this.RaiseAndSetIfChanged(ref touchVisualDiameterWidth, value); }
        }

        public Double TouchVisualDiameterHeight
        {
            get { return touchVisualDiameterHeight; }
            set { this.RaiseAndSetIfChanged(ref touchVisualDiameterHeight, value); }
        }

        public Double TouchVisualDiameterX
        {
            get { return touchVisualDiameterX; }
            set { this.RaiseAndSetIfChanged(ref touchVisualDiameterX, value); }
        }

        public Double TouchVisualDiameterY
        {
            get { return touchVisualDiameterY; }
            set { this.RaiseAndSetIfChanged(ref touchVisualDiameterY, value); }
        }

        public Boolean IsHover
        {
            get { return isHover; }
            set { this.RaiseAndSetIfChanged(ref isHover, value); }
        }

        public Int32 TouchSize
        {
            get { return touchSize; }
            set { this.RaiseAndSetIfChanged(ref touchSize, value); }
        }

        public TouchState TouchStatus
        {
            get { return touchStatus; }
            set { this.RaiseAndSetIfChanged(ref touchStatus, value); }
        }

        public TouchType TouchType
        {
            get { return touchType; }
            set { this.RaiseAndSetIfChanged(ref touchType, value); }
        }

        /// <summary>
        /// Holds the touch's raw coordinates, not the screen-pixel centroid.
        /// </summary>
        public Double TouchX
        {
            get { return touchX; }
            set { this.RaiseAndSetIfChanged(ref touchX, value); }
        }

        public Double TouchY
        {
            get { return touchY; }
            set { this.RaiseAndSetIfChanged(ref touchY, value); }
        }

        // Shape general
        public Double ShapeVisualCentroidX
        {
            get { return shapeVisualCentroidX; }
            set { this.RaiseAndSetIfChanged(ref shapeVisualCentroidX, value); }
        }

        public Double ShapeVisualCentroidY
        {
            get { return shapeVisualCentroidY; }
            set { this.RaiseAndSetIfChanged(ref shapeVisualCentroidY, value); }
        }

        public Double ShapeVisualWidth
        {
            get { return shapeVisualWidth; }
            set { this.RaiseAndSetIfChanged(ref shapeVisualWidth, value); }
        }

        public Double ShapeVisualHeight
        {
            get { return shapeVisualHeight; }
            set { this.RaiseAndSetIfChanged(ref shapeVisualHeight, value); }
        }

        // Shape info data
        public Double ShapeX
        {
            get { return shapeX; }
            set { this.RaiseAndSetIfChanged(ref shapeX, value); }
        }

        public Double ShapeY
        {
            get { return shapeY; }
            set { this.RaiseAndSetIfChanged(ref shapeY, value); }
        }

        public Int32 NumVertices
        {
            get { return numVertices; }
            set { this.RaiseAndSetIfChanged(ref numVertices, value); }
        }

        public ShapeType ShapeType
        {
            get { return shapeType; }
            set { this.RaiseAndSetIfChanged(ref shapeType, value); }
        }

        public Int32 ShapeWidth
        {
            get { return shapeWidth; }
            set { this.RaiseAndSetIfChanged(ref shapeWidth, value); }
        }

        public Int32 ShapeHeight
        {
            get { return shapeHeight; }
            set { this.RaiseAndSetIfChanged(ref shapeHeight, value); }
        }

        public Int32 ShapeRotation
        {
            get { return shapeRotation; }
            set { this.RaiseAndSetIfChanged(ref shapeRotation, value); }
        }

        public Int32 ShapeTransparency
        {
            get { return shapeTransparency; }
            set { this.RaiseAndSetIfChanged(ref shapeTransparency, value); }
        }

        // Vertex visuals
        public ReactiveList<VertexItem> VertexVisualCollection
        {
            // Replacing the list through the setter would drop the fixed set of markers that
            // updateShapeVisuals indexes by number.
            get { return vertexVisualCollection; }
            set { this.RaiseAndSetIfChanged(ref vertexVisualCollection, value); }
        }

        public String VertexInfoText
        {
            get { return vertexInfoText; }
            set { this.RaiseAndSetIfChanged(ref vertexInfoText, value); }
        }

        // Additional info
        public PointCollection VertexCollection
        {
            // A new instance is assigned on every shape update.
            get { return vertexCollection; }
            set { this.RaiseAndSetIfChanged(ref vertexCollection, value); }
        }

        /// <summary>
        /// Changing this after construction does not move markers, because halfVertexSize is
        /// computed only once, in the constructor.
        /// </summary>
        public Double VertexSize
        {
            get { return vertexSize; }
            set { this.RaiseAndSetIfChanged(ref vertexSize, value); }
        }

        // Info boxes
        public Double InfoBoxX
        {
            get { return infoBoxX; }
            set { this.RaiseAndSetIfChanged(ref infoBoxX, value); }
        }

        public Double InfoBoxY
        {
            get { return infoBoxY; }
            set { this.RaiseAndSetIfChanged(ref infoBoxY, value); }
        }

        /// <summary>
        /// Measured box size used by updateInfoPosition; it stays 0 until something assigns it.
        /// </summary>
        public Double InfoBoxActualWidth
        {
            get { return infoBoxActualWidth; }
            set { this.RaiseAndSetIfChanged(ref infoBoxActualWidth, value); }
        }

        public Double InfoBoxActualHeight
        {
            get { return infoBoxActualHeight; }
            set { this.RaiseAndSetIfChanged(ref infoBoxActualHeight, value); }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// The standard dispose pattern: disposables are released only on an explicit Dispose, and
        /// the disposed flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, and passes false so the finalizer does not touch
        /// disposables.
        /// </summary>
        ~TouchShapeViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Suppresses finalization after disposing, so the finalizer does not run again later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
