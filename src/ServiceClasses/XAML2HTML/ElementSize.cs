/*
 * Holds a single width value, set through the constructor and writable afterwards.
 */
using ExamCreator.ServiceClasses.PDF_Parsers;
using HtmlAgilityPack;
using ExamCreator.DataClass;
using System.Windows;
using System.Windows.Threading;

namespace ExamCreator.ServiceClasses.XAML2HTML
{
    class ElementSize
    {
        public double Width { get; set; }
        public ElementSize(double dWidth)
        {
            Width = dWidth;
        }
    }
}
