/*
 * Holds one stored image whose content in ImageDump is either a file path or Base64 text, and
 * produces a bitmap from it on demand. Setting ImageDump recomputes Hash from the new value, so
 * the two change together, including when the JSON loader sets the property.
 */
using System.Windows.Media.Imaging;
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V6
{
    
    public class ImageExhibit
    {
        [JsonProperty(PropertyName = "imageHash")]
        public string Hash { get; set; }

        [JsonProperty(PropertyName = "imageName")]
        public string FileName { get; set; }
        [JsonProperty(PropertyName = "imageID")]
        public int ImageId { get; set; }

        [JsonIgnore]
        public Guid Key { get; set; }


        string imageDump = "";

        [JsonProperty(PropertyName = "imageDump")]
        public string ImageDump
        {
            get
            {
                return imageDump;
            }
            set
            {
                Hash = ImageUtility.ComputeMd5Hex(value);
                imageDump = value;
            }
        }
        BitmapImage cachedImage;
        public BitmapImage LoadImage()
        {
            // A bitmap passed to CacheImage takes priority over ImageDump. Otherwise an existing
            // file path is loaded from disk and any other text is decoded as Base64. Neither
            // result is cached, so each read of Image builds a new bitmap.
            if (null != cachedImage) return cachedImage;
            else if (System.IO.File.Exists(ImageDump)) return new BitmapImage(new Uri(ImageDump));
            else return ImageUtility.FromBase64Image(ImageDump);
        }
        /// <summary>
        /// This method helps to reduce freezes in a user generated file
        /// </summary>
        public void CacheImage(BitmapImage image) => cachedImage = image;

        public object Image
        {
            get => LoadImage();
        }
        public ImageExhibit Parent { get; set; }

        public ImageExhibit() { }

        ~ImageExhibit()
        {
            Parent = null;
            cachedImage = null;
        }
    }
}
