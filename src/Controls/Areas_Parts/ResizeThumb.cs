/*
 * Resizes the control held in the thumb's DataContext on a Canvas, and the thumb's own vertical
 * and horizontal alignment picks which edge it moves. Top and Left handles shift the Canvas
 * position by the same amount they shrink the size, so the opposite edge stays in place. Bottom
 * and Right handles change only the size. Each shrink is clamped so the size does not go below
 * MinHeight or MinWidth, and when the drag ends a ResizableArea context is told through resized().
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ExamCreator.Controls.Areas_Parts
{
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(ResizeThumb_DragCompleted);

        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {

            ResizableArea completeControl = this.DataContext as ResizableArea;
            if (completeControl != null)
            {
                completeControl.resized();
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Control designerItem = this.DataContext as Control;

            if (designerItem != null)
            {
                double deltaVertical, deltaHorizontal;

                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        // Example: with ActualHeight 100 and MinHeight 20, a drag down of 90 gives
                        // min(90, 80) = 80, so Top grows by 80 and Height drops to 20. Dragging up
                        // gives a negative delta, which grows the height and moves Top up.
                        deltaVertical = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + deltaVertical);
                        designerItem.Height -= deltaVertical;
                        break;
                    case VerticalAlignment.Bottom:
                        // The sign is flipped so that dragging the bottom edge down grows the
                        // height: a change of 10 gives -10, and Height -= -10 adds 10.
                        deltaVertical = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        designerItem.Height -= deltaVertical;
                        break;
                    // Any other vertical alignment leaves the height unchanged, so a side handle
                    // resizes along one axis only.
                    default:
                        break;
                }

                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        deltaHorizontal = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + deltaHorizontal);
                        designerItem.Width -= deltaHorizontal;
                        break;
                    case HorizontalAlignment.Right:
                        deltaHorizontal = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        designerItem.Width -= deltaHorizontal;
                        break;
                    default:
                        break;
                }
            }
            e.Handled = true;
        }
    }
}
