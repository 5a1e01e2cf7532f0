using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of ShellViewModel. DataContext follows ViewModel, and a ShellViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class ShellView : IViewFor<ShellViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ShellViewModel), typeof(ShellView),
            new PropertyMetadata(null, (d, e) => ((ShellView)d).DataContext = e.NewValue));

        public ShellView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as ShellViewModel;
        }

        public ShellViewModel ViewModel
        {
            get => (ShellViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ShellViewModel)value;
        }
    }
}
