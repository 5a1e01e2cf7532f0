/*
 * Code-behind for one sensor's optical range view: it loads its XAML and registers an empty
 * activation block, so it holds no bindings or subscriptions of its own.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using System.Windows.Media.Animation;
using SelbeVio.Dashboard.Visualization.ViewModels;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for OpticalRangeView.xaml
    /// </summary>
    public partial class OpticalRangeView : UserControl, IActivatableView
    {
        public OpticalRangeView()
        {
            InitializeComponent();
            
            this.WhenActivated(d => { });
        }
    }
}
