// Stand-in for ReactiveUI.WPF's ViewModelViewHost (ReactiveUI.WPF is not served here).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    /// <summary>
    /// Shows the view that ReactiveUI's view locator finds for ViewModel and ViewContract, with
    /// the view's ViewModel set, or DefaultContent while ViewModel is null. The view is looked up
    /// once the host is loaded, and again when ViewModel or ViewContract change.
    /// </summary>
    public class ViewModelViewHost : ContentControl, IViewFor
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty ViewContractProperty = DependencyProperty.Register(
            nameof(ViewContract), typeof(string), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty DefaultContentProperty = DependencyProperty.Register(
            nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        private bool resolved;
        private object resolvedViewModel;
        private string resolvedContract;

        public ViewModelViewHost()
        {
            Loaded += (sender, e) => ResolveView();
        }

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
            var host = (ViewModelViewHost)d;
            if (e.Property == DefaultContentProperty)
            {
                host.resolved = false;
            }

            if (host.IsLoaded)
            {
                host.ResolveView();
            }
        }

        private void ResolveView()
        {
            var viewModel = ViewModel;
            var contract = ViewContract;
            if (resolved && ReferenceEquals(viewModel, resolvedViewModel) && contract == resolvedContract)
            {
                return;
            }

            if (viewModel == null)
            {
                Content = DefaultContent;
            }
            else
            {
                // The view is always looked up through ViewLocator.Current, whereas ReactiveUI's
                // ViewModelViewHost has a ViewLocator property that lets a caller choose the
                // locator.
                var view = ViewLocator.Current.ResolveView(viewModel, contract)
                           ?? throw new InvalidOperationException($"Couldn't find a view for '{viewModel.GetType().FullName}'.");

                view.ViewModel = viewModel;
                Content = view;
            }

            resolved = true;
            resolvedViewModel = viewModel;
            resolvedContract = contract;
        }
    }
}
