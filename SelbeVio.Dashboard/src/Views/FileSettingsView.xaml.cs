/*
 * Ties the file settings page to one FileSettingsViewModel, kept the same whether code sets
 * ViewModel or a template sets DataContext.
 */
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of FileSettingsViewModel. DataContext follows ViewModel, and a FileSettingsViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class FileSettingsView : IViewFor<FileSettingsViewModel>
    {
        /// <summary>
        /// The callback copies the new model into DataContext; since an equal value raises no
        /// second change, the round trip with the handler below ends there.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(FileSettingsViewModel), typeof(FileSettingsView),
            new PropertyMetadata(null, (d, e) => ((FileSettingsView)d).DataContext = e.NewValue));

        public FileSettingsView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as FileSettingsViewModel;
        }

        public FileSettingsViewModel ViewModel
        {
            get => (FileSettingsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of another type throws InvalidCastException here, while null clears the
            // page's model and DataContext.
            set => ViewModel = (FileSettingsViewModel)value;
        }
    }
}
