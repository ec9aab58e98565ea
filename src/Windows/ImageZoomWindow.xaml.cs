/*
 * Shows an image that is scaled by a slider and, when OK is pressed, stores the slider value in
 * SelectedZoom for the caller to read after the window closes. Cancel and Escape close the window
 * without changing SelectedZoom, which starts at 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ExamCreator.Windows
{
    public partial class ImageZoomWindow : Window
    {
        public double SelectedZoom = 1;

        public ImageZoomWindow()
        {
            InitializeComponent();
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ZoomTransform.ScaleX = e.NewValue;
            ZoomTransform.ScaleY = e.NewValue;
            // The minimum size follows the scaled image, so an image 200 pixels wide at zoom 1.5
            // needs 300.
            ImageCanvas.MinWidth = SourceImage.ActualWidth * e.NewValue;
            ImageCanvas.MinHeight = SourceImage.ActualHeight * e.NewValue;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value = 1;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedZoom = ZoomSlider.Value;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }
    }
}
