/*
 * Shows the images of an Exam3 as a row of thumbnails with a larger preview. The image list lives
 * in the Exam3's Service, and adding an image, deleting one or changing the DataContext all
 * rebuild the thumbnails from that list through stackImages. Each thumbnail carries its list index
 * in its context menu's Tag for the delete item, and clicking a thumbnail shows its image in the
 * preview.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ExamCreator.Controls.Case_Study_Parts
{
    /// <summary>
    /// Interaction logic for ImageGalleryControl.xaml
    /// </summary>
    public partial class ImageGalleryControl : UserControl
    {
        public ImageGalleryControl()
        {
            InitializeComponent();
        }

        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            Exam3 sqn_q = this.DataContext as Exam3;
            if (sqn_q == null)
                return;

            var image = UiHelper.PickImageFromFile();
            if (image != null)
            {
                // The panel is rebuilt after adding so the new image appears as a thumbnail.
                sqn_q.Service.AddImage(image);
                stackImages();
            }
        }

        private void stackImages()
        {
            Exam3 sqn_q = this.DataContext as Exam3;
            if (sqn_q == null)
                return;

            // Rebuilding from scratch keeps every stored index equal to the image's current place
            // in the list.
            ThumbnailPanel.Children.Clear();
            if (0 < sqn_q.Service.Count)
            {
                for (int i = 0; i < sqn_q.Service.Count; i++)
                {
                    Image im = new Image();
                    // Thumbnails are capped at 150 wide and 100 high.
                    im.MaxHeight = 100;
                    im.MaxWidth = 150;
                    im.Source = sqn_q.Service.GetImage(i);

                    im.Margin = new Thickness(3);
                    im.ContextMenu = new ContextMenu();
                    im.MouseLeftButtonUp += Image_MouseLeftButtonUp;

                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = Properties.Resources.MenuItem_Delete;
                    menuItem.Click += mi_Delete_Click;
                    menuItem.Icon = new Material.Icons.WPF.MaterialIcon() { Kind = Material.Icons.MaterialIconKind.ImageMinusOutline };
                    im.ContextMenu.Items.Add(menuItem);

                    // The index is stored on the menu and not on the image, because the delete
                    // handler reaches the menu through the item's Parent.
                    im.ContextMenu.Tag = i;

                    ThumbnailPanel.Children.Add(im);
                }
            }
        }

        private void mi_Delete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            ContextMenu contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null)
                return;

            Exam3 sqn_q = this.DataContext as Exam3;
            if (sqn_q == null)
                return;

            // The index matches the list because the panel is rebuilt after every change. Removing
            // an image shifts the later ones down, so the panel is rebuilt again here.
            sqn_q.Service.RemoveImageAt((int)contextMenu.Tag);
            stackImages();
        }

        /// <summary>
        /// Clicking a thumbnail shows its source in the preview; a sender that is not an Image
        /// clears the preview.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            if (img != null)
            {
                PreviewImage.Source = img.Source;
            }
            else
            {
                PreviewImage.Source = null;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old thumbnails and the preview are cleared first, so a DataContext that is not
            // an Exam3 leaves the gallery empty.
            ThumbnailPanel.Children.Clear();
            PreviewImage.Source = null;

            Exam3 sqn_q = this.DataContext as Exam3;
            if (sqn_q == null)
                return;

            stackImages();
        }
    }
}
