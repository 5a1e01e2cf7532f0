/*
 * Code-behind for a user control that shows a ConfigurationTestViewModel, keeping ViewModel and
 * DataContext in step both ways. The property callback copies each new ViewModel into DataContext,
 * and the DataContextChanged handler copies a new DataContext back into ViewModel. Each round
 * settles after one pass, because WPF raises neither notice when the value set equals the one
 * already held.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using SelbeVio.Dashboard.Test.ViewModels;

namespace SelbeVio.Dashboard.Test.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationTestView.xaml
    /// </summary>
    public partial class ConfigurationTestView : UserControl, IViewFor<ConfigurationTestViewModel>, IDisposable
    {
        /// <summary>
        /// A DataContext of another type makes ViewModel null through the handler's as-cast, and
        /// this callback then sets DataContext to null as well.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ConfigurationTestViewModel), typeof(ConfigurationTestView),
            new PropertyMetadata(null, (d, e) => ((ConfigurationTestView)d).DataContext = e.NewValue));

        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public ConfigurationTestView()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so the XAML bindings resolve against it, and a
            // ConfigurationTestViewModel set as DataContext (by TestView's data template) becomes the ViewModel.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as ConfigurationTestViewModel;
        }

        public ConfigurationTestViewModel ViewModel
        {
            get => (ConfigurationTestViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // An object of the wrong type throws InvalidCastException here, whereas the same
            // object arriving through DataContext becomes null.
            set => ViewModel = (ConfigurationTestViewModel)value;
        }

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
            GC.SuppressFinalize(this);
        }
    }
}
