/*
 * Edits the Question2 set as DataContext: on each DataContext change it restores the shared
 * preview row height and builds one AnswerItemControl per answer, wiring their delete and change
 * events back here. Adding or deleting an answer changes the model, switches AppState into test
 * mode, rebuilds the answer list and calls BuildText to revalidate. Right-clicking an image in
 * either rich text box opens an image menu whose Tag holds the clicked Image, which the copy,
 * save, scale, zoom and dependency handlers read back. Splitter drags write the row height to
 * AppState, so the next question opens with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ExamCreator.DataClass;
using ExamCreator.Properties;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Microsoft.Win32;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Eine Eingabefrage
    /// </summary>
    public partial class QuestionEditor2: UserControl
    {
        public QuestionEditor2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binden auf Eingabefrage
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Restores the height saved by Splitter_DragCompleted, so the splitter position
            // carries over from one question to the next.
            RowDefinition rowDefinition1 = MainGrid.RowDefinitions[1];
            if (rowDefinition1 != null) rowDefinition1.Height = new GridLength(AppState.Instance.PreviewWidth, GridUnitType.Pixel);
            // Cleared before the type check, so a DataContext that is not a Question2 leaves the
            // panel empty instead of showing the previous answers.
            AnswersPanel.Children.Clear();
            if (DataContext as Question2 == null)
                return;

            ReloadAnswers();
        }

        /// <summary>
        /// Antwort hinzufügen
        /// </summary>
        private void AddAnswerButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext as Question2 is Question2 question)
            {
                // ExamFactory.AddAnswer changes only the model, so the panel is rebuilt to give
                // the new answer its own control, and BuildText then refreshes RightAnswers for
                // Table2 and revalidates.
                ExamFactory.AddAnswer(question);

                AppState.EnableTestMode();

                ReloadAnswers();
                BuildText();
            }
        }

        /// <summary>
        /// Bild in die Zwischenablage kopieren
        /// </summary>
        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            var contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null) return;

            var question = DataContext as Question2;
            if (question == null) return;

            // The menu's Tag is the Image found by TextBox_ContextMenuOpening, and that Image's
            // own Tag carries the image id as text; ParseGuidOrEmpty turns it into the Guid used
            // for the registry lookup.
            Guid imageId = ImageUtility.ParseGuidOrEmpty((contextMenu.Tag as Image)?.Tag?.ToString());

            // The registry's thumbnail goes to the clipboard, not the displayed Image source; an
            // id with no registered image leaves the clipboard unchanged.
            var image = ImageRegistry.FindImage(imageId);
            if (image != null)
                Clipboard.SetImage(image.Thumbnail);
        }

        /// <summary>
        /// Liste neu laden
        /// </summary>
        private void ReloadAnswers()
        {
            // Rebuilds every answer control from scratch, so it must run after any change to
            // question.Answers.
            AnswersPanel.Children.Clear();
            if (DataContext as Question2 is Question2 question)
            {
                foreach (var answer in question.Answers)
                {
                    var answerControl = new Answers.AnswerItemControl();
                    answerControl.OnDelete += Answer_Delete;
                    answerControl.OnChanged += Answer_Changed;
                    // The control's DataContext is the AnswerOption itself, which BuildText reads
                    // back in panel order.
                    answerControl.DataContext = answer;
                    AnswersPanel.Children.Add(answerControl);
                }
            }
        }

        private void Answer_Changed(object sender, AnswerOption e)
        {
            // An edit inside one answer revalidates the whole question; RightAnswers is not
            // rebuilt here, unlike in BuildText.
            if (DataContext as Question2 is Question2 question)
                question.Validate();
        }

        private void Answer_Delete(object sender, AnswerOption answer)
        {
            if (DataContext as Question2 is Question2 question)
            {
                // The symbol is stripped from RightAnswers before the answer is removed and labels
                // are reassigned; Replace removes every occurrence, so "AC" with answer C deleted
                // becomes "A".
                question.RightAnswers = question.RightAnswers.Replace(answer.Symbol, "");
                question.Answers.Remove(answer);
                question.AssignLabels();
                AppState.EnableTestMode();

                ReloadAnswers();
                BuildText();
            }
        }

        /// <summary>
        /// For Table2, RightAnswers is rebuilt from every answer in panel order, so answers A, B,
        /// C give "ABC". Returns RightAnswers after validation, or "" when there is no Question2.
        /// </summary>
        public string BuildText()
        {
            if (DataContext as Question2 is Question2 question)
            {
                if (question.Type == QuestionKind.Table2)
                {
                    // Cleared first because the loop below appends one symbol per answer control.
                    question.RightAnswers = "";
                    question.ReadPlainText();
                    // Each child is cast to AnswerItemControl; a child of any other type would
                    // make the foreach throw InvalidCastException.
                    foreach (Answers.AnswerItemControl item in AnswersPanel.Children)
                        question.RightAnswers += ((AnswerOption)item.DataContext).Symbol;
                }

                // Validation runs for every question type, after RightAnswers has its final value.
                question.Validate();
                return question.RightAnswers;
            }

            return "";
        }
        private void TextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var textBox = sender as DocumentRichTextBox;
            // Hit-tests at the mouse position so the image menu opens only when the right-click
            // lands on an Image; otherwise the event stays unhandled and the box shows its normal
            // menu.
            var hitResult = VisualTreeHelper.HitTest(textBox, Mouse.GetPosition(textBox));

            if (hitResult != null && hitResult.VisualHit is Image)
            {
                // Any box other than ExplanationText gets the question menu resource.
                ContextMenu contextMenu = FindResource(textBox == ExplanationText ? "rtbContextMenuExplanation" : "rtbContextMenuQuestion") as ContextMenu;
                // Every image handler below reads the clicked Image back from this Tag.
                contextMenu.Tag = hitResult.VisualHit;
                contextMenu.IsOpen = true;
                // Marking the event handled keeps the default text box menu from opening as well.
                e.Handled = true;
            }
        }

        private void SaveImage_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            var contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null || contextMenu.Tag as Image == null) return;

            var dialog = new SaveFileDialog();
            dialog.DefaultExt = Properties.Resources.Extension_Jpg;
            // The suggested file name comes from the exam currently selected in AppState.
            dialog.FileName = AppState.Instance.SelectedExam.BuildFileName();
            dialog.Filter = Properties.Resources.DialogFilter_JpgPng;
            // Saving happens only when the user confirms the dialog.
            if ((bool)dialog.ShowDialog())
            {
                // Compared ordinally, ignoring case. Any extension that is not equal is saved as
                // JPEG.
                if (string.Equals(Path.GetExtension(dialog.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                    ImageHelper.SaveAsPng(contextMenu.Tag as Image, dialog.FileName);
                else
                    ImageHelper.SaveAsJpeg(contextMenu.Tag as Image, dialog.FileName);
            }
        }

        private void ScaleImage_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // Scale items sit in a submenu, so the item's Parent is a MenuItem and that item's
            // Parent is the image context menu.
            if (menuItem == null || (sender as MenuItem).Parent as MenuItem == null) return;

            var contextMenu = ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
            if (contextMenu == null || contextMenu.Tag as Image == null) return;

            // The item's Tag holds the factor as text, parsed by ParseLocalizedDouble; the same
            // factor scales both width and height.
            var scale = ImageUtility.ParseLocalizedDouble(menuItem.Tag as string);
            ImageHelper.ScaleImageControl(contextMenu.Tag as Image, scale, scale);
        }

        private void Cut_Click(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            // The menu item's Tag, "Question" or "Explanation", picks the text box; any other Tag
            // does nothing.
            if ((menuItem.Tag as string) == "Question")
                QuestionText.Cut();

            if ((menuItem.Tag as string) == "Explanation")
                ExplanationText.Cut();
        }

        private void Copy_Click(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            // Same Tag routing as Cut_Click.
            if ((menuItem.Tag as string) == "Question")
                QuestionText.Copy();

            if ((menuItem.Tag as string) == "Explanation")
                ExplanationText.Copy();
        }

        private void Paste_Click(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            if ((menuItem.Tag as string) == "Question")
                QuestionText.Paste();

            if ((menuItem.Tag as string) == "Explanation")
                ExplanationText.Paste();
        }

        private void AddDependency_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            var contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null || contextMenu.Tag as Image == null)
                return;

            if (DataContext as Question2 is Question2 question)
            {
                var bitmap = contextMenu.Tag as Image;
                // The cast requires the image source to be a BitmapImage; any other ImageSource
                // type throws InvalidCastException here.
                question.Dependencies.AddImage((BitmapImage)bitmap.Source);
            }
        }

        private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RowDefinition rowDefinition1 = MainGrid.RowDefinitions[1];
            // OnDataContextChanged applies this stored height to the next question shown.
            if (rowDefinition1 != null)
                AppState.Instance.PreviewWidth = rowDefinition1.Height.Value;
        }

        private void ZoomImage_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null || (sender as MenuItem).Parent as MenuItem == null) return;

            // Reached through a submenu, like ScaleImage_Click.
            var contextMenu = ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
            if (contextMenu == null || contextMenu.Tag as Image == null) return;

            var zoomWindow = new ImageZoomWindow();
            zoomWindow.Owner = AppState.Instance.MainWindow;
            zoomWindow.SourceImage.Source = (contextMenu.Tag as Image).Source;
            // ShowDialog blocks until the zoom window closes; a SelectedZoom of 1 leaves the image
            // as it is, and any other value rescales both axes.
            zoomWindow.ShowDialog();
            if (zoomWindow.SelectedZoom != 1)
                ImageHelper.ScaleImageControl(contextMenu.Tag as Image, zoomWindow.SelectedZoom, zoomWindow.SelectedZoom);
        }

        private void QuestionText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an event carrying at least one change switches on test mode.
            if (0 < e.Changes.Count)
            {
                AppState.EnableTestMode();
            }
        }

        private void ExplanationText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Explanation edits switch on test mode the same way as question edits.
            if (0 < e.Changes.Count)
            {
                AppState.EnableTestMode();
            }
        }
    }
}
