using System.Windows;
using System.Windows.Controls;
using SelbeVio.Dashboard.Configuration.ViewModels;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// A settings page. ConfigurationView shows it through the data template for its view model,
    /// so its DataContext is the page view model. The preview canvas reports its size to
    /// CanvasRect, from which the view model lays out the preview rectangles.
    /// </summary>
    public partial class TransformationsView : UserControl
    {
        public TransformationsView()
        {
            InitializeComponent();

            PreviewCanvas.SizeChanged += OnPreviewCanvasSizeChanged;
        }

        private void OnPreviewCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext is TransformationsViewModel viewModel)
            {
                viewModel.CanvasRect.Width = e.NewSize.Width;
                viewModel.CanvasRect.Height = e.NewSize.Height;
            }
        }
    }
}
