/*
 * Code-behind for a question node in the document tree, whose context menu changes, adds, copies,
 * cuts, pastes or deletes questions. Each handler first checks that DataContext is a Question2 and
 * otherwise does nothing. Handlers that need the surrounding list find the question's parent with
 * SelectedExam.FindParentOf, take its Result, and work on that parent's Questions. Edits are
 * followed by AppState.EnableTestMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;

namespace ExamCreator.Controls.Document_Tree;

public partial class QuestionNodeView
{
    public QuestionNodeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A WPF TreeView does not select an item on right-click, so the item found from the click's
    /// original source is selected here and the menu acts on the node clicked; if none is found,
    /// the selection stays as it was.
    /// </summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        var treeViewItem = RichTextHelper.FindTreeItem(e.OriginalSource as DependencyObject);
        if (treeViewItem != null) treeViewItem.IsSelected = true;
    }

    /// <summary>
    /// The six ChangeTo handlers differ only in the QuestionKind they pass on.
    /// </summary>
    private void ChangeToHeading_Click(object sender, RoutedEventArgs e)
    {
        ChangeQuestionType(QuestionKind.Heading);
    }

    private void ChangeToParagraph_Click(object sender, RoutedEventArgs e)
    {
        ChangeQuestionType(QuestionKind.Paragraph2);
    }

    private void ChangeToTable_Click(object sender, RoutedEventArgs e)
    {
        ChangeQuestionType(QuestionKind.Table2);
    }

    private void ChangeToImage_Click(object sender, RoutedEventArgs e)
    {
        ChangeQuestionType(QuestionKind.Image2);
    }

    private void ChangeToNote_Click(object sender, RoutedEventArgs e)
    {
        ChangeQuestionType(QuestionKind.Note);
    }

    private void ChangeToFooter_Click(object sender, RoutedEventArgs e)
    {
        ChangeQuestionType(QuestionKind.Footer);
    }

    /// <summary>
    /// Changes the kind of the bound question through its own ChangeType, then enables test mode
    /// and, unlike the Add handlers, also calls RefreshSelection.
    /// </summary>
    private void ChangeQuestionType(QuestionKind type)
    {
        if (DataContext is Question2 question)
        {
            question.ChangeType(type);
            AppState.EnableTestMode();
            AppState.Instance.RefreshSelection();
        }
    }

    /// <summary>
    /// The new heading goes into the block that holds this question, with placement left to
    /// ExamFactory.AddQuestion; if the parent is not a QuestionBlock, nothing is added and test
    /// mode is not enabled. The other Add handlers repeat these steps with another QuestionKind.
    /// </summary>
    private void AddHeading_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is Question2 question)
        {
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                ExamFactory.AddQuestion(block,
                    QuestionKind.Heading);
                AppState.EnableTestMode();
            }
        }
    }

    private void AddParagraph_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is Question2 question)
        {
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                ExamFactory.AddQuestion(block,
                    QuestionKind.Paragraph2);
                AppState.EnableTestMode();
            }
        }
    }

    private void AddTable_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is Question2 question)
        {
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                ExamFactory.AddQuestion(block,
                    QuestionKind.Table2);
                AppState.EnableTestMode();
            }
        }
    }

    private void AddImage_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is Question2 question)
        {
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                ExamFactory.AddQuestion(block,
                    QuestionKind.Image2);
                AppState.EnableTestMode();
            }
        }
    }

    private void AddNote_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is Question2 question)
        {
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                ExamFactory.AddQuestion(block,
                    QuestionKind.Note);
                AppState.EnableTestMode();
            }
        }
    }

    private void AddFooter_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is Question2 question)
        {
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                ExamFactory.AddQuestion(block,
                    QuestionKind.Footer);
                AppState.EnableTestMode();
            }
        }
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // Kopieren 
        if (DataContext is Question2 question)
        {
            // The wait cursor is shown only for the duration of the copy; Cut passes the same
            // false argument.
            Mouse.SetCursor(Cursors.Wait);
            RichTextHelper.CopyItemToClipboard(question, false);
            Mouse.SetCursor(Cursors.Arrow);
        }
    }

    private void Cut_Click(object sender, RoutedEventArgs e)
    {
        // Ausschneiden
        if (DataContext is Question2 question)
        {
            // Cut copies first and then removes the question straight from the block's Questions,
            // not through ExamFactory.RemoveQuestion as Delete does, and asks no confirmation; if
            // the parent is not a QuestionBlock, the question is copied but stays.
            Mouse.SetCursor(Cursors.Wait);
            RichTextHelper.CopyItemToClipboard(question, false);
            var parent = AppState.Instance.SelectedExam
                .FindParentOf(question).Result;
            if (parent is QuestionBlock block)
            {
                block.Questions.Remove(question);
                AppState.EnableTestMode();
            }

            Mouse.SetCursor(Cursors.Arrow);
        }
    }

    private void Paste_Click(object sender, RoutedEventArgs e)
    {
        // Einfügen
        if (DataContext is Question2 question)
        {
            try
            {
                var parent = AppState.Instance.SelectedExam
                    .FindParentOf(question).Result;
                if (parent is QuestionBlock block)
                {
                    var paste = RichTextHelper.PasteItemsFromClipboard(block);
                    // Pasted items go in before this question in clipboard order: with the
                    // question at index 2 and two items, they land at 2 and 3 and the question
                    // moves to 4. If the question is not in the block, insertion starts before the
                    // current last entry.
                    var index = block.Questions.IndexOf(question);
                    if (-1 == index) index = block.Questions.Count - 1;
                    if (paste != null && 0 < paste.Count)
                        foreach (var item in paste)
                        {
                            block.Questions.Insert(index++, item);
                            // Test mode is enabled once per inserted item; a null or empty paste
                            // inserts nothing and leaves it untouched.
                            AppState.EnableTestMode();
                        }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup, the clipboard read or the inserts are logged and not
                // rethrown, so items inserted before a failure stay in place.
                RichTextHelper.LogException(ex);
            }
        }
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        // Löschen
        if (DataContext is Question2 question)
        {
            // No is the default button, so pressing Enter keeps the question.
            var result = MessageBox.Show(Properties.Resources.Text_QuestionDeleteQuestion, Properties.Resources.AppName,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (MessageBoxResult.Yes == result)
            {
                var parent = AppState.Instance.SelectedExam
                    .FindParentOf(question).Result;
                // Questions in a block are removed through ExamFactory.RemoveQuestion, while one
                // whose parent is the Exam itself is taken straight out of exam.Questions; any
                // other parent leaves the question in place.
                if (parent is QuestionBlock block)
                {
                    ExamFactory.RemoveQuestion(block, question);
                    AppState.EnableTestMode();
                }
                else if (parent is Exam exam)
                {
                    exam.Questions.Remove(question);
                    AppState.EnableTestMode();
                }
            }
        }
    }
} // class QuestionNodeView
