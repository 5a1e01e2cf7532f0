using System.Windows.Controls;

namespace SelbeVio.Dashboard.Resources.Views
{
    /// <summary>
    /// Message box shown inside the dialog host; its DataContext is the message box view model.
    /// </summary>
    public partial class StandardMessageBoxView : UserControl
    {
        public StandardMessageBoxView()
        {
            InitializeComponent();
        }
    }
}
