/*
 * Code-behind for a case-study page whose rich text box gets its font at construction and an
 * image-only context menu. On right-click, the opening handler hit-tests the point under the mouse
 * and, only when it lands on an Image, opens the shared "rtbContextMenu" resource with that Image
 * stored in its Tag. The save, fixed-resize and custom-resize handlers then walk up from the
 * clicked item to that menu and read the Image back from its Tag, so they do nothing unless the
 * opening handler ran first. Cut, copy and paste act directly on the rich text box.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ExamCreator.Controls.Case_Study_Parts
{
    /// <summary>
    /// Interaction logic for CaseStudy_Page.xaml
    /// </summary>
    public partial class CaseStudy_Page : UserControl
    {
        /// <summary>
        /// The explicit cast throws InvalidCastException if the running application is not an App.
        /// </summary>
        public static App CurrentApp
        {
            get
            {
                return (App)Application.Current;
            }
        }

        public CaseStudy_Page()
        {
            InitializeComponent();
            // These are set after InitializeComponent, so they override any font values given in
            // the XAML; the family name is decrypted at run time.
            contentRichTextBox.FontFamily = new FontFamily(TextUtilities.DecryptText("IjKwyFxNCTX3fWjH20tlAw=="));
            contentRichTextBox.FontSize = 12;
        }
        private void imageContextMenu_Save_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;
            // Save is a top-level item, so its direct parent is the context menu whose Tag holds
            // the right-clicked Image.
            var t = menuItem.Parent as ContextMenu;
            if (t == null || !(t.Tag is Image))
                return;
            // The suggested name comes from the currently selected exam; the default extension and
            // the filter come from decrypted strings.
            var windows = new SaveFileDialog()
            {
                DefaultExt = TextUtilities.DecryptText("yjW8Jv6QJa4="),
                FileName = AppState.Instance.SelectedExam.BuildFileName(),
                Filter = TextUtilities.DecryptText("kSXbhJiLwAmPU73z1HLuFPfINWZcqe61tH/JtgeZqVTQ5qx5z+8p6Q==")
            };
            if (windows.ShowDialog().Value)
            {
                // Only an exact, case-sensitive ".png" extension selects PNG; any other name, such
                // as "exam.PNG" or "exam.jpg", is written as JPEG.
                if (Path.GetExtension(windows.FileName) == ".png")
                    ImageHelper.SaveAsPng(t.Tag as Image, windows.FileName);
                else
                    ImageHelper.SaveAsJpeg(t.Tag as Image, windows.FileName);
            }
        }

        private void imageContextMenu_Resize_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // Resize items sit in a submenu, so the ContextMenu is two parents up: the item, then
            // its parent MenuItem, then the ContextMenu.
            if (menuItem == null || !(menuItem.Parent is MenuItem))
                return;
            var t = (menuItem.Parent as MenuItem).Parent as ContextMenu;
            if (t == null || !(t.Tag is Image))
                return;
            // The item's Tag string is parsed as a number and used as both the horizontal and the
            // vertical factor.
            var scale = ImageUtility.ParseLocalizedDouble(menuItem.Tag as string);
            ImageHelper.ScaleImageControl(t.Tag as Image, scale, scale);
        }

        private void cutMenuItem_Click(object sender, EventArgs e)
        {
            // The sender check only confirms that a menu item raised the event; the command itself
            // always targets contentRichTextBox.
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;
            contentRichTextBox.Cut();
        }

        private void copyMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;
            contentRichTextBox.Copy();
        }

        private void pasteMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;
            contentRichTextBox.Paste();
        }

        private void contentRichTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var richTextBox = sender as ImageRichTextBox;
            var hitTestResult = VisualTreeHelper.HitTest(richTextBox, Mouse.GetPosition(richTextBox));
            // Only a hit on an Image opens the custom menu; at any other point the event is left
            // unhandled and normal context menu handling continues.
            if (hitTestResult != null && hitTestResult.VisualHit is System.Windows.Controls.Image)
            {
                var contextMenu = FindResource("rtbContextMenu") as ContextMenu;
                // The hit Image is stored here so the menu item handlers can retrieve it later.
                contextMenu.Tag = hitTestResult.VisualHit;
                contextMenu.IsOpen = true;
                // Marking the event handled stops the default context menu from opening as well.
                e.Handled = true;
            }
        }

        private void imageContextMenu_CustomResize_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // Like the fixed resize items, this item is nested one submenu deep.
            if (menuItem == null || !(menuItem.Parent is MenuItem))
                return;
            var t = (menuItem.Parent as MenuItem).Parent as ContextMenu;
            if (t == null || !(t.Tag is Image))
                return;
            var resizeWindow = new ImageZoomWindow();
            resizeWindow.Owner = AppState.Instance.MainWindow;
            // The dialog previews the right-clicked image's source, and ShowDialog blocks until
            // the dialog closes.
            resizeWindow.SourceImage.Source = (t.Tag as Image).Source;
            resizeWindow.ShowDialog();
            // A zoom of exactly 1 skips scaling; any other value, such as 1.5, is applied to both
            // axes.
            if (resizeWindow.SelectedZoom != 1)
                ImageHelper.ScaleImageControl(t.Tag as Image, resizeWindow.SelectedZoom, resizeWindow.SelectedZoom);
        }
    }
}
