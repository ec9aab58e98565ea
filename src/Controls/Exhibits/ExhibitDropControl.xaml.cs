/*
 * Adds exhibit images to the Question2 held in DataContext and removes them again. Images come
 * from a file picker on the button, from image files dropped onto the control, or from raw bitmap
 * data dropped onto it. A delete event carrying an exhibit's Guid removes that exhibit. Each image
 * added or removed is followed by a call to AppState.EnableTestMode. When DataContext is not a
 * Question2, none of the handlers change anything.
 */
namespace ExamCreator.Controls.Exhibits
{
    using System;
    using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.IO;

    /// <summary>
    ///Логика взаимодействия для ExhibitDropControl.xaml
    /// </summary>
    public partial class ExhibitDropControl : UserControl
    {
        public ExhibitDropControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A null result from the picker adds nothing and does not call EnableTestMode.
        /// </summary>
        private void ctlButton_Click(object sender, RoutedEventArgs e)
        {
            DataClass.Question2 question = DataContext as DataClass.Question2;
            if (question != null)
            {
                BitmapImage img = ServiceClasses.UiHelper.PickImageFromFile();
                if (img != null)
                {
                    question.Dependencies.AddImage(img);
                    DataClass.AppState.EnableTestMode();
                }
            }
        }

        /// <summary>
        /// File drops take precedence: when FileDrop data is present, any Bitmap data in the same
        /// drop is ignored, because the bitmap branch sits in the else.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            DataClass.Question2 question = DataContext as DataClass.Question2;
            if (question != null)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
                    // Path.GetExtension keeps the dot and is lowercased before the lookup, so
                    // "Photo.JPG" matches ".jpg". Paths that are not existing files, such as a
                    // dropped folder, are skipped without a message, and so are files with other
                    // extensions.
                    string[] imgPath = new string[] { ".png", ".jpg", ".jpeg", ".bmp" };
                    foreach (string path in paths)
                    {
                        if (File.Exists(path))
                        {
                            if (imgPath.Contains(Path.GetExtension(path).ToLowerInvariant()))
                            {
                                var image = new BitmapImage();
                                try
                                {
                                    image.BeginInit();
                                    image.UriSource = new Uri(path, UriKind.Absolute);
                                    // With OnLoad the whole file is decoded during EndInit, so a
                                    // bad file throws inside the try and the image keeps no hold
                                    // on the file afterwards.
                                    image.CacheOption = BitmapCacheOption.OnLoad;
                                    image.EndInit();
                                }
                                catch (Exception ex)
                                {
                                    // A file that is not a readable image is reported and skipped.
                                    ServiceClasses.RichTextHelper.LogException(ex);
                                    MessageBox.Show(Properties.Resources.Text_ErrorFileIsCorrupt, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                                    continue;
                                }
                                // Freezing makes the image immutable and usable from other
                                // threads; CanFreeze guards against images that cannot be frozen.
                                if (image.CanFreeze)
                                {
                                    image.Freeze();
                                }
                                // Each accepted file is added and switches on test mode on its
                                // own, so dropping three images makes three AddImage and three
                                // EnableTestMode calls.
                                question.Dependencies.AddImage(image);
                                DataClass.AppState.EnableTestMode();
                            }
                        }
                    }
                }
                else
                {
                    if (e.Data.GetDataPresent(DataFormats.Bitmap))
                    {
                        // Dropped bitmap data is a BitmapSource, not a BitmapImage: it is taken
                        // over as PNG.
                        BitmapImage image = ServiceClasses.ImageUtility.FromBase64Image(ServiceClasses.ImageUtility.ToBase64Png((BitmapSource)e.Data.GetData(DataFormats.Bitmap)));
                        question.Dependencies.AddImage(image);
                        DataClass.AppState.EnableTestMode();
                    }
                }
            }
        }

        /// <summary>
        /// The Guid in the event arguments is the id of the exhibit to drop; it is removed from
        /// Dependencies.Images by value.
        /// </summary>
        private void ctlExhibit_onDelete(object sender, Guid e)
        {
            DataClass.Question2 question = DataContext as DataClass.Question2;
            if (question != null)
            {
                question.Dependencies.Images.Remove(e);
                DataClass.AppState.EnableTestMode();
            }
        }
    }
}
