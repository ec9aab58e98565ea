/*
 * Keeps an ordered, observable list of Guid ids for images held in ImageRegistry. Adding registers
 * the bitmap and stores its id, and lookups by position resolve the id back through ImageRegistry.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using ExamCreator.DataClass;

namespace ExamCreator.ServiceClasses
{
    public class ImageGallery : ObservableObject
    {
        private ObservableCollection<System.Guid> _images = new ObservableCollection<System.Guid>();

        public ObservableCollection<System.Guid> Images
        {
            get => _images;
            // Replacing the whole collection goes through setProperty from ObservableObject rather
            // than a plain assignment.
            set => setProperty(ref _images, value);
        }

        public void AddImage(BitmapImage image)
        {
            var imageId = ImageRegistry.Register(image);
            Images.Add(imageId);
        }

        public BitmapImage GetImage(int index)
        {
            // An index at or past Count returns null, while a negative index reaches the
            // collection indexer, which throws ArgumentOutOfRangeException.
            if (index >= Images.Count) return null;
            return ImageRegistry.GetImage(Images[index]);
        }

        public int Count
        {
            get
            {
                return Images.Count;
            }
        }

        public void RemoveImageAt(int index)
        {
            // Only the id leaves this list; ImageRegistry is not called here.
            Images.RemoveAt(index);
        }

        public void ClearImages()
        {
            Images.Clear();
        }
    }
}
