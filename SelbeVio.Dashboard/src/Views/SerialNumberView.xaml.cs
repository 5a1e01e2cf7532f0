/*
 * Connects the serial number page to a SerialNumberViewModel through ViewModel or DataContext,
 * each update of one updating the other.
 */
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of SerialNumberViewModel. DataContext follows ViewModel, and a SerialNumberViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class SerialNumberView : IViewFor<SerialNumberViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(SerialNumberViewModel), typeof(SerialNumberView),
            new PropertyMetadata(null, (d, e) => ((SerialNumberView)d).DataContext = e.NewValue));

        public SerialNumberView()
        {
            InitializeComponent();
            // The as cast makes any DataContext that is not a SerialNumberViewModel set ViewModel
            // to null; if a model was held, that change then nulls DataContext as well.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as SerialNumberViewModel;
        }

        public SerialNumberViewModel ViewModel
        {
            get => (SerialNumberViewModel)GetValue(ViewModelProperty);
            // SetValue is what runs the property callback that updates DataContext.
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SerialNumberViewModel)value;
        }
    }
}
