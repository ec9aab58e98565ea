using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// Saving, scaling and copying of the pictures shown in the editors.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Copies the pixels into a new 96 DPI bitmap, so the picture shows at its pixel size.
        /// </summary>
        public static BitmapImage CloneBitmapImage(BitmapImage source)
        {
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            BitmapSource copy = BitmapSource.Create(source.PixelWidth, source.PixelHeight, 96, 96, source.Format, source.Palette, pixels, stride);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(copy));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return ImageUtility.FromBase64Image(Convert.ToBase64String(stream.ToArray()));
            }
        }

        public static void SaveAsPng(Image image, string fileName)
        {
            Save(new PngBitmapEncoder(), image, fileName);
        }

        public static void SaveAsJpeg(Image image, string fileName)
        {
            Save(new JpegBitmapEncoder(), image, fileName);
        }

        private static void Save(BitmapEncoder encoder, Image image, string fileName)
        {
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)image.Source));
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Sizes the image control to its picture's size times the factors.
        /// </summary>
        public static void ScaleImageControl(Image image, double scaleX, double scaleY)
        {
            if (image?.Source == null) return;
            image.Width = image.Source.Width * scaleX;
            image.Height = image.Source.Height * scaleY;
        }
    }
}
