// Stand-in for the MahApps.Metro library: only the members this program uses.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain Window that takes the title bar and button settings the host windows bind
    /// (HostWindowSettings) and maps them onto the system window: no title bar (and no buttons)
    /// gives a borderless window, the min/max buttons map to ResizeMode, a borderless window is
    /// dragged by its top TitlebarHeight pixels while IsWindowDraggable, and NonActiveBorderBrush
    /// is the border while the window is not active.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowTitleBarProperty = Register(nameof(ShowTitleBar), true);
        /// <summary>
        /// Nothing here reads ShowIconOnTitleBar, so the system title bar keeps its icon whatever
        /// the value. In MahApps, this setting shows or hides the icon on the title bar the window
        /// draws itself.
        /// </summary>
        public static readonly DependencyProperty ShowIconOnTitleBarProperty = Register(nameof(ShowIconOnTitleBar), true);
        public static readonly DependencyProperty ShowCloseButtonProperty = Register(nameof(ShowCloseButton), true);
        public static readonly DependencyProperty ShowMinButtonProperty = Register(nameof(ShowMinButton), true);
        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = Register(nameof(ShowMaxRestoreButton), true);
        public static readonly DependencyProperty UseNoneWindowStyleProperty = Register(nameof(UseNoneWindowStyle), false);
        public static readonly DependencyProperty IgnoreTaskbarOnMaximizeProperty = Register(nameof(IgnoreTaskbarOnMaximize), false);
        public static readonly DependencyProperty IsWindowDraggableProperty = Register(nameof(IsWindowDraggable), true);

        public static readonly DependencyProperty TitlebarHeightProperty = DependencyProperty.Register(
            nameof(TitlebarHeight), typeof(int), typeof(MetroWindow), new PropertyMetadata(30));

        public static readonly DependencyProperty NonActiveBorderBrushProperty = DependencyProperty.Register(
            nameof(NonActiveBorderBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, (d, e) => ((MetroWindow)d).UpdateBorder()));

        public static readonly DependencyProperty NonActiveGlowBrushProperty = DependencyProperty.Register(
            nameof(NonActiveGlowBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null));

        private Brush activeBorderBrush;
        private bool borderSaved;

        public MetroWindow()
        {
            Activated += (sender, e) => UpdateBorder();
            Deactivated += (sender, e) => UpdateBorder();
        }

        public bool ShowTitleBar { get => (bool)GetValue(ShowTitleBarProperty); set => SetValue(ShowTitleBarProperty, value); }

        public bool ShowIconOnTitleBar { get => (bool)GetValue(ShowIconOnTitleBarProperty); set => SetValue(ShowIconOnTitleBarProperty, value); }

        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }

        public bool ShowMinButton { get => (bool)GetValue(ShowMinButtonProperty); set => SetValue(ShowMinButtonProperty, value); }

        public bool ShowMaxRestoreButton { get => (bool)GetValue(ShowMaxRestoreButtonProperty); set => SetValue(ShowMaxRestoreButtonProperty, value); }

        public bool UseNoneWindowStyle { get => (bool)GetValue(UseNoneWindowStyleProperty); set => SetValue(UseNoneWindowStyleProperty, value); }

        /// <summary>Kept for the bindings; the system decides how a maximized plain window meets the taskbar.</summary>
        public bool IgnoreTaskbarOnMaximize { get => (bool)GetValue(IgnoreTaskbarOnMaximizeProperty); set => SetValue(IgnoreTaskbarOnMaximizeProperty, value); }

        public bool IsWindowDraggable { get => (bool)GetValue(IsWindowDraggableProperty); set => SetValue(IsWindowDraggableProperty, value); }

        public int TitlebarHeight { get => (int)GetValue(TitlebarHeightProperty); set => SetValue(TitlebarHeightProperty, value); }

        public Brush NonActiveBorderBrush { get => (Brush)GetValue(NonActiveBorderBrushProperty); set => SetValue(NonActiveBorderBrushProperty, value); }

        /// <summary>Kept for the bindings; a plain window has no glow.</summary>
        public Brush NonActiveGlowBrush { get => (Brush)GetValue(NonActiveGlowBrushProperty); set => SetValue(NonActiveGlowBrushProperty, value); }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (!e.Handled && IsWindowDraggable && WindowStyle == WindowStyle.None
                && e.GetPosition(this).Y < TitlebarHeight && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private static DependencyProperty Register(string name, bool defaultValue)
        {
            return DependencyProperty.Register(name, typeof(bool), typeof(MetroWindow),
                new PropertyMetadata(defaultValue, (d, e) => ((MetroWindow)d).UpdateChrome()));
        }

        /// <summary>
        /// The flags become the system WindowStyle and ResizeMode, and any change to one of them
        /// overwrites values set on those directly. For example, ShowMaxRestoreButton false with
        /// ShowMinButton true gives CanMinimize, and with both false gives NoResize, so the window
        /// cannot be resized at all. In MahApps, hiding buttons leaves ResizeMode as set.
        /// </summary>
        private void UpdateChrome()
        {
            bool anyButton = ShowCloseButton || ShowMinButton || ShowMaxRestoreButton;
            WindowStyle = UseNoneWindowStyle || (!ShowTitleBar && !anyButton) ? WindowStyle.None : WindowStyle.SingleBorderWindow;

            if (ShowMaxRestoreButton)
            {
                ResizeMode = ResizeMode.CanResize;
            }
            else
            {
                ResizeMode = ShowMinButton ? ResizeMode.CanMinimize : ResizeMode.NoResize;
            }
        }

        private void UpdateBorder()
        {
            if (!IsActive && NonActiveBorderBrush != null)
            {
                if (!borderSaved)
                {
                    activeBorderBrush = BorderBrush;
                    borderSaved = true;
                }

                SetCurrentValue(BorderBrushProperty, NonActiveBorderBrush);
            }
            else if (borderSaved)
            {
                SetCurrentValue(BorderBrushProperty, activeBorderBrush);
                borderSaved = false;
            }
        }
    }
}
