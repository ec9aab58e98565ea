/*
 * Edits one answer option as rich text and adds an image menu that opens only when an image inside
 * the editor is right-clicked. The opening handler puts the clicked Image into the shared menu's
 * Tag. The save, resize, zoom and use-as-image handlers each take their target from there, after
 * checking that the menu item sits where they expect it. Images that are dropped or chosen for use
 * are registered with the question found for the DataContext answer. Text edits put the
 * application into test mode.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;

namespace ExamCreator.Controls.Answers {
/// <summary>
///Interaction logic for RichAnswerEditor.xaml
/// </summary>
public partial class RichAnswerEditor : UserControl {

    // this is an answer block with a checkbox

    public RichAnswerEditor() {
        InitializeComponent();
    }

    // this empties the document so the image racking up in the lateral heap doesn't swamp the memory
    public void unbind() {
        EditorBox.Document = new FlowDocument();
    }

    // From https://stackoverflow.com/questions/1505498/applying-custom-context-menu-for-images-in-a-richtextbox?rq=1
    private void EditorBox_ContextMenuOpening( object sender, ContextMenuEventArgs e ) {
        var richTextBox = sender as AnswerRichTextBox;
        // Hit-tests whatever lies under the mouse pointer; only an Image there replaces the
        // standard menu.
        var hitTest = VisualTreeHelper.HitTest( richTextBox, Mouse.GetPosition( richTextBox ) );

        if( hitTest != null && hitTest.VisualHit is Image ) {
            var contextMenu = FindResource( "rtbContextMenu" ) as ContextMenu;
            // Tag carries the clicked Image to the click handlers. Handling the event keeps the
            // default menu from opening too.
            contextMenu.Tag = hitTest.VisualHit;
            contextMenu.IsOpen = true;
            e.Handled = true;
        }
    }

    private void SaveImage_Click( object sender, RoutedEventArgs e ) {
        // Acts only when the item sits directly in the context menu and the Tag still holds an
        // Image.
        if( sender is MenuItem menuItem ) 
	if( menuItem.Parent is ContextMenu contextMenu ) 
	if( contextMenu.Tag is Image ) {
                // A case-insensitive .png extension saves PNG; every other extension, or none,
                // saves JPEG. "pic.Png" gives PNG and "pic.gif" gives JPEG.
                var saveFileDialog = new SaveFileDialog {
                    DefaultExt  = Properties.Resources.Extension_Jpg,
                    FileName    = AppState.Instance.SelectedExam.BuildFileName(),
                    Filter      = Properties.Resources.DialogFilter_JpgPng
                };
                // show save file dialog box
                if( saveFileDialog.ShowDialog().Value ) {
                    // Save file
                    if( string.Equals( Path.GetExtension( saveFileDialog.FileName ), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase ) ) ImageHelper.SaveAsPng( contextMenu.Tag as Image, saveFileDialog.FileName );
                    else ImageHelper.SaveAsJpeg( contextMenu.Tag as Image, saveFileDialog.FileName );
                }
            }
    }

    private void ResizeImage_Click( object sender, RoutedEventArgs e ) {
        // Size entries live in a submenu, so two parent steps lead to the context menu.
        if( sender is MenuItem menuItem )
	if( ( sender as MenuItem ).Parent is MenuItem parentItem )
	if( parentItem.Parent is ContextMenu contextMenu ) 
	if( contextMenu.Tag is Image ) {
                // The Tag text is parsed with the local number format and divided by each source
                // dimension. Tag "300" on a 600×150 source passes factors 0.5 and 2.0.
                var size = ImageUtility.ParseLocalizedDouble( menuItem.Tag as string );
                ImageHelper.ScaleImageControl( contextMenu.Tag as Image, size / ( contextMenu.Tag as Image ).Source.Width, size / ( contextMenu.Tag as Image ).Source.Height );
            }
    }

    private void Cut_Click( object sender, EventArgs e ) {
        // Clipboard actions use the editor's current selection, not the tagged image.
        if( sender is MenuItem )
	EditorBox.Cut();
    }

    private void Copy_Click( object sender, EventArgs e ) {
        if( sender is MenuItem )
	EditorBox.Copy();
    }

    private void Paste_Click( object sender, EventArgs e ) {
        if( sender is MenuItem )
	EditorBox.Paste();
    }

    private void UseAsImage_Click( object sender, RoutedEventArgs e ) {
        if( sender is MenuItem menuItem )
	if( menuItem.Parent is ContextMenu contextMenu )
        if( contextMenu.Tag is Image )
        if( DataContext is AnswerOption answer ) {
            // Looks up the question owning this answer; the image's source is cast to BitmapImage
            // and added to that question's dependencies.
            var question = AppState.Instance.SelectedExam.FindAnswerByKey( answer ).Result;
            var image = contextMenu.Tag as Image;
            question.Dependencies.AddImage( (BitmapImage)image.Source );
        }
    }

    private void EditorBox_Drop( object sender, DragEventArgs e ) {
        // Other drop formats are ignored by this handler.
        if( e.Data.GetDataPresent( DataFormats.Bitmap ) ) {
            // Dropped bitmap data is a BitmapSource, not a BitmapImage: it is taken over as PNG.
            var image = ImageUtility.FromBase64Image( ImageUtility.ToBase64Png( (BitmapSource)e.Data.GetData( DataFormats.Bitmap ) ) );
            // Without an AnswerOption as DataContext, the converted image is not kept.
            if( DataContext is AnswerOption answer ) {
                var question = AppState.Instance.SelectedExam.FindAnswerByKey( answer ).Result;
                question.Dependencies.AddImage( image );
            }
        }
    }

    private void ZoomImage_Click( object sender, RoutedEventArgs e ) {
        if( sender is MenuItem )
	if( ( sender as MenuItem ).Parent is MenuItem parentItem )
	if( parentItem.Parent is ContextMenu contextMenu ) 
	if( contextMenu.Tag is Image ) {
                var zoomWindow = new ImageZoomWindow() {
                    Owner = (Window)AppState.Instance.MainWindow
                };
                zoomWindow.SourceImage.Source = ( contextMenu.Tag as Image ).Source;
                // ShowDialog blocks until the window closes. A zoom of exactly 1 changes nothing;
                // any other value, such as 2, scales width and height by that same factor.
                zoomWindow.ShowDialog();
                if( 1d != zoomWindow.SelectedZoom )
                    ImageHelper.ScaleImageControl( contextMenu.Tag as Image, zoomWindow.SelectedZoom, zoomWindow.SelectedZoom );
            }
    }

    private void EditorBox_TextChanged( object sender, TextChangedEventArgs e ) {
        // Only a change event with at least one recorded change enables test mode.
        if( 0 < e.Changes.Count ) {
            AppState.EnableTestMode();
        }
    }
}
}
