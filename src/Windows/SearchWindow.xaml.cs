/*
 * Searches the rich text of every question under the selected exam for the search box text and
 * lists one link per hit. For each exam, the questions inside its blocks and its own top-level
 * questions are checked the same way: question text, explanation, and the answers of Paragraph2
 * and Heading questions. Enter starts a search and Escape closes the window. Picking a result asks
 * the main window to navigate to that question.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ExamCreator.Windows
{
    /// <summary>
    /// Interaction logic for SearchWindow.xaml
    /// </summary>
    public partial class SearchWindow : Window
    {
        /// <summary>
        /// Backing list for ResultsList. It is refilled in place, so the binding is reset after
        /// each search to show the new items.
        /// </summary>
        public List<QuestionLink> Results = new List<QuestionLink>();
        private bool isSearching = false;

        public SearchWindow()
        {
            InitializeComponent();

            Results.Clear();
            ResultsList.ItemsSource = Results;
            ProgressPanel.Visibility = Visibility.Collapsed;

            SearchBox.Focus();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Rejects a second search while one is running, and ignores empty text without
            // clearing the earlier results.
            if (true == isSearching) return;
            if (string.IsNullOrEmpty(SearchBox.Text)) return;

            isSearching = true;

            Results.Clear();
            // The count panel stays hidden until the new count is ready.
            ProgressPanel.Visibility = Visibility.Collapsed;
            foreach (Exam exam in AppState.Instance.SelectedExam.Questions)
            {
                foreach (QuestionBlock block in exam.Items)
                {
                    foreach (Question2 question in block.Questions)
                    {
                        // One link is added per matching field, so a question whose text and
                        // explanation both match appears twice in the list.
                        if (RichTextHelper.ContainsText(question.QuestionDocument, SearchBox.Text))
                        {
                            Results.Add(new QuestionLink() { Question = question, Field = TextUtilities.DecryptText("vPckS1yoVZCNFpf0Ffyqhg==") });
                        }
                        if (RichTextHelper.ContainsText(question.ExplanationDocument, SearchBox.Text))
                        {
                            Results.Add(new QuestionLink() { Question = question, Field = TextUtilities.DecryptText("W2xZNmt2SHJhUE27TA6+OQ==") });
                        }
                        // Answers are searched only for these two kinds, and each matching answer
                        // adds its own link.
                        if (question.Type == QuestionKind.Paragraph2 || question.Type == QuestionKind.Heading)
                        {
                            foreach (AnswerOption answer in question.Answers)
                            {
                                if (RichTextHelper.ContainsText(answer.Document, SearchBox.Text))
                                {
                                    Results.Add(new QuestionLink() { Question = question, Field = TextUtilities.DecryptText("N8EWBE0yzqWBCH7svDn5EA==") });
                                }
                            }
                        }
                    }
                }

                foreach (Question2 question in exam.Questions)
                {
                    if (RichTextHelper.ContainsText(question.QuestionDocument, SearchBox.Text))
                    {
                        Results.Add(new QuestionLink() { Question = question, Field = TextUtilities.DecryptText("vPckS1yoVZCNFpf0Ffyqhg==") });
                    }
                    if (RichTextHelper.ContainsText(question.ExplanationDocument, SearchBox.Text))
                    {
                        Results.Add(new QuestionLink() { Question = question, Field = TextUtilities.DecryptText("W2xZNmt2SHJhUE27TA6+OQ==") });
                    }
                    if (question.Type == QuestionKind.Paragraph2 || question.Type == QuestionKind.Heading)
                    {
                        foreach (AnswerOption answer in question.Answers)
                        {
                            if (RichTextHelper.ContainsText(answer.Document, SearchBox.Text))
                            {
                                Results.Add(new QuestionLink() { Question = question, Field = TextUtilities.DecryptText("N8EWBE0yzqWBCH7svDn5EA==") });
                            }
                        }
                    }
                }
            }

            // List<T> raises no change notifications, so clearing and reassigning ItemsSource
            // makes the list rebind to the new contents.
            ResultsList.ItemsSource = null;
            ResultsList.ItemsSource = Results;
            // The count replaces the {{COUNT}} placeholder in the resource text; for example, 3
            // hits substitute "3".
            ResultCountText.Text = Properties.Resources.TextSearchResult.Replace("{{COUNT}}", "" + Results.Count);
            ProgressPanel.Visibility = Visibility.Visible;

            isSearching = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void FooterCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ResultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionLink selected = ResultsList.SelectedItem as QuestionLink;
            if (null == selected) return;
            // Navigation happens on every selection change, so moving through the list jumps the
            // main window to each question in turn.
            AppState.Instance.MainWindow.NavigateTo(selected.Question, null);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key) Close();
            // The click handler ignores its event arguments, so passing null is enough to run the
            // search from the keyboard.
            if (Key.Return == e.Key) SearchButton_Click(this, null);
        }
    }
}
