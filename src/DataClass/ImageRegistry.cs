/*
 * Keeps one static list of images, each with a content-hash label and a Guid, so serialized
 * projects can refer to pictures by Guid. The Register overloads compute the label and add an
 * ImageItem, and some of them first return an existing entry whose label matches. GetImage,
 * FindImage and FindByHash search that same list in order, and clear empties it.
 */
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
        /// Registering the same picture twice gives one entry and the same Guid. Otherwise a new
        /// entry with a fresh Guid is appended.
        /// </summary>
        public static Guid Register(BitmapImage bm)
        {
            string har = ImageUtility.ComputeImageHash(bm);
            // When ComputeImageHash gives null or empty, the label becomes the MD5 hex of the
            // image's base64 PNG form.
            if (string.IsNullOrEmpty(har))
            {
                var buff = ImageUtility.ToBase64Png(bm);
                har = ImageUtility.ComputeMd5Hex(buff);
            }
            var test = Images.FirstOrDefault(x => x.Label == har);
            if (test != null) return test.Id;
            else
            {
                ImageItem img = new ImageItem() { Thumbnail = bm, Label = har, Id = Guid.NewGuid() };
                Images.Add(img);
                return img.Id;
            }
        }

        /// <summary>
        /// Decodes the file from a memory copy of its bytes and hands the bitmap to the
        /// content-deduplicating overload.
        /// </summary>
        public static Guid Register(string localPath)
        {
            System.Windows.Media.Imaging.BitmapImage bmi = new System.Windows.Media.Imaging.BitmapImage();
            byte[] buffer = System.IO.File.ReadAllBytes(localPath);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer))
            {
                bmi.BeginInit();
                // OnLoad reads the whole stream during EndInit, as the stream is disposed below.
                bmi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmi.StreamSource = stream;
                bmi.EndInit();

                // A DPI of 96.4 rounds to 96 and is kept as decoded. A DPI of 72 makes the bitmap
                // be replaced by ImageHelper.CloneBitmapImage's result.
                if (!(Math.Round(bmi.DpiX, 0) == 96.0))
                    bmi = ImageHelper.CloneBitmapImage(bmi);

                // A frozen WPF bitmap is read-only and can be used from threads other than the one
                // that created it.
                if (bmi.CanFreeze)
                {
                    bmi.Freeze();
                }

                return Register(bmi);
            }
        }

        /// <summary>
        /// Skips the label lookup, so the given Guid is always added, even when an entry with an
        /// equal label already exists. Label lookups then find whichever was added first.
        /// </summary>
        public static Guid Register(BitmapImage bm, Guid guid)
        {
            string har = ImageUtility.ComputeImageHash(bm);
            if (string.IsNullOrEmpty(har))
            {
                var buff = ImageUtility.ToBase64Png(bm);
                har = ImageUtility.ComputeMd5Hex(buff);
            }
            ImageItem img = new ImageItem() { Thumbnail = bm, Label = har, Id = guid };
            Images.Add(img);
            return img.Id;
        }

        /// <summary>
        /// Deduplicates by ComputeImageHash alone, with no MD5 fallback. On a match the stored Guid
        /// is returned and the guid argument is ignored. Guid.Empty asks for a new Guid.
        /// </summary>
        public static Guid Register(string base64, Guid guid)
        {
            System.Windows.Media.Imaging.BitmapImage bm = ImageUtility.FromBase64Image(base64);

            string har = ImageUtility.ComputeImageHash(bm);
            var test = Images.FirstOrDefault(x => x.Label == har);
            if (test != null) return test.Id;
            else
            {
                if (Guid.Empty == guid)
                    guid = Guid.NewGuid();
                ImageItem img = new ImageItem() { Thumbnail = bm, Label = har, Id = guid };
                Images.Add(img);
                return img.Id;
            }
        }

        /// <summary>
        /// Returns null when no entry has this Guid.
        /// </summary>
        internal static System.Windows.Media.Imaging.BitmapImage GetImage(Guid guid)
        {
            var test = Images.FirstOrDefault(x => x.Id == guid);

            if (test != null) return test.Thumbnail;
            return null;
        }

        internal static ImageItem FindImage(Guid guid)
        {
            var test = Images.FirstOrDefault(x => x.Id == guid);

            if (test != null) return test;
            return null;
        }

        internal static ImageItem FindByHash(string key)
        {
            var test = Images.FirstOrDefault(x => x.Label == key);

            if (test != null) return test;
            return null;
        }

        /// <summary>
        /// Thumbnails are nulled before the list is emptied, so ImageItem objects still referenced
        /// elsewhere stop holding their bitmaps.
        /// </summary>
        static internal void clear()
        {
            foreach (var item in Images)
            {
                item.Thumbnail = null;
            }
            Images.Clear();
        }
        /// <summary>
        /// Entries stay in registration order, and that order decides which of several equal-label
        /// entries the lookups return.
        /// </summary>
        static public List<ImageItem> Images { get; set; } = new List<ImageItem>();
    }
}
