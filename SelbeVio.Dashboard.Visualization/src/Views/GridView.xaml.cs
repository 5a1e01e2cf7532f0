/*
 * Draws the vertical and horizontal grid lines of a GridViewModel onto two canvases. On activation
 * it reads the view model from DataContext and subscribes to the top/bottom and left/right point
 * pairs. Each change goes to updateLine, which either moves the endpoints of the existing Line
 * shapes or rebuilds the canvas. The line lists are the view's record of what each canvas holds,
 * so they must stay in step with its children.
 */
namespace SelbeVio.Dashboard.Visualization.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using ReactiveUI;
    using SelbeVio.Dashboard.Visualization.ViewModels;

    public partial class GridView : UserControl, IViewFor<GridViewModel>, IDisposable
    {
        /// <summary>
        /// Holds the Line shapes on VerticalGridCanvas, in the same index order as TopPoints and
        /// BottomPoints.
        /// </summary>
        public List<System.Windows.Shapes.Line> VerticalLineList;

        public List<System.Windows.Shapes.Line> HorizontalLineList;

        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();

        public GridView()
        {
            InitializeComponent();

            VerticalLineList = new List<System.Windows.Shapes.Line>();
            HorizontalLineList = new List<System.Windows.Shapes.Line>();


            // If DataContext is not a GridViewModel, activation subscribes to nothing and
            // registers no cleanup.
            this.WhenActivated(visualTreeDisposables =>
            {
                ViewModel = DataContext as GridViewModel;

                if (ViewModel is null) return;
                
                this
                    .WhenAnyValue(x => x.ViewModel.TopPoints, x => x.ViewModel.BottomPoints)
                    .Subscribe(x => 
                    { 
                        updateLine(VerticalLineList, x.Item1, x.Item2, VerticalGridCanvas); 
                    })
                    .DisposeWith(visualTreeDisposables);

                this
                    .WhenAnyValue(x => x.ViewModel.LeftPoints, x => x.ViewModel.RightPoints)
                    .Subscribe(x => 
                    { 
                        updateLine(HorizontalLineList, x.Item1, x.Item2, HorizontalGridCanvas); 
                    })
                    .DisposeWith(visualTreeDisposables);

                Disposable.Create(() =>
                {
                    // On deactivation the subscriptions are disposed and ViewModel is cleared, so
                    // the next activation reads DataContext afresh.
                    ViewModel = null;
                }).DisposeWith(visualTreeDisposables);
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Line i joins points1[i] to points2[i]. Lists of unequal length leave the canvas as it
        /// is.
        /// </summary>
        private void updateLine(List<System.Windows.Shapes.Line> lineList, List<System.Windows.Point> points1, List<System.Windows.Point> points2, Canvas c) 
        {
            bool HasNegativePoints = (points1.Count < 0 || points2.Count < 0);        
            bool PointListMissMatch = points1.Count != points2.Count;

            if (HasNegativePoints)
            {
                VerticalLineList.Clear();
                HorizontalLineList.Clear();
                return;
            }

            if (PointListMissMatch) return;

            // When the point count matches the number of existing shapes, the endpoints are moved
            // in place without touching the canvas. For example, three top points and three bottom
            // points over three lines only update coordinates.
            if (points1.Count == lineList.Count) 
            {
                for (int i = 0; i < lineList.Count; i++)
                {
                    lineList[i].X1 = points1[i].X;
                    lineList[i].Y1 = points1[i].Y;
                    lineList[i].X2 = points2[i].X;
                    lineList[i].Y2 = points2[i].Y;
                }

                return;
            }

            // Any other count rebuilds the grid. The list and every canvas child are removed, then
            // one thin black line is added per point pair; going from three pairs to four yields
            // four new lines.
            lineList.Clear();

            c.Children.Clear();

            for (int i = 0; i < points1.Count; i++)
            {
                System.Windows.Shapes.Line myLine = new System.Windows.Shapes.Line();
                myLine.StrokeThickness = 0.1;
                myLine.Stroke = System.Windows.Media.Brushes.Black;
                myLine.X1 = points1[i].X;
                myLine.Y1 = points1[i].Y;
                myLine.X2 = points2[i].X;
                myLine.Y2 = points2[i].Y;

                c.Children.Add(myLine);
                lineList.Add(myLine);
            }
        }

        public GridViewModel ViewModel
        {
            get { return (GridViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(GridViewModel), typeof(GridView), new PropertyMetadata(null));

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GridViewModel)value; }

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

        ~GridView() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
