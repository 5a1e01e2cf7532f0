// Stand-in for ReactiveUI.WPF's ViewModelViewHost (ReactiveUI.WPF is not served here).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    /// <summary>
    /// Shows the view that ReactiveUI's view locator finds for ViewModel (and ViewContract),
    /// with the view's ViewModel set; DefaultContent while ViewModel is null.
    /// </summary>
    public class ViewModelViewHost : ContentControl, IViewFor
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty ViewContractProperty = DependencyProperty.Register(
            nameof(ViewContract), typeof(string), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty DefaultContentProperty = DependencyProperty.Register(
            nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public string ViewContract
        {
            get => (string)GetValue(ViewContractProperty);
            set => SetValue(ViewContractProperty, value);
        }

        public object DefaultContent
        {
            get => GetValue(DefaultContentProperty);
            set => SetValue(DefaultContentProperty, value);
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewModelViewHost)d).ResolveView();
        }

        private void ResolveView()
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                Content = DefaultContent;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel, ViewContract)
                       ?? throw new InvalidOperationException($"Couldn't find a view for '{viewModel.GetType().FullName}'.");

            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
