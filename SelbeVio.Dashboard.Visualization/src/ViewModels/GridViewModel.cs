/*
 * Builds the end points of grid lines drawn over the visualization area. NumRows drives the chain:
 * when it changes, the column count is derived from the window aspect ratio and the row lines are
 * rebuilt, and a change to NumColumns in turn rebuilds the column lines. Each line is a pair of
 * points on opposite edges, top and bottom for columns and left and right for rows, kept at
 * matching positions in paired lists. Screen size is read from static members of
 * VisualizationViewModel, and rebuilding is skipped while either dimension is zero.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class GridViewModel : ReactiveObject
    {
        /// <summary>
        /// Public, static and writable, so a change here affects every GridViewModel built
        /// afterward.
        /// </summary>
        public static int DEFAULT_ROWS = 10;

        private List<Point> topPoints;
        public List<Point> TopPoints
        {
            get { return topPoints; }
            set { this.RaiseAndSetIfChanged(ref topPoints, value); }
        }

        private List<Point> leftPoints;
        public List<Point> LeftPoints
        {
            get { return leftPoints; }
            set { this.RaiseAndSetIfChanged(ref leftPoints, value); }
        }

        private List<Point> rightPoints;
        public List<Point> RightPoints
        {
            get { return rightPoints; }
            set { this.RaiseAndSetIfChanged(ref rightPoints, value); }
        }

        private List<Point> bottomPoints;
        public List<Point> BottomPoints
        {
            get { return bottomPoints; }
            set { this.RaiseAndSetIfChanged(ref bottomPoints, value); }
        }

        private int numColumns;
        public int NumColumns
        {
            get { return numColumns; }
            set { this.RaiseAndSetIfChanged(ref numColumns, value); }
        }

        private int numRows;
        public int NumRows
        {
            get { return numRows; }
            set { this.RaiseAndSetIfChanged(ref numRows, value); }
        }

        private bool gridOn;
        public bool GridOn
        {
            get { return gridOn; }
            set { this.RaiseAndSetIfChanged(ref gridOn, value); }
        }

        private CompositeDisposable disposables = new CompositeDisposable();

        public GridViewModel()
        {
            GridOn = true;
            NumRows = DEFAULT_ROWS;
            // The lists exist before the subscriptions below are made, so bindings never see null
            // even if rebuilding is skipped.
            LeftPoints = new List<Point>();
            TopPoints = new List<Point>();
            BottomPoints = new List<Point>();
            RightPoints = new List<Point>();

            // WhenAnyValue emits the current value on subscription, so this runs once during
            // construction with DEFAULT_ROWS. Columns are derived first; if NumColumns changes,
            // its own subscription rebuilds the columns before the rows are built here.
            this.WhenAnyValue(x => x.NumRows)
                .Subscribe(x =>
                {
                    ColumnsFromRows();

                    CreateRows();
                }).DisposeWith(disposables);

            this.WhenAnyValue(x => x.NumColumns)
                .Subscribe(x =>
                {
                    CreateColumns();
                }).DisposeWith(disposables);
        }

        public void ColumnsFromRows()
        {
            // The cast truncates toward zero. For example, 10 rows at an aspect ratio of 1.78
            // gives 17.8, which becomes 17 columns.
            NumColumns = (int)((NumRows) * VisualizationViewModel.WindowAspectRatio);
        }

        public void CreateColumns()
        {
            if (!errorCheck())
                return;

            List<Point> toplist = new List<Point>();
            List<Point> bottomlist = new List<Point>();

            // Starting at 1 and stopping before NumColumns yields NumColumns - 1 interior lines
            // and leaves out the screen edges. For example, a width of 800 with 4 columns gives x
            // = 200, 400 and 600. With zero or one column the loop never runs and never divides.
            for (int i = 1; i < NumColumns; i++)
            {
                toplist.Add(
                    new Point((i) * VisualizationViewModel.ScreenWidth / NumColumns, 0)
                );

                bottomlist.Add(
                    new Point((i) * VisualizationViewModel.ScreenWidth / NumColumns, VisualizationViewModel.ScreenHeight)
                );
            }

            // Fresh lists give RaiseAndSetIfChanged a different reference, so the change is
            // announced. Changing the old lists in place would raise nothing.
            TopPoints = toplist;
            BottomPoints = bottomlist;
        }

        public void CreateRows()
        {
            if (!errorCheck())
                return;

            List<Point> leftlist = new List<Point>();
            List<Point> rightlist = new List<Point>();

            // Same scheme as the columns. For example, a height of 600 with 10 rows gives y = 60,
            // 120 up to 540.
            for (int i = 1; i < NumRows; i++)
            {
                leftlist.Add(
                    new Point(0, (i) * VisualizationViewModel.ScreenHeight / NumRows)
                );

                rightlist.Add(
                    new Point(VisualizationViewModel.ScreenWidth, (i) * VisualizationViewModel.ScreenHeight / NumRows)
                );
            }

            LeftPoints = leftlist;
            RightPoints = rightlist;
        }

        private bool errorCheck()
        {
            // A zero dimension leaves the earlier point lists unchanged instead of collapsing
            // every line onto an edge.
            if ((VisualizationViewModel.ScreenWidth == 0) || (VisualizationViewModel.ScreenHeight == 0))
                return false;
            return true;
        }

        private bool disposed;
        /// <summary>
        /// Disposing the composite ends both property subscriptions, after which row and column
        /// changes no longer rebuild any lines.
        /// </summary>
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

        ~GridViewModel()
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
