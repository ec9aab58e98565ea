/*
 * Lets the user drag a control across a Canvas. The thumb's DataContext is the control being
 * moved. Each drag step adds its horizontal and vertical change to the control's Canvas Left and
 * Top. When the drag ends, a ResizableArea context is told through moved().
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ExamCreator.Controls.Areas_Parts
{
    public class AreaVisual : Thumb
    {
        public AreaVisual()
        {
            DragDelta += new DragDeltaEventHandler(DragMoveThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(DragMoveThumb_DragCompleted);
        }

        private void DragMoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Only a ResizableArea context is told the move ended; other controls are moved
            // without notice.
            ResizableArea completeControl = this.DataContext as ResizableArea;
            if (completeControl != null)
            {
                completeControl.moved();
            }
        }

        private void DragMoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Control control = this.DataContext as Control;

            if (control != null)
            {
                double left = Canvas.GetLeft(control);
                double top = Canvas.GetTop(control);
                Canvas.SetLeft(control, left + e.HorizontalChange);
                Canvas.SetTop(control, top + e.VerticalChange);
            }
        }
    }
}
