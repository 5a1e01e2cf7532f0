using System.Windows;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;

using Splat;
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// A view model for pressure tiles in the heatmap visualizer
    /// </summary>
    public class VertexItem : ReactiveObject
    {
        #region INT ID
        //int that represents the id of the tile assigned when they're created. First is 0, second is 1 etc.
        private int id;
        public int Id
        {
            get { return id; }
            set { this.RaiseAndSetIfChanged(ref id, value); }
        }
        #endregion
        #region MODEL
        /// <summary>
        /// Stays at the origin until a position is assigned.
        /// </summary>
        Point position = new Point(0, 0);
        public Point Position
        {
            get { return position; }
            set { this.RaiseAndSetIfChanged(ref position, value); }
        }
        #endregion
        #region Visible
        /// <summary>
        ///  visible is the collection that gets bound to the visible property of the heatmap tiles
        /// </summary>
        private bool visible;
        /// <summary>
        /// Defaults to false, so a tile is hidden until this is set. Like the other setters here,
        /// it notifies only when the value actually changes.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { this.RaiseAndSetIfChanged(ref visible, value); }
        }
        #endregion
    } 
}
