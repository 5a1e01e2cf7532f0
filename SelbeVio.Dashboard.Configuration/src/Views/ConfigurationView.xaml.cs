using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using SelbeVio.Dashboard.Configuration.ViewModels;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// The Configuration tab: the list of settings pages the device supports, the selected page
    /// and the load, apply, reset and view mode commands. Each page is drawn by the data template
    /// for its view model type.
    /// </summary>
    public partial class ConfigurationView : UserControl, IViewFor<ConfigurationViewModel>, IDisposable
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ConfigurationViewModel), typeof(ConfigurationView),
            new PropertyMetadata(null, (d, e) => ((ConfigurationView)d).DataContext = e.NewValue));

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        public ConfigurationView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, and a ConfigurationViewModel set as DataContext (by
            // the shell's data template) becomes the ViewModel.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as ConfigurationViewModel;
        }

        public ConfigurationViewModel ViewModel
        {
            get => (ConfigurationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ConfigurationViewModel)value; }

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

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
