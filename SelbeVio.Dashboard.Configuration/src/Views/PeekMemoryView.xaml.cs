using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelbeVio.Dashboard.Configuration.Views
{
    /// <summary>
    /// A settings page. ConfigurationView shows it through the data template for its view model,
    /// so its DataContext is the page view model.
    /// </summary>
    public partial class PeekMemoryView : UserControl
    {
        public PeekMemoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page reads this text as hex bytes (HexStringHelper.GetHex), so only hex digits and
        /// spaces can be typed into it.
        /// </summary>
        private void OnHexTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(c => Uri.IsHexDigit(c) || c == ' ');
        }
    }
}
