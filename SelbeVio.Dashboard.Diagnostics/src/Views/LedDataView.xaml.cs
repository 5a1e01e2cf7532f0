/*
 * Makes the view focusable and gives it keyboard focus whenever it becomes visible, so keyboard
 * input reaches it as soon as it is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public partial class LedDataView : UserControl {
        public LedDataView() {
            InitializeComponent();
            IsVisibleChanged += MyControl_IsVisibleChanged;
        }

        private void MyControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue == true) {
                Focusable = true;
                Keyboard.Focus(this);
            }
        }
    }
}
