/*
 * Handles the context menus of a rich text editor. When a menu opens over an image, a shared menu
 * resource opens instead, with the image stored in its Tag. Its items read the image back from
 * that Tag and then save it as a JPEG or PNG file, scale it by a fixed factor, or scale it by a
 * zoom chosen in a modal window. The cut, copy and paste items pass straight to the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ExamCreator.DataClass;
using ExamCreator.Properties;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Microsoft.Win32;

namespace ExamCreator.Controls.Case_Study_Parts
{
    /// <summary>
    /// Interaction logic for CaseStudyPartView.xaml
    /// </summary>
    public partial class CaseStudyPartView : UserControl
    {
        public CaseStudyPartView()
        {
            InitializeComponent();
        }

        private void mi_SaveImage_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            // The save item sits directly under the context menu, so one Parent step reaches it.
            ContextMenu contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null)
                return;

            Image image = contextMenu.Tag as Image;
            if (image == null)
                return;

            // The suggested file name is built from the exam selected in the app state.
            var saveDialog = new SaveFileDialog
            {
                DefaultExt = Properties.Resources.Extension_Jpg,
                FileName = AppState.Instance.SelectedExam.BuildFileName(),
                Filter = Properties.Resources.DialogFilter_JpgPng
            };

            if (saveDialog.ShowDialog().Value)
            {
                // Only an extension that equals the PNG extension resource, in any case, writes
                // PNG; any other extension, or none, writes JPEG.
                if (string.Equals(System.IO.Path.GetExtension(saveDialog.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                    ImageHelper.SaveAsPng(image, saveDialog.FileName);
                else
                    ImageHelper.SaveAsJpeg(image, saveDialog.FileName);
            }
        }

        private void mi_Resize_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // Size items sit in a submenu, so the chain runs from the item to its parent menu item
            // to the context menu; an item placed directly under the context menu is ignored.
            if (menuItem == null || (sender as MenuItem).Parent as MenuItem == null)
                return;

            ContextMenu contextMenu = (sender as MenuItem).Parent as MenuItem == null ? null : ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
            if (contextMenu == null)
                return;

            Image image = contextMenu.Tag as Image;
            if (image == null)
                return;

            // The item's Tag holds the factor as text. The same parsed value goes to both scale
            // arguments, so a Tag of "0.5" passes 0.5 twice.
            double resize = ImageUtility.ParseLocalizedDouble(menuItem.Tag as string);

            ImageHelper.ScaleImageControl(image, resize, resize);
        }

        private void mi_rtb_cut_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            Editor.Cut();
        }

        private void mi_rtb_copy_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            Editor.Copy();
        }

        private void mi_rtb_paste_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            Editor.Paste();
        }

        private void Editor_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DocumentRichTextBox richTextBox = sender as DocumentRichTextBox;

            // Hit test to find an Image
            var p = Mouse.GetPosition(richTextBox);
            var r = VisualTreeHelper.HitTest(richTextBox, p);
            // Only a hit on an image swaps in the image menu; any other hit leaves the event
            // unhandled, so normal context-menu handling goes on.
            if (r != null && r.VisualHit is Image)
            {
                ContextMenu contextMenu = FindResource("rtbContextMenu") as ContextMenu;
                // The image is kept in the menu's Tag, where the save and resize handlers look for
                // it.
                contextMenu.Tag = r.VisualHit;
                contextMenu.IsOpen = true;
                // Marking the event handled stops the default menu from opening as well.
                e.Handled = true;

            }
        }

        private void mi_Custom_resize_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || (sender as MenuItem).Parent as MenuItem == null)
                return;

            ContextMenu contextMenu = (sender as MenuItem).Parent as MenuItem == null ? null : ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
            if (contextMenu == null)
                return;

            Image image = contextMenu.Tag as Image;
            if (image == null)
                return;

            ImageZoomWindow zoomWindow = new ImageZoomWindow();
            zoomWindow.Owner = AppState.Instance.MainWindow;
            // The window previews the same image source; the image control itself changes only
            // after the dialog closes.
            zoomWindow.SourceImage.Source = (contextMenu.Tag as Image).Source;
            zoomWindow.ShowDialog();
            // A zoom of exactly 1 means no change, so scaling is skipped.
            if (zoomWindow.SelectedZoom != 1)
                ImageHelper.ScaleImageControl(image, zoomWindow.SelectedZoom, zoomWindow.SelectedZoom);
        }
    }
}
