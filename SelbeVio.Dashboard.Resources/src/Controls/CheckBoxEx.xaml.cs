/*
 * A WPF user control that exposes a checked state and two text values as bindable dependency
 * properties, with its own default alignment and padding.
 */
using System.Windows;
using System.Windows.Controls;


namespace SelbeVio.Dashboard.Resources.Controls
{
    public partial class CheckBoxEx : UserControl
    {
        /// <summary>
        /// Registered with plain PropertyMetadata, so a binding on IsChecked is one-way unless it
        /// asks for TwoWay; starts unchecked.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckBoxEx), new PropertyMetadata(false));
        public static readonly DependencyProperty MajorTextProperty = DependencyProperty.Register("MajorText", typeof(string), typeof(CheckBoxEx), new PropertyMetadata(null));
        public static readonly DependencyProperty MinorTextProperty = DependencyProperty.Register("MinorText", typeof(string), typeof(CheckBoxEx), new PropertyMetadata(null));

        /// <summary>
        /// Overrides the inherited defaults for this type only: Left instead of Stretch, and
        /// padding of 5 on every side instead of zero.
        /// </summary>
        static CheckBoxEx()
        {
            HorizontalAlignmentProperty.OverrideMetadata(typeof(CheckBoxEx), new FrameworkPropertyMetadata(HorizontalAlignment.Left));
            PaddingProperty.OverrideMetadata(typeof(CheckBoxEx), new FrameworkPropertyMetadata(new Thickness(5.0)));
        }

        public CheckBoxEx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and XAML set the dependency property directly, bypassing this setter, so extra
        /// logic placed here would not always run.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string MajorText
        {
            get { return (string)GetValue(MajorTextProperty); }
            set { SetValue(MajorTextProperty, value); }
        }

        public string MinorText
        {
            get { return (string)GetValue(MinorTextProperty); }
            set { SetValue(MinorTextProperty, value); }
        }
    }
}
