/*
 * Code-behind for a WPF control that edits the Question2 bound as its DataContext. On each
 * DataContext change it rebuilds AnswersPanel with one RichAnswerEditor per answer and wires each
 * editor's checkbox and delete button; ClearQuestions unwires them before the panel is emptied.
 * Checkbox changes and deletions go through SaveAnswers, which validates the question and, for
 * Paragraph2, rebuilds RightAnswers from the checkboxes. The image context menus on the question
 * and explanation editors carry the clicked Image in their Tag, and the copy, save, scale, zoom
 * and logo handlers read it back from there. The height of preview row 1 is shared with
 * AppState.Instance.PreviewWidth.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for MultipleChoices.xaml
    /// </summary>
    public partial class MultipleChoices : UserControl
    {
        public MultipleChoices()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Row 1 takes the height that AddLogo last stored, so the splitter position carries
            // over from question to question.
            var gridRow = this.MainGrid.RowDefinitions[1];
            if (gridRow != null)
            {
                gridRow.Height = new GridLength(AppState.Instance.PreviewWidth, GridUnitType.Pixel);
            }           
            // The panel is cleared before the type check, so a DataContext that is not a Question2
            // leaves no answer editors behind.
            ClearQuestions();
            var question = DataContext as Question2;
            if (question == null)
                return;
            AddQuestions();
        }

        private void MultipleChoice_Click(object sender, RoutedEventArgs e)
        {
            SaveAnswers();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            var multipleChoice = DataContext as Question2;
            if (multipleChoice == null)
                return;
            // The length of AppState.Instance.ProtectedValue caps the answer count. If it is 6,
            // clicks do nothing once six answers exist.
            if (multipleChoice.Answers.Count >= AppState.Instance.ProtectedValue.Length)
                return;
            ExamFactory.AddAnswer(multipleChoice);
            AppState.EnableTestMode();
            // The whole panel is rebuilt rather than one editor appended, so the new answer gets
            // its editor and handlers like the others.
            AddQuestions();
        }

        private void DeleteAnswer_Click(object sender, RoutedEventArgs e)

        {
            // The delete button's Tag holds the AnswerOption it removes.
            var btn = sender as Button;
            if (btn == null) { return; }
            var multipleChoice = DataContext as Question2;
            if (multipleChoice == null) { return; }
            var answer = btn.Tag as AnswerOption;
            if (answer == null) { return; }
            // Null or empty symbols must not reach string.Replace, which rejects an empty search
            // string. Whitespace-only symbols are skipped as well. Replace removes every
            // occurrence of the symbol from RightAnswers.
            if (!string.IsNullOrEmpty(answer.Symbol?.Trim()))
                multipleChoice.RightAnswers = multipleChoice.RightAnswers.Replace(answer.Symbol, "");
            
            multipleChoice.Answers.Remove(answer);
            // Labels are reassigned before the rebuild, so the new editors bind to the relabelled
            // answers. SaveAnswers then runs against the rebuilt checkboxes.
            multipleChoice.AssignLabels();
            AppState.EnableTestMode();
            AddQuestions();

            SaveAnswers();
        }

        private void Copy_Img_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as MenuItem;
            if (btn == null) { return; }
            var rtb = (btn.Parent as ContextMenu);
            if (rtb == null) { return; }
            var multipleChoice = DataContext as Question2;
            if (multipleChoice != null)
            {
                // The ContextMenu Tag is the Image set in ldr_question_ContextMenuOpening, and
                // that Image's own Tag is parsed as a Guid. The registry's Thumbnail, not the
                // displayed Source, goes to the clipboard. Nothing is copied when no image is
                // found.
                var guid = ImageUtility.ParseGuidOrEmpty((rtb.Tag as Image)?.Tag?.ToString());
                var imageFile = ImageRegistry.FindImage(guid);
                if (imageFile != null)
                    Clipboard.SetImage((BitmapSource)imageFile.Thumbnail);
            }
        }

        #region Private Methods

        private void ClearQuestions()
        {
            // The cast assumes every child is a RichAnswerEditor, which holds while only
            // AddQuestions adds children. Any other child would throw InvalidCastException.
            foreach (Answers.RichAnswerEditor element in AnswersPanel.Children)
            {
                element.CorrectCheckBox.Checked -= MultipleChoice_Click;
                element.CorrectCheckBox.Unchecked -= MultipleChoice_Click;
                element.ActionButton.Click -= DeleteAnswer_Click;
                element.unbind();
            }
            // Handlers are removed and unbind is called before the children are dropped.
            AnswersPanel.Children.Clear();
        }

        private void AddQuestions()
        {
            this.ClearQuestions();
            var question = DataContext as Question2;
            if (question != null)
            {
                foreach (var answer in question.Answers)
                {
                    var elem = new Answers.RichAnswerEditor();
                    // The initial state is set before the handlers are attached, so building the
                    // panel does not fire SaveAnswers. The test is a substring match: with
                    // RightAnswers "AC", the box for "C" is checked and the box for "B" is not.
                    elem.CorrectCheckBox.IsChecked = !string.IsNullOrEmpty(answer.Symbol) && question.RightAnswers.Contains(answer.Symbol);
                    elem.CorrectCheckBox.Checked += MultipleChoice_Click;
                    elem.CorrectCheckBox.Unchecked += MultipleChoice_Click;
                    elem.ActionButton.Click += DeleteAnswer_Click;
                    elem.DataContext = answer;
                    this.AnswersPanel.Children.Add(elem);
                }
            }
        }

        /// <summary>
        /// Only Paragraph2 questions rebuild RightAnswers from the checkboxes, in panel order. For
        /// example, with A and C checked the result is "AC". Other types keep their RightAnswers,
        /// but every type is validated. Returns "" when there is no Question2.
        /// </summary>
        public string SaveAnswers()
        {
            var multipleChoice = DataContext as Question2;
            if (multipleChoice != null)
            {
                if (multipleChoice.Type == QuestionKind.Paragraph2)
                {
                    multipleChoice.RightAnswers = "";
                    multipleChoice.ReadPlainText();
                    foreach (Answers.RichAnswerEditor elem in this.AnswersPanel.Children)
                    {
                        // .Value assumes the checkbox is never indeterminate (null).
                        if (elem.CorrectCheckBox.IsChecked.Value)
                            multipleChoice.RightAnswers += ((AnswerOption)elem.DataContext).Symbol;
                    }
                }
                multipleChoice.Validate();
                return multipleChoice.RightAnswers;
            }
            return "";
        }

        private void ResizeImage_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as MenuItem;
            if (btn == null) { return; }
            var rtb = (btn.Parent as ContextMenu);
            if (rtb == null) { return; }
            var imageSize = rtb.Tag as Image;
            if (imageSize == null) { return; }
            // This handler writes the clicked image to a file. The default file name comes from
            // the selected exam.
            SaveFileDialog savefile = new SaveFileDialog()
            {
                DefaultExt = Properties.Resources.Extension_Jpg,
                FileName = AppState.Instance.SelectedExam.BuildFileName(),
                Filter = Properties.Resources.DialogFilter_JpgPng
            };

            if (savefile.ShowDialog().Value)
            {
                // Only the PNG extension, in any case, is saved as PNG. Anything else is saved as
                // JPEG.
                if (string.Equals(System.IO.Path.GetExtension(savefile.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                    ImageHelper.SaveAsPng(imageSize, savefile.FileName);
                else
                    ImageHelper.SaveAsJpeg(imageSize, savefile.FileName);
            }
        }

        private void ResetImageResize_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as MenuItem;
            // The clicked item sits in a submenu, so the ContextMenu is two Parent steps up.
            if (btn == null || btn.Parent as MenuItem == null) { return; }
            var cm = (btn.Parent as MenuItem).Parent as ContextMenu;
            if (cm == null || (cm.Tag as Image == null)) { return; }

            // The item's Tag string is parsed as a localized number and passed as both scale
            // arguments.
            double imageWidth = ImageUtility.ParseLocalizedDouble(btn.Tag as string);
            ImageHelper.ScaleImageControl(cm.Tag as Image, imageWidth, imageWidth);
        }

        private void MenuCut_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) { return; }
            // The Tag chooses the editor. A Tag other than "Question" or "Explanation" does
            // nothing.
            if ((menuItem.Tag as string) == "Question")
                this.QuestionEditor.Cut();
            if ((menuItem.Tag as string) == "Explanation")
                this.ExplanationEditor.Cut();
        }

        private void MenuCopy_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) { return; }
            if ((menuItem.Tag as string) == "Question")
                this.QuestionEditor.Copy();
            if ((menuItem.Tag as string) == "Explanation")
                this.ExplanationEditor.Copy();
        }

        private void MenuPaste_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) { return; }
            if ((menuItem.Tag as string) == "Question")
                this.QuestionEditor.Paste();
            if ((menuItem.Tag as string) == "Explanation")
                this.ExplanationEditor.Paste();
        }

        private void ldr_question_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DocumentRichTextBox richtext = sender as DocumentRichTextBox;
            // The hit test at the mouse position decides the menu. Only an Image under the cursor
            // opens the image menu. Otherwise the event is left unhandled and the editor shows its
            // usual menu.
            HitTestResult r = VisualTreeHelper.HitTest(richtext, Mouse.GetPosition(richtext));
            if (r != null && (r.VisualHit is Image))
            {
                // The menu resource is picked by which editor raised the event. Its Tag is
                // overwritten on every opening, so the handlers always see the most recently
                // clicked image.
                var contextMenu = this.FindResource(richtext == ExplanationEditor ? "rtbContextMenuExplanation" : "rtbContextMenuQuestion") as ContextMenu;
                contextMenu.Tag = r.VisualHit;
                contextMenu.IsOpen = true;
                // Marking the event handled suppresses the editor's default context menu.
                e.Handled = true;
            }
        }

        private void btn_SetLogo_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) { return; }
            ContextMenu menu = (menuItem.Parent as ContextMenu);
            if (menu == null || (menu.Tag as Image == null)) { return; }
            var multipleChoice = DataContext as Question2;
            if (multipleChoice != null)
            {

                var img = (menu.Tag as Image);

                // The cast requires the Source to be a BitmapImage. Any other ImageSource throws.
                multipleChoice.Dependencies.AddImage((BitmapImage)(img.Source));
            }
        }

        /// <summary>
        /// When the splitter drag completes, the height of row 1 is stored for
        /// UserControl_DataContextChanged to restore.
        /// </summary>
        private void AddLogo(object sender, DragCompletedEventArgs e)
        {
            var gridRow = this.MainGrid.RowDefinitions[1];
            if (gridRow != null)
            {
                AppState.Instance.PreviewWidth = gridRow.Height.Value;
            }

        }

        private void Zoom_Image(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || (menuItem.Parent as MenuItem) == null) { return; }
            ContextMenu menu = (menuItem.Parent as MenuItem).Parent as ContextMenu;
            if (menu == null || (menu.Tag as Image == null)) { return; }
            // The zoom window is modal and owned by the main window.
            ImageZoomWindow imageWindow = new ImageZoomWindow();
            imageWindow.Owner = (Window)AppState.Instance.MainWindow;
            imageWindow.SourceImage.Source = (menu.Tag as Image).Source;
            imageWindow.ShowDialog();
            // A SelectedZoom of 1 leaves the image unchanged. Any other value scales both
            // dimensions by the same factor.
            if (imageWindow.SelectedZoom != 1)
            {
                ImageHelper.ScaleImageControl(menu.Tag as Image, imageWindow.SelectedZoom, imageWindow.SelectedZoom);
            }
        }

        private void ldr_question_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only a change set that is not empty turns on test mode.
            if(e.Changes.Count > 0)
            {
                AppState.EnableTestMode();
            }
        }

        private void ldr_explanation_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Same rule as the question editor: only real text changes turn on test mode.
            if(e.Changes.Count > 0)
            {
                AppState.EnableTestMode();
            }
        }

        # endregion Private methods

    }
}
