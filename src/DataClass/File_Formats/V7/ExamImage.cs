/*
 * Holds an image from the exam file, kept in ImageDump either as a file path or as base64 text,
 * with ImageHash computed from that text. LoadBitmap prefers a bitmap set through SetBitmap, then
 * a file at that path, then decoding the text as base64.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass.File_Formats.V7
{
    public class ExamImage
    {
        private BitmapImage bitmap;

        [JsonProperty(PropertyName = "imageHash")]
        public string ImageHash { get; set; }

        [JsonProperty(PropertyName = "imageName")]
        public string ImageName { get; set; }

        [JsonProperty(PropertyName = "imageID")]
        public int ImageId { get; set; }

        [JsonIgnore]
        public Guid LocalId { get; set; }

        [JsonProperty(PropertyName = "imageDump")]
        public string ImageDump
        {
            get => imageDump;
            // Every assignment recomputes ImageHash from the new text, so a hash set earlier is
            // replaced.
            set
            {
                ImageHash = ImageUtility.ComputeMd5Hex(value);
                imageDump = value;
            }
        }

        public BitmapImage LoadBitmap()
        {
            if (bitmap != null) { return bitmap; }
            else if (System.IO.File.Exists(ImageDump)) { return new BitmapImage(new Uri(ImageDump)); }
            else { return ImageUtility.FromBase64Image(ImageDump); }
        }
        public void SetBitmap(BitmapImage image) { bitmap = image; }
        /// <summary>
        /// Each read builds a new BitmapImage unless one was set with SetBitmap, since LoadBitmap
        /// does not store what it loads.
        /// </summary>
        public object Preview { get => LoadBitmap(); }
        public ExamImage Source { get; set; }
        private string imageDump = "";

        // Finalizer
        ~ExamImage()
        {
            Source = null;
            bitmap = null;
        }
    }
}
