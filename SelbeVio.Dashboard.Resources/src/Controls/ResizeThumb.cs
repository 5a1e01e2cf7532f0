/*
 * A Thumb that resizes the control in its DataContext, which is expected to sit on a Canvas, by
 * dragging one or two of its edges. The thumb's own VerticalAlignment (Top or Bottom) and
 * HorizontalAlignment (Left or Right) choose the edges, so a corner thumb changes both dimensions
 * while other alignments leave that axis alone. Shrinking stops at MinHeight or MinWidth, and
 * moving the top or left edge also shifts the Canvas position so the opposite edge stays put.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SelbeVio.Dashboard.Resources.Controls {
    public class ResizeThumb : Thumb {
        public ResizeThumb() {
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e) {
            Control designerItem = this.DataContext as Control;

            if (designerItem != null) {
                double deltaVertical, deltaHorizontal, deltaChange;
                switch (VerticalAlignment) {
                    case VerticalAlignment.Bottom:
                        // Dragging the bottom edge down gives a negative amount to subtract, which
                        // means growth; the cap ActualHeight - MinHeight stops shrinking at
                        // MinHeight.
                        deltaVertical = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        if (deltaVertical < designerItem.Height) {
                            designerItem.Height -= deltaVertical;
                        } else {
                            designerItem.Height = 0;
                        }
                        break;
                    case VerticalAlignment.Top:
                        deltaVertical = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        // Dragging the top edge up: the top moves by the delta, the shift actually
                        // applied is read back from Canvas, and the height grows by that amount.
                        if (deltaVertical < 0) {
                            deltaChange = Canvas.GetTop(designerItem);
                            Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + deltaVertical);
                            deltaVertical = Canvas.GetTop(designerItem) - deltaChange;
                            designerItem.Height -= deltaVertical;
                        } else {
                            // With Height and ActualHeight 100, MinHeight 20 and a 120 downward
                            // drag, the delta is capped at 80, Height becomes 20 and Top moves
                            // down by the 80 actually removed, so the bottom edge stays where it
                            // was.
                            deltaChange = designerItem.Height;
                            if (deltaVertical < designerItem.Height) {
                                designerItem.Height -= deltaVertical;
                            } else {
                                designerItem.Height = 0;
                            }
                            deltaVertical = deltaChange - designerItem.Height;
                            Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + deltaVertical);
                        }
                        break;
                    default:
                        break;
                }

                switch (HorizontalAlignment) {
                    case HorizontalAlignment.Left:
                        // The left edge mirrors the top edge, using Canvas.Left and Width.
                        deltaHorizontal = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        if (deltaHorizontal < 0) {
                            deltaChange = Canvas.GetLeft(designerItem);
                            Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + deltaHorizontal);
                            deltaHorizontal = Canvas.GetLeft(designerItem) - deltaChange;
                            designerItem.Width -= deltaHorizontal;
                        } else {
                            deltaChange = designerItem.Width;
                            if (deltaHorizontal < designerItem.Width) {
                                designerItem.Width -= deltaHorizontal;
                            } else {
                                designerItem.Width = 0;
                            }
                            deltaHorizontal = deltaChange - designerItem.Width;
                            Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + deltaHorizontal);
                        }
                        break;
                    case HorizontalAlignment.Right:
                        // The right edge mirrors the bottom edge.
                        deltaHorizontal = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        if (deltaHorizontal < designerItem.Width) {
                            designerItem.Width -= deltaHorizontal;
                        } else {
                            designerItem.Width = 0;
                        }
                        break;
                    default:
                        break;
                }
            }
            // The drag is marked handled even when the DataContext is not a Control.
            e.Handled = true;
        }
    }
}
