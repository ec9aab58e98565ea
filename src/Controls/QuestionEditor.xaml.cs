/*
 * Editor for one question of kind DataClass.Question2, set as its DataContext, with one
 * RadioAnswerEditor per answer option in AnswersPanel and two rich text boxes for question and
 * explanation. Changing the DataContext or the answer list tears down the answer editors and
 * builds them again, and the radio buttons and remove buttons feed back into RightAnswers.
 * Right-clicking an image in either text box opens a resource context menu whose Tag holds that
 * Image, and the copy, save, scale, resize and dependency handlers read it from there. The height
 * of the second layout row is kept in AppState.PreviewWidth, so a splitter drag carries over to
 * the next question shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Controller class for a control for handling the question
    /// </summary>
    public partial class QuestionEditor : UserControl
    {
        public QuestionEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the question's RightAnswers after validating it, or an empty string when the
        /// DataContext is not a Question2.
        /// </summary>
        public string CollectCorrectAnswer()
        {
            if (DataContext is DataClass.Question2 dgeExam)
            {
                // Only for a question of kind Heading are the radio buttons read back; for other
                // kinds RightAnswers is left as it is and only validated.
                if (dgeExam.Type == ExamCreator.DataClass.QuestionKind.Heading)
                {
                    // Cleared first so that, with no radio checked, the result stays empty; with
                    // several checked, the last one in panel order wins.
                    dgeExam.RightAnswers = "";
                    dgeExam.ReadPlainText();
                    // The cast in the foreach assumes every child of AnswersPanel is a
                    // RadioAnswerEditor, which holds as long as RebuildAnswers is the only code
                    // filling the panel.
                    foreach (Answers.RadioAnswerEditor ctrPossibility in AnswersPanel.Children)
                        if (ctrPossibility.CorrectRadio.IsChecked.Value)
                            dgeExam.RightAnswers = ((DataClass.AnswerOption)ctrPossibility.DataContext).Symbol;
                }

                // Validate runs for every kind of question, so the returned value is whatever
                // Validate leaves in RightAnswers.
                dgeExam.Validate();
                return dgeExam.RightAnswers;
            } // if
            else
                return "";
        }

        private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            // Reapplies the row height a previous Splitter_DragCompleted stored, so each newly
            // shown question keeps the user's split.
            RowDefinition? left = LayoutGrid.RowDefinitions[1];
            if (left != null)
                left.Height = new System.Windows.GridLength(DataClass.AppState.Instance.PreviewWidth, GridUnitType.Pixel);

            // Handlers are detached and DataContext cleared so the old editors no longer call back
            // into this control or keep the previous question's options alive.
            foreach (Answers.RadioAnswerEditor uc in AnswersPanel.Children)
            {
                uc.CorrectRadio.Checked -= CorrectRadio_Checked;
                uc.ActionButton.Click -= RemoveAnswer_Click;
                uc.DataContext = null;
                uc.DetachEditor();
            } // foreach

            AnswersPanel.Children.Clear();

            // With no Question2 the panel is simply left empty.
            if ((this.DataContext as DataClass.Question2) == null)
                return;

            RebuildAnswers();
        }

        /// <summary>
        /// Checked-event for radiobuttons in list of possibilities we need to get the answers in the datacontext to match
        /// </summary>
        private void CorrectRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Checking a radio rewrites RightAnswers; the result value itself is not needed here.
            CollectCorrectAnswer();
        }

        /// <summary>
        /// Click-event of button for adding a possibilities
        /// </summary>
        private void AddAnswerButton_Click(object? sender, RoutedEventArgs e)
        {
            if (this.DataContext as DataClass.Question2 is DataClass.Question2 dgeExam)
            {
                // Nothing happens once the answer count reaches the length of ProtectedValue.
                if (dgeExam.Answers.Count >= DataClass.AppState.Instance.ProtectedValue.Length)
                    return;

                // The new option is added to the model first, then the editors are rebuilt from
                // the model so the panel matches it.
                ServiceClasses.ExamFactory.AddAnswer(dgeExam);

                DataClass.AppState.EnableTestMode();
                RebuildAnswers();
            } // if
        }

        /// <summary>
        /// Click-event of button for removing a possibility
        /// </summary>
        private void RemoveAnswer_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag is expected to carry the AnswerOption it belongs to;
            // anything else is ignored.
            if ((sender as Button)?.Tag is DataClass.AnswerOption answer)
                if (this.DataContext as DataClass.Question2 is DataClass.Question2 dgeExam)
                {
                    // Replace strips every occurrence of the symbol, e.g. removing "A" turns
                    // RightAnswers "A" into "" and "AB" into "B"; a blank symbol is skipped,
                    // because Replace would throw on an empty search string.
                    if (!string.IsNullOrEmpty(answer.Symbol?.Trim()))
                        dgeExam.RightAnswers = dgeExam.RightAnswers.Replace(answer.Symbol, "");

                    dgeExam.Answers.Remove(answer);

                    // AssignLabels runs after the removal and before the rebuild, so the rebuilt
                    // editors show its result.
                    dgeExam.AssignLabels();

                    DataClass.AppState.EnableTestMode();
                    RebuildAnswers();
                    // Rereads the radio state from the fresh editors and validates, since the
                    // removed option may have been the checked one.
                    CollectCorrectAnswer();
                } // if
        }

        /// <summary>
        /// Click-menu for copying image from the question or explanation
        /// </summary>
        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem ctrMenuItem)
                if (ctrMenuItem.Parent is ContextMenu ctrContextMenu)
                    if (this.DataContext as DataClass.Question2 is DataClass.Question2 dgeExam)
                    {
                        // The context menu Tag holds the hit Image, whose own Tag is the id of the
                        // registered image.
                        Guid ImageIdentifier = ServiceClasses.ImageUtility.ParseGuidOrEmpty((ctrContextMenu.Tag as Image)?.Tag?.ToString());
                        DataClass.ImageItem? Image = DataClass.ImageRegistry.FindImage(ImageIdentifier);
                        if (Image != null)
                            Clipboard.SetImage((BitmapSource)Image.Thumbnail);
                    } // if
        }

        /// <summary>
        /// Recreates one RadioAnswerEditor per option in Answers order, first detaching and
        /// clearing any existing editors the same way OnDataContextChanged does.
        /// </summary>
        private void RebuildAnswers()
        {
            foreach (Answers.RadioAnswerEditor rwc in AnswersPanel.Children)
            {
                rwc.CorrectRadio.Checked -= CorrectRadio_Checked;
                rwc.ActionButton.Click -= RemoveAnswer_Click;
                rwc.DataContext = null;
                rwc.unbind();
            } // foreach

            AnswersPanel.Children.Clear();

            if (this.DataContext as DataClass.Question2 is DataClass.Question2 dgeExamination)
            {
                // A new random ten-character group name on each rebuild puts this editor's radios
                // in one mutually exclusive group of their own.
                string groupName = ExamCreator.ServiceClasses.TextUtilities.GenerateRandomString(
                    10, ExamCreator.ServiceClasses.TextUtilities.RandomGeneratorTypes.LettersDigits);

                foreach (DataClass.AnswerOption mpi in dgeExamination.Answers)
                {
                    Answers.RadioAnswerEditor wpgPossibility = new Answers.RadioAnswerEditor();
                    // A radio starts checked only when RightAnswers equals the option's symbol
                    // exactly, so "AB" checks none.
                    wpgPossibility.CorrectRadio.IsChecked = dgeExamination.RightAnswers == mpi.Symbol;
                    // The handler is attached after IsChecked is set, so the initial state does
                    // not fire CorrectRadio_Checked.
                    wpgPossibility.CorrectRadio.Checked += new RoutedEventHandler(CorrectRadio_Checked);
                    wpgPossibility.CorrectRadio.GroupName = groupName;

                    wpgPossibility.ActionButton.Click += RemoveAnswer_Click;
                    wpgPossibility.DataContext = mpi;
                    AnswersPanel.Children.Add(wpgPossibility);
                }
            } // if
        }

        /// <summary>
        /// Click-handler on menu-items for in the context menu for the displayed image
        /// </summary>
        private void SaveImage_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is MenuItem ctrMenuItem)
                if (ctrMenuItem.Parent is ContextMenu ctrContextMenu)
                    if (ctrContextMenu.Tag is Image ctrImage)
                    {
                        // The suggested file name comes from the currently selected exam, not from
                        // the image.
                        Microsoft.Win32.SaveFileDialog ctrDiarog = new Microsoft.Win32.SaveFileDialog()
                        {
                            DefaultExt = ExamCreator.Properties.Resources.Extension_Jpg,
                            FileName = DataClass.AppState.Instance.SelectedExam.BuildFileName(),
                            Filter = ExamCreator.Properties.Resources.DialogFilter_JpgPng
                        };

                        // ShowDialog returns true only when the user confirmed a file name;
                        // cancelling saves nothing.
                        if (ctrDiarog.ShowDialog().Value)
                        {
                            // Only an extension equal to the PNG resource, in any case, is saved
                            // as PNG; anything else is written as JPG.
                            if (string.Equals(System.IO.Path.GetExtension(ctrDiarog.FileName), ExamCreator.Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                                ServiceClasses.ImageHelper.SaveAsPng(ctrImage, ctrDiarog.FileName);
                            else
                                ServiceClasses.ImageHelper.SaveAsJpeg(ctrImage, ctrDiarog.FileName);
                        } // if
                    }
        }

        /// <summary>
        /// Click-handler on menu-items for in the context menu for the displayed image
        /// </summary>
        private void ScaleImage_Click(object? sender, RoutedEventArgs e)
        {
            // Scale items sit in a submenu, so the ContextMenu holding the Image is the
            // grandparent of the clicked item.
            if (sender is not MenuItem ctrMenuItemAlignment)
                return;
            if ((sender as MenuItem)!.Parent is not MenuItem)
                return;
            if (((sender as MenuItem)!.Parent as MenuItem)!.Parent is not ContextMenu ctrCntMenu)
                return;
            if (ctrCntMenu.Tag is not Image ctrImage)
                return;

            // The item's Tag string is parsed as a number and passed as both arguments, e.g. a Tag
            // of "0.5" gives ScaleImageControl(image, 0.5, 0.5).
            double width = ServiceClasses.ImageUtility.ParseLocalizedDouble(ctrMenuItemAlignment.Tag as string);
            ServiceClasses.ImageHelper.ScaleImageControl(ctrImage, width, width);
        }

        /// <summary>
        /// The item's Tag picks the text box: "Question" or "Explanation"; any other Tag does
        /// nothing, and Copy_Click and Paste_Click below follow the same rule.
        /// </summary>
        private void Cut_Click(object sender, EventArgs e)
        {
            if (sender is MenuItem ctrMenuItem)
            {
                if (ctrMenuItem.Tag is string strType)
                {
                    if (strType == "Question")
                        QuestionText.Cut();
                    if (strType == "Explanation")
                        ExplanationText.Cut();
                } // if
            } // if
        }

        private void Copy_Click(object sender, EventArgs e)
        {
            if (sender is MenuItem ctrMenuItem)
            {
                if (ctrMenuItem.Tag is string strType)
                {
                    if (strType == "Question")
                        QuestionText.Copy();
                    if (strType == "Explanation")
                        ExplanationText.Copy();
                } // if
            } // if
        }

        private void Paste_Click(object sender, EventArgs e)
        {
            if (sender is MenuItem ctrMenuItem)
            {
                if (ctrMenuItem.Tag is string strType)
                {
                    if (strType == "Question")
                        QuestionText.Paste();
                    if (strType == "Explanation")
                        ExplanationText.Paste();
                } // if
            } // if
        }

        /// <summary>
        /// ContextMenuOpening-handler for making a context menu for the rich-textbox
        /// </summary>
        /// <param name="sender">The <see cref="DocumentRichTextBox"/> for which the context menu should be displayed</param>
        /// <param name="e">For checking whether the mouse position is situated over an image</param>
        private void TextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Opens a special menu only when the mouse is over an image; otherwise the box's
            // ordinary context menu is left to open.
            if (sender is DocumentRichTextBox wsbTextBoxAsRichTextBox)
            {
                // The hit test uses the current mouse position relative to the text box, so it
                // finds the visual under the pointer rather than the caret.
                HitTestResult hitTestResult = VisualTreeHelper.HitTest(
                    wsbTextBoxAsRichTextBox, Mouse.GetPosition(wsbTextBoxAsRichTextBox));

                if (hitTestResult != null && hitTestResult.VisualHit is Image ctrImage)
                {
                    if (QuestionText == wsbTextBoxAsRichTextBox)
                    {
                        var ctrResCntMenu = this.FindResource("rtbContextMenuQuestion") as ContextMenu;
                        // The Tag must be set before the menu opens, because the image handlers
                        // read the Image from ContextMenu.Tag when an item is clicked.
                        ctrResCntMenu!.Tag = hitTestResult.VisualHit;
                        ctrResCntMenu.IsOpen = true;

                        // Marking the event handled keeps the text box's default context menu from
                        // opening as well.
                        e.Handled = true;
                    } // if
                    else if (ExplanationText == wsbTextBoxAsRichTextBox)
                    {
                        var ctrResCntMenu = this.FindResource("rtbContextMenuExplanation") as ContextMenu;
                        ctrResCntMenu!.Tag = hitTestResult.VisualHit;
                        ctrResCntMenu.IsOpen = true;

                        e.Handled = true;
                    } // else if
                } // if
            } // if
        }

        private void AddDependency_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is MenuItem ctrMenuItem)
                if (ctrMenuItem.Parent is ContextMenu ctrContextMenu)
                    if (ctrContextMenu.Tag is Image ctrImage)
                    {
                        // The image's Source is cast to BitmapImage and added to the question's
                        // dependencies.
                        if (this.DataContext as DataClass.Question2 is DataClass.Question2 dgeExam)
                            dgeExam.Dependencies.AddImage((BitmapImage)ctrImage.Source);
                    } // if
        }

        private void Splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Stores the row's current height so OnDataContextChanged can restore it for the next
            // question.
            RowDefinition? left = LayoutGrid.RowDefinitions[1];
            if (left != null)
                DataClass.AppState.Instance.PreviewWidth = left.Height.Value;
        }

        /// <summary>
        /// Like ScaleImage_Click, the ContextMenu is the clicked item's grandparent; the zoom is
        /// chosen in a modal window instead of from a Tag.
        /// </summary>
        private void ResizeImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not MenuItem ctrMenuItemImgSize)
                return;
            if ((sender as MenuItem)!.Parent is not MenuItem)
                return;
            if (((sender as MenuItem)!.Parent as MenuItem)!.Parent is not ContextMenu ctrCntMenu)
                return;
            if (ctrCntMenu.Tag is not Image ctrImage)
                return;

            ExamCreator.Windows.ImageZoomWindow wsImageResize = new Windows.ImageZoomWindow();
            // Setting Owner keeps the modal zoom window tied to the main window while it is open.
            wsImageResize.Owner = DataClass.AppState.Instance.MainWindow;
            wsImageResize.SourceImage.Source = ctrImage.Source;
            wsImageResize.ShowDialog();

            // A zoom of exactly 1 leaves the image untouched; any other value scales both
            // arguments equally.
            if (wsImageResize.SelectedZoom != 1)
                ServiceClasses.ImageHelper.ScaleImageControl(ctrImage, wsImageResize.SelectedZoom, wsImageResize.SelectedZoom);
        }

        /// <summary>
        /// Any actual edit to the question text switches the application into test mode, and
        /// ExplanationText_TextChanged does the same for the explanation.
        /// </summary>
        private void QuestionText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (0 < e.Changes.Count)
            {
                DataClass.AppState.EnableTestMode();
            } // if

            return;
        }

        private void ExplanationText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (0 < e.Changes.Count)
            {
                DataClass.AppState.EnableTestMode();
            } // if

            return;
        }
    }
}
