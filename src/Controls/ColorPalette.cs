using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Text colour choice of the main window's toolbar: a list of colour swatches whose chosen
    /// brush is SelectedBrush.
    /// </summary>
    public class ColorPalette : ComboBox
    {
        public ColorPalette()
        {
            ItemsSource = new[] { Brushes.Black, Brushes.Red, Brushes.Green, Brushes.Blue, Brushes.Orange, Brushes.Gray };
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(Shape.WidthProperty, 24d);
            swatch.SetValue(Shape.HeightProperty, 12d);
            swatch.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding());
            ItemTemplate = new DataTemplate { VisualTree = swatch };
            SelectedIndex = 0;
        }

        public Brush SelectedBrush => SelectedItem as Brush;
    }
}
