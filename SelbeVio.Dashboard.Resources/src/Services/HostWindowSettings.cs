using System.Windows;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Appearance of a window opened by <see cref="IHostWindowService"/>. It is the window's
    /// DataContext, so the window's properties bind to these. The defaults give an ordinary window
    /// that sizes itself to its content.
    /// </summary>
    public class HostWindowSettings
    {
        public bool ShowTitleBar { get; set; } = true;

        public bool ShowIconOnTitleBar { get; set; } = true;

        public bool ShowCloseButton { get; set; } = true;

        public bool ShowMinButton { get; set; } = true;

        public bool ShowMaxRestoreButton { get; set; } = true;

        public bool UseNoneWindowStyle { get; set; }

        public bool IgnoreTaskbarOnMaximize { get; set; }

        public bool IsWindowDraggable { get; set; } = true;

        public int TitlebarHeight { get; set; } = 30;

        public bool Topmost { get; set; }

        public WindowState WindowState { get; set; } = WindowState.Normal;

        /// <summary>
        /// NaN leaves the size to the content.
        /// </summary>
        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public double MinWidth { get; set; }

        public double MinHeight { get; set; }

        public double MaxWidth { get; set; } = double.PositiveInfinity;

        public double MaxHeight { get; set; } = double.PositiveInfinity;

        public Brush NonActiveBorderBrush { get; set; } = Brushes.Gray;

        public Brush NonActiveGlowBrush { get; set; } = Brushes.Gray;
    }
}
