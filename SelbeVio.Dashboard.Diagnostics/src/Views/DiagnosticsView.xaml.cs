/*
 * Takes keyboard focus each time the view becomes visible, so key input reaches it without a
 * click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public partial class DiagnosticsView : UserControl {
        public DiagnosticsView() {
            InitializeComponent();
            IsVisibleChanged += MyControl_IsVisibleChanged;
        }

        /// <summary>
        /// Focusable must be true before Keyboard.Focus, which otherwise leaves focus where it was.
        /// </summary>
        private void MyControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue == true) {
                Focusable = true;
                Keyboard.Focus(this);
            }
        }
    } // class: DiagnosticsView
} // namespace: SelbeVio.Dashboard.Diagnostics.Views
