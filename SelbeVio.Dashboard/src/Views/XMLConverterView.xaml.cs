/*
 * Binds the XML converter page to an XMLConverterViewModel, setting DataContext from ViewModel and
 * ViewModel from DataContext.
 */
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.ViewModels;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The view of XMLConverterViewModel. DataContext follows ViewModel, and a XMLConverterViewModel set as DataContext (by a
    /// data template) becomes the ViewModel.
    /// </summary>
    public partial class XMLConverterView : IViewFor<XMLConverterViewModel>
    {
        /// <summary>
        /// Null is the default, so the page has no model until ViewModel or DataContext is given
        /// one.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(XMLConverterViewModel), typeof(XMLConverterView),
            new PropertyMetadata(null, (d, e) => ((XMLConverterView)d).DataContext = e.NewValue));

        public XMLConverterView()
        {
            InitializeComponent();
            // Setting ViewModel back to the model already in DataContext changes nothing, so the
            // handler and callback do not loop.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as XMLConverterViewModel;
        }

        public XMLConverterViewModel ViewModel
        {
            get => (XMLConverterViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (XMLConverterViewModel)value;
        }
    }
}
