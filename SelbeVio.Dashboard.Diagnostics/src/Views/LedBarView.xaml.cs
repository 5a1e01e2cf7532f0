/*
 * Shows a tooltip beside the LED button named in a LedSelectedEvent while the mouse is over the
 * bar, and closes it when the mouse leaves. Both subscriptions are made on Loaded and released on
 * Unloaded. They share the tooltip reference captured in the Loaded handler, so the mouse-over
 * subscription can close the tooltip that the message subscription opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Dashboard.Diagnostics.Controls;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public partial class LedBarView : UserControl {
        private IDisposable ledSelectedSubscription;
        private IDisposable mouseOverSubscription;

        public LedBarView() {
            InitializeComponent();
            Loaded += LedBarView_Loaded;
            Unloaded += LedBarView_Unloaded;
        }

        private void LedBarView_Loaded(object sender, RoutedEventArgs e) {
            ToolTip LedToolTip = null;
            LedBarViewModel ledBarViewModel = DataContext as LedBarViewModel;
            DependencyObject uniformGrid = VisualUtility.FindChild(this, "UniformGrid");

            // Loaded can fire again after an Unloaded, so earlier subscriptions are disposed first
            // to avoid duplicate handlers reacting to one event.
            ledSelectedSubscription?.Dispose();
            mouseOverSubscription?.Dispose();
            ledSelectedSubscription = MessageBus.Current.Listen<LedSelectedEvent>().Subscribe(x => {
                // Events that arrive while the pointer is elsewhere are ignored and clear the
                // shared reference, so the mouse-over handler has nothing to close.
                if (!IsMouseOver) {
                    LedToolTip = null;
                    return;
                }
                LedToolTip = FindResource("LedToolTip") as ToolTip;
                // Walks each child of the uniform grid, finds its ledBtn and compares the button's
                // integer Content with the event Id. The first match becomes the placement target.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(uniformGrid); i++) {
                    LedButton ledBtn = VisualUtility.FindChild(VisualTreeHelper.GetChild(uniformGrid, i), "ledBtn") as LedButton;
                    if ((int)ledBtn.Content == x.Id) {
                        LedToolTip.PlacementTarget = ledBtn;
                        LedToolTip.Placement = PlacementMode.Mouse;

                        // Top, Bottom and Bottom_Both all place the tooltip above the button with
                        // a 5-unit upward offset. Right and Left place it beside the button,
                        // offset 5 units outward. Any other alignment keeps the mouse placement
                        // set just above.
                        switch (ledBarViewModel.Alignment) {
                            case LedBarAlignment.Top:
                                LedToolTip.VerticalOffset = -5;
                                LedToolTip.Placement = PlacementMode.Top;
                                break;
                            case LedBarAlignment.Right:
                                LedToolTip.HorizontalOffset = 5;
                                LedToolTip.Placement = PlacementMode.Right;
                                break;
                            case LedBarAlignment.Bottom:
                                LedToolTip.VerticalOffset = -5;
                                LedToolTip.Placement = PlacementMode.Top;
                                break;
                            case LedBarAlignment.Bottom_Both:
                                LedToolTip.VerticalOffset = -5;
                                LedToolTip.Placement = PlacementMode.Top;
                                break;
                            case LedBarAlignment.Left:
                                LedToolTip.HorizontalOffset = -5;
                                LedToolTip.Placement = PlacementMode.Left;
                                break;
                        }

                        break;
                    }
                }

                LedToolTip.IsOpen = true;
            });

            // ensures that the tooltip does not "stick" to the ledbuttons after moving to a child view that dynamically loads it
            mouseOverSubscription = this.WhenAnyValue(x => x.IsMouseOver).Subscribe(x => {
                if (!IsMouseOver && LedToolTip != null) {
                    LedToolTip.IsOpen = false;
                }
            });
        }

        private void LedBarView_Unloaded(object sender, RoutedEventArgs e) {
            ledSelectedSubscription?.Dispose();
            ledSelectedSubscription = null;
            mouseOverSubscription?.Dispose();
            mouseOverSubscription = null;
        }
    }
}
