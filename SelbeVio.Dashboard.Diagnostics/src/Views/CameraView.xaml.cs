/*
 * Moves a templated camera part between visual states as Status changes and passes left clicks to
 * the view model. Status binds two-way by default. Its change callback finds PART_Camera in the
 * applied template and calls GoToState, using the new value's text as the state name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    [TemplatePart(Name = CAMERA, Type = typeof(Control))]
    public partial class CameraView : UserControl {
        #region Templates

        private const string CAMERA = "PART_Camera";

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register
            (nameof(Status), typeof(CameraState), typeof(CameraView), new FrameworkPropertyMetadata(
                default(CameraState), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, StatusChanged));

        public CameraState Status {
            get => (CameraState)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        /// <summary>
        /// If the template has no PART_Camera control, the change is silently not shown.
        /// </summary>
        private static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            CameraView v = (CameraView)d;
            Control sensor = v.Template.FindName(CAMERA, v) as Control;
            if (sensor != null)
                VisualStateManager.GoToState(sensor, $"{e.NewValue}", true);
        }

        #endregion Templates

        public CameraView() {
            InitializeComponent();
        }

        /// <summary>
        /// Clicks are ignored when the DataContext is not a CameraViewModel or its SensorState is
        /// None.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (DataContext is CameraViewModel vm && vm.SensorState != CameraState.None)
                vm.SelectCamera.Execute();
        }
    }
}
