using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of HomeViewModel. DataContext follows ViewModel, and a HomeViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class HomeView : IViewFor<HomeViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(HomeViewModel), typeof(HomeView),
            new PropertyMetadata(null, (d, e) => ((HomeView)d).DataContext = e.NewValue));

        public HomeView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as HomeViewModel;
        }

        public HomeViewModel ViewModel
        {
            get => (HomeViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (HomeViewModel)value;
        }
    }
}
