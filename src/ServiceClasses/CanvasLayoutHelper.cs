/*
 * Computes alignment reference points for a group of areas placed on a Canvas: the smallest
 * Canvas.Left, the smallest Canvas.Top, and the midpoint of the group's combined bounding box on
 * each axis. Each method makes one pass over the list and keeps running extremes.
 */
using ExamCreator.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.ServiceClasses
{
    public class CanvasLayoutHelper
    {
        /// <summary>
        /// An empty list returns PositiveInfinity. An element whose Canvas.Left is unset reads as
        /// NaN, which fails the comparison and is skipped.
        /// </summary>
        public static double GetMinLeft(List<ResizableArea> elements)
        {
            double left = Double.PositiveInfinity;
            foreach (ResizableArea el in elements)
            {
                double l = Canvas.GetLeft(el);
                if(l < left) left = l;
            }

            return left;
        }    
        
        public static double GetMinTop(List<ResizableArea> elements)
        {
            double top = Double.PositiveInfinity;
            foreach (ResizableArea el in elements)
            {
                double t = Canvas.GetTop(el);
                if(t < top) top = t; 
            }

            return top;
        }
        
        /// <summary>
        /// Returns the center of the union of the element extents. For example, tops 10 and 50 with
        /// heights 20 and 30 give top 10, bottom 80 and result 45. It reads ActualHeight, which
        /// stays 0 until layout has run.
        /// </summary>
        public static double GetVerticalCenter(List<ResizableArea> elements)
        {
            double top = Double.PositiveInfinity;
            double bottom = Double.NegativeInfinity;

            foreach (ResizableArea el in elements)
            {
                double t = Canvas.GetTop(el);
                double h = el.ActualHeight;
                if(t < top) top = t;
                if (h + t > bottom) bottom = h + t;
            }

            return top + (bottom-top)/2;
        }
        
        /// <summary>
        /// Horizontal counterpart of GetVerticalCenter, using Canvas.Left and ActualWidth. An empty
        /// list gives infinity minus infinity, which is NaN.
        /// </summary>
        internal static double GetHorizontalCenter(List<ResizableArea> elements)
        {
            double left = Double.PositiveInfinity;
            double right = Double.NegativeInfinity;

            foreach (ResizableArea el in elements)
            {
                double l = Canvas.GetLeft(el);
                double w = el.ActualWidth;
                if(l < left) left = l;
                if (w + l > right) right = w + l;
            }

            return left + (right-left)/2;
        }
    }
}
