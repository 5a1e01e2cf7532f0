/*
 * Displays a sensor bar whose visual state follows the Status property and whose tooltip toggles
 * on click. OnApplyTemplate caches the PART_SensorBar control and the SensorBarToolTip resource.
 * The mouse handlers use both, so they depend on the template having been applied first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    [TemplatePart(Name = SENSORBAR, Type = typeof(Control))]
    public partial class SensorBarView : UserControl {
        #region Templates

        private const string SENSORBAR = "PART_SensorBar";
        private const string SENSORBARTOOLTIP = "SensorBarToolTip";

        private Control sensorBar;
        private ToolTip sensorBarToolTip;

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register
            (nameof(Status), typeof(SensorBarStatus), typeof(SensorBarView), new FrameworkPropertyMetadata(
                default(SensorBarStatus), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, StatusChanged));

        public SensorBarStatus Status {
            get => (SensorBarStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        /// <summary>
        /// Moves PART_SensorBar to the visual state named by the status value's text. If the part
        /// is not found, the change is not shown.
        /// </summary>
        private static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            SensorBarView sensorBar = (SensorBarView)d;
            Control sensor = sensorBar.Template.FindName(SENSORBAR, sensorBar) as Control;
            if (sensor != null)
                VisualStateManager.GoToState(sensor, $"{e.NewValue}", true);
        }

        #endregion Templates

        public SensorBarView() {
            InitializeComponent();
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            sensorBar = Template.FindName(SENSORBAR, this) as Control;
            // Applying the part's own template right away makes its visual states available before
            // the first status change.
            sensorBar.ApplyTemplate();
            sensorBarToolTip = FindResource(SENSORBARTOOLTIP) as ToolTip;
        }

        private void PART_SensorBar_MouseDown(object sender, MouseButtonEventArgs e) {
            // The placement target is set once, on the first click. Each click then flips IsOpen,
            // and leaving the bar closes the tooltip.
            if (sensorBarToolTip.PlacementTarget == null)
                sensorBarToolTip.PlacementTarget = sensorBar;
            sensorBarToolTip.IsOpen = sensorBarToolTip.IsOpen ? false : true;
        }

        private void PART_SensorBar_MouseLeave(object sender, MouseEventArgs e) {
            sensorBarToolTip.IsOpen = false;
        }
    }
}
