using System.Windows;
using System.Windows.Media;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// Character formatting of an imported run, carried as JSON between import steps.
    /// </summary>
    public class TextStyle
    {
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public double Size { get; set; } = 12;

        public FontFamily FontFamily { get; set; }

        public Color Color { get; set; } = Colors.Black;
    }
}
