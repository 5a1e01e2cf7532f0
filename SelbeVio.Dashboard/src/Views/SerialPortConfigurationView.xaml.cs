/*
 * Keeps ViewModel and DataContext in step for ReactiveUI. Setting either one copies the value into
 * the other through a WPF change callback. The exchange stops after one round trip because WPF
 * raises those callbacks only when the value actually changes.
 */
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of SerialPortConfigurationViewModel. DataContext follows ViewModel, and a SerialPortConfigurationViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class SerialPortConfigurationView : IViewFor<SerialPortConfigurationViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(SerialPortConfigurationViewModel), typeof(SerialPortConfigurationView),
            new PropertyMetadata(null, (d, e) => ((SerialPortConfigurationView)d).DataContext = e.NewValue));

        public SerialPortConfigurationView()
        {
            InitializeComponent();
            // The as cast turns a DataContext of any other type into a null ViewModel. When a view
            // model was set, that null then clears DataContext through the property callback.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as SerialPortConfigurationViewModel;
        }

        public SerialPortConfigurationViewModel ViewModel
        {
            get => (SerialPortConfigurationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of another type throws InvalidCastException here, whereas the DataContext
            // path turns it into null.
            set => ViewModel = (SerialPortConfigurationViewModel)value;
        }
    }
}
