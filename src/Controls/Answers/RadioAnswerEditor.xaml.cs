/*
 * Hosts a rich text editor for one answer option and gives images inside it their own context
 * menu. Right-clicking an image stores that Image in the shared menu's Tag. The save, resize, zoom
 * and use-as-image handlers read it back from there, and they act only while the Tag still holds
 * an Image. Dropped bitmaps and images chosen for use are added to the dependencies of the
 * question found for the DataContext answer. Any text change switches the application into test
 * mode.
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
/// Interaction logic for RadioAnswerEditor.xaml
/// </summary>
public partial class RadioAnswerEditor : UserControl {

    public RadioAnswerEditor() {
        this.InitializeComponent();
    }

    /// <summary>
    /// Clears the document first and then takes EditorBox out of its parent Grid. The editor is
    /// left holding no content and belonging to no panel.
    /// </summary>
    public void DetachEditor() {
        this.EditorBox.Document = null;
        if (this.EditorBox.Parent != null) {
            (this.EditorBox.Parent as Grid).Children.Remove(this.EditorBox);
        }
    }
    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
    }
    
    // this empties the document so the image racking up in the lateral heap doesn't swamp the memory
    public void unbind() {
        EditorBox.Document = new FlowDocument();
    }

    // From https://stackoverflow.com/questions/1505498/applying-custom-context-menu-for-images-in-a-richtextbox?rq=1
    private void EditorBox_ContextMenuOpening( object sender, ContextMenuEventArgs e ) {
        var richTextBox = sender as AnswerRichTextBox;
        // Hit-tests the visual under the mouse pointer. Only an Image hit replaces the menu; any
        // other spot leaves the default text menu.
        var hitTest = VisualTreeHelper.HitTest( richTextBox, Mouse.GetPosition( richTextBox ) );
        if( hitTest != null && hitTest.VisualHit is Image ) {
            var contextMenu = FindResource( "rtbContextMenu" ) as ContextMenu;
            // The clicked Image reaches the click handlers through Tag. Marking the event handled
            // stops the default menu from opening as well.
            contextMenu.Tag = hitTest.VisualHit;
            contextMenu.IsOpen = true;
            e.Handled = true;
        }
    }

    private void SaveImage_Click( object sender, RoutedEventArgs e ) {
        // The save item must sit directly in the context menu, and the Tag must still be an Image;
        // otherwise nothing happens.
        if( sender is MenuItem menuItem )
        if( menuItem.Parent is ContextMenu contextMenu )
	if( contextMenu.Tag is Image ) {
                // Only a .png extension, compared case-insensitively, saves PNG. Any other
                // extension, or none, saves JPEG: "a.PNG" gives PNG and "a.bmp" gives JPEG.
                var saveFileDialog = new SaveFileDialog {
                    DefaultExt  = Properties.Resources.Extension_Jpg,
                    FileName    = AppState.Instance.SelectedExam.BuildFileName(),
                    Filter      = Properties.Resources.DialogFilter_JpgPng
                };
                // show save file saveFileDialog box
                if( saveFileDialog.ShowDialog().Value ) {
                    // Save file
                    if( string.Equals( Path.GetExtension( saveFileDialog.FileName ), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase ) ) ImageHelper.SaveAsPng( contextMenu.Tag as Image, saveFileDialog.FileName );
                    else ImageHelper.SaveAsJpeg( contextMenu.Tag as Image, saveFileDialog.FileName );
                }
            }
    }
    
    private void ResizeImage_Click(object sender, RoutedEventArgs e) {
        // Size items sit in a submenu, so the item's parent is a MenuItem whose own parent is the
        // context menu.
        if( sender is MenuItem menuItem )
        if( ( sender as MenuItem ).Parent is MenuItem parentItem )
        if( parentItem.Parent is ContextMenu contextMenu )
	if( contextMenu.Tag is Image ) {
                var image = contextMenu.Tag as Image;
                // The Tag holds the target edge length as text, parsed with the local number
                // format. Dividing it by each source dimension gives separate factors: Tag "200"
                // on a 400×100 source passes 0.5 for width and 2.0 for height.
                var size = ImageUtility.ParseLocalizedDouble( menuItem.Tag as string );
                ImageHelper.ScaleImageControl( image, size / image.Source.Width, size / image.Source.Height );
            }
    }

    private void Cut_Click( object sender, EventArgs e ) {
        // Cut, copy and paste act on the editor's current selection, not on the tagged image.
        if( sender is MenuItem )
	EditorBox.Cut();
    }
    
    private void Copy_Click( object sender, EventArgs e ) {
        if( sender is MenuItem )
	EditorBox.Copy();
    }

    private void Paste_Click(object sender, EventArgs e) {
        if( sender is MenuItem )
	EditorBox.Paste();
    }
    
    private void UseAsImage_Click(object sender, RoutedEventArgs e) {
        if( sender is MenuItem menuItem )
        if( menuItem.Parent is ContextMenu contextMenu )
	if( contextMenu.Tag is Image )
	if( DataContext is AnswerOption answer ) {
            // Finds the question that owns this answer; its dependencies receive the image, and it
            // is passed on to OnImageChanged.
            var question = AppState.Instance.SelectedExam.FindAnswerByKey( answer ).Result;
            var image = contextMenu.Tag as Image;
            question.Dependencies.AddImage( (BitmapImage)image.Source );
            OnImageChanged( question );
        }
    }

    private void EditorBox_Drop( object sender, DragEventArgs e ) {
        // Only bitmap data is taken over; this handler ignores every other drop format.
        if( e.Data.GetDataPresent( DataFormats.Bitmap ) ) {
            // Dropped bitmap data is a BitmapSource, not a BitmapImage: it is taken over as PNG.
            var image = ImageUtility.FromBase64Image( ImageUtility.ToBase64Png( (BitmapSource)e.Data.GetData( DataFormats.Bitmap ) ) );
            // Without an AnswerOption as DataContext, the converted image is discarded.
            if( DataContext is AnswerOption data ) {
                var question = AppState.Instance.SelectedExam.FindAnswerByKey( data ).Result;
                question.Dependencies.AddImage( image );
                OnImageChanged( question );
            }
        }
    }
    
    private void OnImageChanged( Question2 question ) {
    }
    
    private void ZoomImage_Click( object sender, RoutedEventArgs e ) {
        if( sender is MenuItem )
        if( ( sender as MenuItem ).Parent is MenuItem parentItem )
        if( parentItem.Parent is ContextMenu contextMenu )
	if( contextMenu.Tag is Image ) {
                // The zoom window is owned by the main window and previews the tagged image's
                // source.
                var zoomWindow = new ImageZoomWindow();
                zoomWindow.Owner = (Window)AppState.Instance.MainWindow;
                zoomWindow.SourceImage.Source = (contextMenu.Tag as Image ).Source;
                zoomWindow.ShowDialog();
                // ShowDialog blocks until the window closes. A selected zoom of exactly 1 leaves
                // the image untouched; any other value, such as 1.5, is passed as both the
                // horizontal and the vertical factor.
                if( 1d != zoomWindow.SelectedZoom )
                ImageHelper.ScaleImageControl( contextMenu.Tag as Image, zoomWindow.SelectedZoom, zoomWindow.SelectedZoom );
            }
    }
    
    private void EditorBox_TextChanged( object sender, TextChangedEventArgs e ) {
        // Only an edit with at least one recorded change switches the app to test mode.
        if (0 < e.Changes.Count) {
            AppState.EnableTestMode();
        }
    }
}
}
