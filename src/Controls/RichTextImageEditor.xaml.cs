/*
 * A WPF control that edits the Question2 bound as its DataContext. It shows the question's
 * dependency images as thumbnails and lets the user add images from a file, by a bitmap drop, or
 * from an image inside the rich text box. Each thumbnail's own context menu copies or removes that
 * image. Every handler that changes Dependencies then calls RefreshImages, the single place that
 * rebuilds the panel. Thumbnail menus carry the image Guid in their Tag, while the rich text box
 * menu carries the Image control that was hit, so handlers read Tag according to which menu raised
 * them.
 */
namespace ExamCreator.Controls
{
    using ExamCreator.DataClass;
    using ExamCreator.ServiceClasses;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for RichTextImageEditor.xaml
    /// </summary>
    public partial class RichTextImageEditor : UserControl
    {
        #region ctor
        public RichTextImageEditor()
        {
            InitializeComponent();
        }
        #endregion

        #region eventhandling
        /// <summary>
        /// data context changed
        /// </summary>
        private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // Rebuilds the thumbnails for the newly bound question so the panel matches its
            // Dependencies.
            RefreshImages();
        }

        /// <summary>
        /// add image from file
        /// </summary>
        private void AddImageFromFile( object sender, RoutedEventArgs e )
        {
            // The image handlers do nothing when the DataContext is not a Question2.
            Question2 vm = this.DataContext as Question2;
            if( null == vm ) return;

            // A null result from the picker leaves both the list and the panel untouched.
            BitmapImage image = UiHelper.PickImageFromFile();
            if( null!=image )
            {
                vm.Dependencies.AddImage( image );
                RefreshImages();
            }
        }

        /// <summary>
        /// remove image from list
        /// </summary>
        private void RemoveImageFromList( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            // Thumbnail menu items sit directly inside the ContextMenu that RefreshImages builds,
            // and that menu's Tag holds the image Guid.
            ContextMenu parentContextMenu = menuItem.Parent as ContextMenu;
            if( null == parentContextMenu ) return;

            Question2 vm = this.DataContext as Question2;
            if( null == vm ) return;

            // The Tag was set to a Guid in RefreshImages, so its string form parses back to the
            // same Guid.
            Guid imageGuid = ImageUtility.ParseGuidOrEmpty( parentContextMenu.Tag.ToString() );
            // Removes the id from the question's list, and the following refresh drops its
            // thumbnail.
            vm.Dependencies.Images.Remove( imageGuid );

            RefreshImages();
        }

        /// <summary>
        /// selection changed
        /// </summary>
        private void OnSelectedSectionChanged( object sender, SelectionChangedEventArgs e )
        {
            Question2 vm = this.DataContext as Question2;
            if( null == vm ) return;

            // A null selection, or an item that is not a Section2, sets SectionLink to null.
            vm.SectionLink = SectionComboBox.SelectedItem as Section2;
        }

        /// <summary>
        /// updates the question images
        /// </summary>
        public void RefreshImages()
        {
            Question2 vm = this.DataContext as Question2;
            if( null == vm ) return;

            // The panel is rebuilt from Dependencies.Images on every call. Clearing first keeps thumbnails
            // from being duplicated after an add or remove.
            ImagesPanel.Children.Clear();

            // The guard checks Dependencies.Count, while the loop enumerates Dependencies.Images.
            if( 0 < vm.Dependencies.Count )
            {
                foreach( Guid guid in vm.Dependencies.Images )
                {
                    Image img = new Image();
                    // Dependencies holds only Guids, and the bitmap for each one is fetched from
                    // ImageRegistry.
                    img.Source = ImageRegistry.GetImage( guid );
                    img.Margin = new Thickness( 3 );
                    // Each thumbnail gets its own menu, so the Tag on that menu identifies exactly
                    // one image for Copy and Delete.
                    img.ContextMenu = new ContextMenu();

                    MenuItem copy = new MenuItem() { Header = Properties.Resources.MenuItem_Copy };
                    copy.Click += OnCopyFigureToClipboard;
                    copy.Icon = new Image{ Source = new BitmapImage( new Uri( $"pack://application:,,,/Images/Icons/ic_content_copy_black_18dp.png" ) ) };
                    img.ContextMenu.Items.Add( copy );

                    MenuItem delete = new MenuItem() { Header = Properties.Resources.MenuItem_Delete };
                    delete.Click += RemoveImageFromList;
                    delete.Icon = new Material.Icons.WPF.MaterialIcon { Kind = Material.Icons.MaterialIconKind.Delete };
                    img.ContextMenu.Items.Add( delete );
                    // OnCopyFigureToClipboard and RemoveImageFromList read this Guid back through
                    // menuItem.Parent.
                    img.ContextMenu.Tag = guid;

                    ImagesPanel.Children.Add( img );
                }
            }
        }

        /// <summary>
        /// image dropped on the image list
        /// </summary>
        private void OnImageDrop( object sender, DragEventArgs e )
        {
            // Only drops that offer DataFormats.Bitmap are handled; any other drop is ignored.
            if( e.Data.GetDataPresent( DataFormats.Bitmap ) )
            {
                // A drop whose bitmap data is not a BitmapSource is ignored; a BitmapSource is
                // taken over as PNG.
                BitmapSource source = e.Data.GetData( DataFormats.Bitmap ) as BitmapSource;
                if( null == source ) return;
                // Encoding to base64 PNG and decoding again turns the dropped BitmapSource into
                // the BitmapImage that AddImage takes.
                BitmapImage image = ImageUtility.FromBase64Image( ImageUtility.ToBase64Png( source ) );

                Question2 vm = this.DataContext as Question2;
                if( null == vm ) return;

                vm.Dependencies.AddImage( image );
                RefreshImages();
            }
        }

        private void OnExtraButtonClick( object sender, RoutedEventArgs e )
        {
        }

        private void OnResetClick( object sender, RoutedEventArgs e )
        {
        }

        private void OnExtraMenuItemClick( object sender, RoutedEventArgs e )
        {
        }
        #endregion

        #region class image clipboard handling
        /// <summary>
        /// image: copy to clipboard
        /// </summary>
        private void OnCopyFigureToClipboard( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            ContextMenu parentContextMenu = menuItem.Parent as ContextMenu;
            if( null == parentContextMenu ) return;

            Question2 vm = this.DataContext as Question2;
            if( null == vm ) return;

            // The image is looked up in the registry by the Guid from the thumbnail menu.
            Guid imageGuid = ImageUtility.ParseGuidOrEmpty( parentContextMenu.Tag.ToString() );
            ImageItem imgData = ImageRegistry.FindImage( imageGuid );
            if( null != imgData )
            {
                // The registry item's Thumbnail is what goes onto the clipboard; nothing is copied
                // when the Guid is not found.
                Clipboard.SetImage( imgData.Thumbnail );
            }
        }

        /// <summary>
        /// image: context menu opening
        /// </summary>
        private void OnContextMenuOpeningQuestion( object sender, ContextMenuEventArgs e )
        {
            DocumentRichTextBox rtb = sender as DocumentRichTextBox;
            // Hit-tests the rich text box at the pointer so the custom menu opens only when an
            // embedded Image is under the mouse; anywhere else the box's normal menu appears.
            HitTestResult result = VisualTreeHelper.HitTest( rtb, Mouse.GetPosition( rtb ) );
            if( null != result && result.VisualHit is System.Windows.Controls.Image )
            {
                ContextMenu contextmenu = this.FindResource( "rtbContextMenuQuestion" ) as ContextMenu;
                // Stores the hit Image control itself, which the save, add-to-list and resize
                // handlers read back.
                contextmenu.Tag = result.VisualHit;
                contextmenu.IsOpen = true;
                // Marking the event handled stops the default menu from opening as well.
                e.Handled = true;
            }
        }

        /// <summary>
        /// image: save as
        /// </summary>
        private void OnSaveFigureAs( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            ContextMenu parentContextMenu = menuItem.Parent as ContextMenu;
            // Save as sits directly under the menu, which must carry an Image in its Tag.
            if( null == parentContextMenu || null == parentContextMenu.Tag as Image ) return;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = Properties.Resources.Extension_Jpg;
            // The suggested file name comes from the currently selected exam.
            dlg.FileName = AppState.Instance.SelectedExam.BuildFileName();
            dlg.Filter = Properties.Resources.DialogFilter_JpgPng;

            if( (bool)dlg.ShowDialog() )
            {
                // The extension is compared case-insensitively, so "fig.PNG" is saved as PNG,
                // while any other extension, such as ".bmp", falls through to JPEG.
                if( string.Equals( Path.GetExtension( dlg.FileName ), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase ) )
                    ImageHelper.SaveAsPng( parentContextMenu.Tag as Image, dlg.FileName );
                else ImageHelper.SaveAsJpeg( parentContextMenu.Tag as Image, dlg.FileName );
            }
        }

        /// <summary>
        /// image: resize
        /// </summary>
        private void OnMenuItemClickQuestion( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            // Resize items sit in a submenu, so the ContextMenu holding the Image is the
            // grandparent of the clicked item.
            if( null == menuItem || null == ( sender as MenuItem ).Parent as MenuItem ) return;

            ContextMenu parentContextMenu = ( ( sender as MenuItem ).Parent as MenuItem ).Parent as ContextMenu;
            if( null == parentContextMenu || null == parentContextMenu.Tag as Image ) return;

            // The scale factor is parsed from the item's Tag string and applied to both axes,
            // which keeps the aspect ratio.
            double scale = ImageUtility.ParseLocalizedDouble( menuItem.Tag as string );
            ImageHelper.ScaleImageControl( parentContextMenu.Tag as Image, scale, scale );
        }
        #endregion
        #region class copy paste text
        private void OnCut( object sender, EventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            // The Tag string chooses the target box; a Tag other than "Question" or "Explanation"
            // does nothing.
            if( menuItem.Tag as string == "Question" ) QuestionTextBox.Cut();
            if( menuItem.Tag as string == "Explanation" ) ExplanationTextBox.Cut();
        }

        private void OnCopy( object sender, EventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            // Routes Copy by the same Tag rule as OnCut.
            if( menuItem.Tag as string == "Question" ) QuestionTextBox.Copy();
            if( menuItem.Tag as string == "Explanation" ) ExplanationTextBox.Copy();
        }

        private void OnPaste( object sender, EventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            // Routes Paste by the same Tag rule as OnCut.
            if( menuItem.Tag as string == "Question" ) QuestionTextBox.Paste();
            if( menuItem.Tag as string == "Explanation" ) ExplanationTextBox.Paste();
        }
        #endregion
        #region class image clipboard handling
        /// <summary>
        /// image: add to image list
        /// </summary>
        private void OnAddFigureToList( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem ) return;

            ContextMenu parentContextMenu = menuItem.Parent as ContextMenu;
            // The menu must carry the Image that was hit in the rich text box, as set in
            // OnContextMenuOpeningQuestion.
            if( null == parentContextMenu || null == parentContextMenu.Tag as Image ) return;

            Question2 vm = this.DataContext as Question2;
            if( null == vm ) return;

            Image image = parentContextMenu.Tag as Image;
            // The explicit cast requires the Image's Source to be a BitmapImage; any other
            // ImageSource type throws here.
            vm.Dependencies.AddImage( (BitmapImage)image.Source );

            RefreshImages();
        }

        /// <summary>
        /// image: resize dialog
        /// </summary>
        private void OnResizeQuestion( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if( null == menuItem || null == ( sender as MenuItem ).Parent as MenuItem ) return;

            ContextMenu parentContextMenu = ( ( sender as MenuItem ).Parent as MenuItem ).Parent as ContextMenu;
            if( null == parentContextMenu || null == parentContextMenu.Tag as Image ) return;

            // Opens a modal zoom window owned by the main window and shows it the same image
            // source.
            Windows.ImageZoomWindow siw = new Windows.ImageZoomWindow();
            siw.Owner = AppState.Instance.MainWindow;
            siw.SourceImage.Source = ( parentContextMenu.Tag as Image ).Source;
            siw.ShowDialog();

            // A SelectedZoom of 1 leaves the Image as it is; any other value, for example 1.5,
            // scales both axes by that factor.
            if( 1 != siw.SelectedZoom ) ImageHelper.ScaleImageControl( parentContextMenu.Tag as Image, siw.SelectedZoom, siw.SelectedZoom );
        }
        #endregion
    }
}
