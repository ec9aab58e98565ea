using ExamCreator.ServiceClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// Класс для сериализации картинок в файлы проектов 8 версии
    /// </summary>
    public class ImageRegistry
    {
        /// <summary>
        /// Stores the picture once per content hash and returns its id; the same image always
        /// yields the id first stored.
        /// </summary>
        public static Guid SavePicture(BitmapImage bm)
        {
            string har = ImageUtility.ComputeImageHash(bm);
            // When the image hash is empty, an MD5 of the PNG base64 text is used as the key
            // instead.
            if (string.IsNullOrEmpty(har))
            {
                var buff = ImageUtility.ToBase64Png(bm);
                har = ImageUtility.ComputeMd5Hex(buff);
            }
            var test = l_im.FirstOrDefault(x => x.Label == har);
            if (test != null) return test.Id;
            else
            {
                ImageItem img = new ImageItem() { Thumbnail = bm, Label = har, Id = Guid.NewGuid() };
                l_im.Add(img);
                return img.Id;
            }
        }

        /// <summary>
        /// Reads the whole file into memory first, so the file is not held open.
        /// </summary>
        public static Guid SavePicture(string localPath)
        {
            System.Windows.Media.Imaging.BitmapImage bmi = new System.Windows.Media.Imaging.BitmapImage();
            byte[] buffer = System.IO.File.ReadAllBytes(localPath);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer))
            {
                bmi.BeginInit();
                bmi.StreamSource = stream;
                bmi.EndInit();

                // Pictures whose DPI rounds to anything but 96 are cloned before they are stored.
                if (!(Math.Round(bmi.DpiX, 0) == 96.0))
                    bmi = ImageHelper.CloneBitmapImage(bmi);

                // Frozen bitmaps can be shared across threads and no longer change.
                if (bmi.CanFreeze)
                {
                    bmi.Freeze();
                }

                return SavePicture(bmi);
            }
        }

        /// <summary>
        /// Adds without checking the hash, so keys and ids can repeat; the given id is used as is,
        /// even Guid.Empty.
        /// </summary>
        public static Guid SavePicture(BitmapImage bm, Guid guid)
        {
            string har = ImageUtility.ComputeImageHash(bm);
            if (string.IsNullOrEmpty(har))
            {
                var buff = ImageUtility.ToBase64Png(bm);
                har = ImageUtility.ComputeMd5Hex(buff);
            }
            ImageItem img = new ImageItem() { Thumbnail = bm, Label = har, Id = guid };
            l_im.Add(img);
            return img.Id;
        }

        /// <summary>
        /// Loads from base64; an existing picture with the same hash keeps its own id and the given
        /// id is dropped.
        /// </summary>
        public static Guid SavePicture(string base64, Guid guid)
        {
            System.Windows.Media.Imaging.BitmapImage bm = ImageUtility.FromBase64Image(base64);

            string har = ImageUtility.ComputeImageHash(bm);
            var test = l_im.FirstOrDefault(x => x.Label == har);
            if (test != null) return test.Id;
            else
            {
                // An empty id is replaced by a new one.
                if (Guid.Empty == guid)
                    guid = Guid.NewGuid();
                ImageItem img = new ImageItem() { Thumbnail = bm, Label = har, Id = guid };
                l_im.Add(img);
                return img.Id;
            }
        }

        internal static System.Windows.Media.Imaging.BitmapImage GetPictureFromList(Guid guid)
        {
            var test = l_im.FirstOrDefault(x => x.Id == guid);

            if (test != null) return test.Thumbnail;
            return null;
        }

        internal static ImageItem GetImageFromList(Guid guid)
        {
            var test = l_im.FirstOrDefault(x => x.Id == guid);

            if (test != null) return test;
            return null;
        }

        internal static ImageItem GetImageFromList(string key)
        {
            var test = l_im.FirstOrDefault(x => x.Label == key);

            if (test != null) return test;
            return null;
        }

        /// <summary>
        /// Drops bitmap references before emptying the list so entries held elsewhere do not keep
        /// the pictures alive.
        /// </summary>
        static internal void clear()
        {
            foreach (var item in l_im)
            {
                item.Thumbnail = null;
            }
            l_im.Clear();
        }
        /// <summary>
        /// Shared store for the whole app; entries live until clear is called.
        /// </summary>
        static public List<ImageItem> l_im { get; set; } = new List<ImageItem>();
    }
}
