/*
 * Code-behind for the exam editor view. It edits the sections of AppState.Instance.SelectedExam
 * through an InputDialog owned by the main window, and it provides a context menu for images
 * inside the rich text editor (save, scale, zoom) plus clipboard commands. ContextMenuOpening
 * stores the clicked Image in the menu's Tag, and the image handlers read it back from there, so
 * they only work after that handler has run. Date changes and text edits call
 * AppState.EnableTestMode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;

namespace ExamCreator.Controls
{
  public partial class ExamEditorControl : System.Windows.Controls.UserControl
  {
    public ExamEditorControl()
    {
      InitializeComponent();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }

    private void AddSection_Click(object sender, RoutedEventArgs e)
    {
      InputDialog dialog = new InputDialog();
      dialog.Owner = AppState.Instance.MainWindow;
      dialog.Model.Text = "";
      // The section is added only when the dialog returns true; cancelling leaves the exam
      // unchanged.
      if (dialog.ShowDialog().Value)
      {
        ExamFactory.AddSection(AppState.Instance.SelectedExam, dialog.Model.Text);
      }
    }

    private void RenameSection_Click(object sender, RoutedEventArgs e)
    {
      Section2 section = SectionList.SelectedItem as Section2;
      if (null != section)
      {
        InputDialog dialog = new InputDialog();
        dialog.Owner = AppState.Instance.MainWindow;
        dialog.Model.Text = section.Name;
        if (dialog.ShowDialog().Value)
        {
          // Renaming changes the existing section object in place, so questions linked to it keep
          // their link.
          section.Name = dialog.Model.Text;
        }
      }
    }

    private void DeleteSection_Click(object sender, RoutedEventArgs e)
    {
      Section2 section = SectionList.SelectedItem as Section2;
      if (null != section)
      {
        Exam2 select = AppState.Instance.SelectedExam;
        int index = SectionList.SelectedIndex;
        // The last remaining section cannot be deleted; a warning is shown instead, and a count of
        // zero does nothing.
        if (1 == select.Sections.Count)
        {
          MessageBox.Show(Properties.Resources.Warning_DeleteSection,
            Properties.Resources.AppName,
            MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else if (1 < select.Sections.Count)
        {
          if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Question_DeleteSection.Replace("{{NAME}}", section.Name),
            Properties.Resources.AppName,
            MessageBoxButton.YesNo, MessageBoxImage.Question))
          {
            select.Sections.Remove(section);
            // After removal, every question in the exam is relinked to the default section if it
            // has no section or pointed at the removed one (matched by Id). This covers questions
            // held directly and questions inside QuestionBlock items.
            foreach (Exam question in select.Questions)
            {
              foreach (Question2 answer in question.Questions)
              {
                if (null == answer.SectionLink || (null != answer.SectionLink && answer.SectionLink.Id == section.Id)) answer.SectionLink = select.GetOrCreateDefaultSection();
              }
              foreach (object obj in question.Items)
              {
                if (obj is QuestionBlock)
                {
                  foreach (Question2 answer in (obj as QuestionBlock).Questions)
                  {
                    if (null == answer.SectionLink || (null != answer.SectionLink && answer.SectionLink.Id == section.Id)) answer.SectionLink = select.GetOrCreateDefaultSection();
                  }
                }
              }
            }
            // Selection stays at the old index when an item still exists there, otherwise it moves
            // to the last item. For example, deleting index 2 of 3 leaves 2 items, so index 1 is
            // selected.
            if (SectionList.Items.Count > index) SectionList.SelectedIndex = index;
            else SectionList.SelectedIndex = SectionList.Items.Count - 1;
            SectionList.Focus();
          }
        }
      }
    }

    private void SectionList_KeyUp(object sender, KeyEventArgs e)
    {
      // Delete and Backspace are ignored while a TextBox has focus, so editing text cannot delete
      // the selected section.
      if (Key.Delete == e.Key || Key.Back == e.Key)
      {
        if (null == Keyboard.FocusedElement as TextBox)
          DeleteSection_Click(sender, null);
      }
    }

    private void ExamDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
      // Nothing happens before the main window is set, and only a change that replaces one date
      // with another counts.
      if (null != AppState.Instance.MainWindow)
      {
        if (1 == e.RemovedItems.Count && 1 == e.AddedItems.Count)
        {
          AppState.EnableTestMode();
        }
      }
    }

    private void EditorBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      DocumentRichTextBox rtb = sender as DocumentRichTextBox;
      // Only a right-click on an Image replaces the default menu; marking the event handled
      // prevents the normal editor menu from also opening.
      HitTestResult htr = System.Windows.Media.VisualTreeHelper.HitTest(rtb, Mouse.GetPosition(rtb));
      if (null != htr && htr.VisualHit is Image)
      {
        ContextMenu cm = FindResource("rtbContextMenu") as ContextMenu;
        cm.Tag = htr.VisualHit;
        cm.IsOpen = true;
        e.Handled = true;
      }
    }

    private void SaveImage_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      if (null == mi) return;
      ContextMenu cm = mi.Parent as ContextMenu;
      if (null == cm || null == cm.Tag as Image) return;
      Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
      dialog.DefaultExt = Properties.Resources.Extension_Jpg;
      dialog.FileName = AppState.Instance.SelectedExam.BuildFileName();
      dialog.Filter = Properties.Resources.DialogFilter_JpgPng;
      if (dialog.ShowDialog().Value)
      {
        // The extension is compared case-insensitively, so ".PNG" also saves as PNG; any other
        // extension is saved as JPEG.
        if (string.Equals(System.IO.Path.GetExtension(dialog.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase)) ImageHelper.SaveAsPng(cm.Tag as Image, dialog.FileName);
        else ImageHelper.SaveAsJpeg(cm.Tag as Image, dialog.FileName);
      }
    }

    private void ScaleImage_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      if (null == mi) return;
      // Scale entries sit inside a submenu, so the ContextMenu holding the image is the
      // grandparent. The item's Tag string gives one factor that is applied to both width and
      // height.
      ContextMenu cm = (mi.Parent as MenuItem).Parent as ContextMenu;
      if (null == cm || null == cm.Tag as Image) return;
      double size = ImageUtility.ParseLocalizedDouble(mi.Tag as string);
      ImageHelper.ScaleImageControl(cm.Tag as Image, size, size);
    }
    /// <summary>
    /// The clipboard entries forward to the editor box's own cut, copy and paste.
    /// </summary>
    private void Cut_Click(object sender, EventArgs e)
    {
      EditorBox.Cut();
    }

    private void Copy_Click(object sender, EventArgs e)
    {
      EditorBox.Copy();
    }

    private void Paste_Click(object sender, EventArgs e)
    {
      EditorBox.Paste();
    }

    private void ZoomImage_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      if (null == mi || null == (sender as MenuItem).Parent as MenuItem) return;
      ContextMenu cm = ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
      if (null == cm || null == cm.Tag as Image) return;
      ImageZoomWindow zoomWindow = new ImageZoomWindow();
      zoomWindow.Owner = AppState.Instance.MainWindow;
      zoomWindow.SourceImage.Source = (cm.Tag as Image).Source;
      zoomWindow.ShowDialog();
      // A selected zoom of exactly 1 leaves the image untouched; any other value rescales both
      // axes by that factor.
      if (!(1d == zoomWindow.SelectedZoom))
        ImageHelper.ScaleImageControl(cm.Tag as Image, zoomWindow.SelectedZoom, zoomWindow.SelectedZoom);
    }

    private void SectionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Double-clicking a section opens the same rename dialog as the rename command.
      RenameSection_Click(this, null);
    }

    private void EditorBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Test mode is enabled only when the event reports at least one actual change.
      if (0 < e.Changes.Count)
      {
        AppState.EnableTestMode();
      }
    }
  }
}
