/*
 * Hosts the middle part as a view whose MiddleViewModel lives in a dependency property. Unlike the
 * other views, it sets up no activation, DataContext lookup or disposal, so the view model must be
 * assigned from outside.
 */
namespace SelbeVio.Dashboard.Visualization.Views.Parts
{
    using ReactiveUI;
    using SelbeVio.Dashboard.Visualization.ViewModels;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MiddlePart.xaml
    /// </summary>
    public  partial class MiddlePart : UserControl, IViewFor<MiddleViewModel>
    {


        public MiddlePart()
        {
            InitializeComponent();
        }

        public MiddleViewModel ViewModel
        {
            get { return (MiddleViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(MiddleViewModel), typeof(MiddlePart), new PropertyMetadata(null));

        /// <summary>
        /// The untyped IViewFor property casts its value, so assigning an object that is not a
        /// MiddleViewModel throws.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (MiddleViewModel)value; }
    }
}
