/*
 * Plain record that pairs a Guid identifier with a text label and a bitmap thumbnail.
 */
using System;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass
{
    public class ImageItem
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
        public BitmapImage Thumbnail { get; set; }
    }
}
