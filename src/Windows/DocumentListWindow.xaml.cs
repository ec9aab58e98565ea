/*
 * Lists the registered images and lets the user delete one everywhere it is used in the selected
 * exam, or double-click one to jump to the first place it appears. The nested view model holds a
 * snapshot of ImageRegistry.Images and a busy flag. The list is filled when the window loads and
 * refilled after each deletion. Deletion and navigation walk the same structure: the selected
 * exam's own document, then each Exam in its Questions, first the Items (Exam3 pages with their
 * sections and child nodes, and QuestionBlock questions), then the exam's extra questions.
 * ContainsId does the per-document search that navigation relies on.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace ExamCreator.Windows
{
    public partial class DocumentListWindow
    {
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        private static string _L(string _l)
        {
            return _l;
        }
        /// <summary>
        /// Created once with the window; the constructor hands this instance to DataContext, so
        /// assigning a new view model later would not rebind the XAML.
        /// </summary>
        public WindowViewModel ViewModel { get; set; } = new WindowViewModel();

        public DocumentListWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the bindings declared in XAML resolve against the
            // view model.
            DataContext = ViewModel;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The list is filled here rather than in the constructor, so it reflects the registry
            // as it is when the window is shown.
            ViewModel.ReloadItems();
        }

        private void OnItemsKeyUp(object sender, KeyEventArgs e)
        {
            // Handled on key release; Delete and Backspace both run the same confirmed delete path
            // as the delete button.
            if (e.Key == Key.Delete || e.Key == Key.Back)
                DeleteSelectedItem();
            if (e.Key == Key.Escape)
                Close();
        }

        private void DeleteSelectedItem()
        {
            // Returns silently when nothing is selected or the selection is not an ImageItem.
            if (!(ItemsListBox.SelectedItem is ImageItem image))
                return;
            // Only an explicit No cancels; answering Yes continues to strip the image from every
            // document.
            if (MessageBox.Show(Properties.Resources.TextQuestionDeleteImage, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) { return; }
            // The exam's top-level document is cleaned first, then every nested document below it.
            FlowDocumentHelper.RemoveImage(AppState.Instance.SelectedExam.Document, image);
            foreach (Exam exam in AppState.Instance.SelectedExam.Questions)
            {
                foreach (object paragraphEntity in exam.Items)
                {
                    // For a page, the page document, the section documents of Page-kind sections,
                    // every child node document and the page's highlight id set are all cleaned.
                    if (paragraphEntity is Exam3 examPage)
                    {
                        FlowDocumentHelper.RemoveImage(examPage.Document, image);
                        // remove any errors or page list associated with this image
                        foreach (ContentNode errors in examPage.Sections)
                        {
                            // A section's own document is cleaned only when its Kind is Page, but
                            // its children are cleaned whatever the section's kind.
                            if (errors.Kind == ContentNode.NodeKind.Page) FlowDocumentHelper.RemoveImage(errors.Document, image);
                            foreach (ContentNode page in errors.Children)
                            {
                                FlowDocumentHelper.RemoveImage(page.Document, image);
                            }
                        }
                        // remove highlights if any
                        examPage.Service.Images.Remove(image.Id);
                        // A page cannot also be a QuestionBlock, so the rest of the loop body is
                        // skipped.
                        continue;
                    }
                    if (!(paragraphEntity is QuestionBlock questionBlock))
                        continue;
                    // Each question loses the image from its question and explanation documents
                    // and its Dependencies id set; what else is cleared depends on the type.
                    foreach (Question2 query in questionBlock.Questions)
                    {
                        // Remove this image from the question and its explanation
                        FlowDocumentHelper.RemoveImage(query.QuestionDocument, image);
                        FlowDocumentHelper.RemoveImage(query.ExplanationDocument, image);
                        query.Dependencies.Images.Remove(image.Id);
                        // Heading and Paragraph2 questions have their answer documents cleaned;
                        // for every other type only the ImageId field is reset, and only when it
                        // equals this image's id.
                        if (query.Type == QuestionKind.Heading ||
                        query.Type == QuestionKind.Paragraph2)
                        {
                            foreach (AnswerOption ans in query.Answers)
                            {
                                FlowDocumentHelper.RemoveImage(ans.Document, image);
                            }
                        }
                        else // If Multiple choice then this is a answer image
                        if (query.ImageId == image.Id)
                            query.ImageId = Guid.Empty;
                    }
                }
                // The exam's extra questions are cleaned the same way.
                foreach (Question2 query in exam.Questions)
                {
                    // The exam's extra questions go through the same steps as the questions inside
                    // its QuestionBlocks.
                    FlowDocumentHelper.RemoveImage(query.QuestionDocument, image);
                    FlowDocumentHelper.RemoveImage(query.ExplanationDocument, image);
                    query.Dependencies.Images.Remove(image.Id);
                    if (query.Type == QuestionKind.Heading ||
                    query.Type == QuestionKind.Paragraph2)
                    {
                        foreach (AnswerOption ans in query.Answers)
                        {
                            FlowDocumentHelper.RemoveImage(ans.Document, image);
                        }
                    }
                    else if (query.ImageId == image.Id)
                        query.ImageId = Guid.Empty;
                }
            }
            // The registry entry is removed only after every document reference is gone, and
            // ReloadItems then rebuilds the snapshot so the removed image disappears from the
            // list.
            ImageRegistry.Images.Remove(image);
            ViewModel.ReloadItems();
        }

        private void OnItemsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The flag blocks a second double-click from starting another search while one is
            // still running; every exit path below resets it.
            if (ViewModel.IsBusy)
                return;
            ViewModel.IsBusy = true;
            try
            {
                // Search order decides which place wins when the image is used several times: the
                // exam document first, then each exam's pages and question blocks in item order,
                // then its extra questions.
                if (ItemsListBox.SelectedItem is ImageItem image)
                {
                    // Check the test questions
                    if (ContainsId(ExamCreator.DataClass.AppState.Instance.SelectedExam.Document, image.Id))
                    {
                        // A hit in the exam's own document navigates to the selected exam itself,
                        // with null as the second argument as in every other navigation call here.
                        ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(ExamCreator.DataClass.AppState.Instance.SelectedExam, null); // Goto TestQuestions
                        ViewModel.IsBusy = false;
                        return;
                    }

                    foreach (Exam exam in AppState.Instance.SelectedExam.Questions)
                    {
                        // Check page content
                        foreach (object paragraphEntity in exam.Items)
                        {
                            // Each check on a page navigates to the page itself: the page
                            // document, Page-kind section documents, all child node documents, and
                            // finally the page's highlight id set.
                            if (paragraphEntity is Exam3)
                            {
                                Exam3 examPage = paragraphEntity as Exam3;
                                // Check page content
                                if (ContainsId(examPage.Document, image.Id))
                                {
                                    ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(examPage, null); // Goto Page
                                    ViewModel.IsBusy = false;
                                    return;
                                }
                                // Check Errors - Errors and Pages List
                                foreach (ContentNode errors in examPage.Sections)
                                {
                                    if (errors.Kind == ContentNode.NodeKind.Page)
                                    {
                                        if (ContainsId(errors.Document, image.Id))
                                        {
                                            ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(examPage, null); // Goto Page
                                            ViewModel.IsBusy = false;
                                            return;
                                        }
                                    }
                                    // Check page list for errors
                                    foreach (ContentNode page in errors.Children)
                                    {
                                        if (ContainsId(page.Document, image.Id))
                                        {
                                            ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(examPage, null); // Goto Page
                                            ViewModel.IsBusy = false;
                                            return;
                                        }
                                    }
                                }
                                // check highlights
                                if (examPage.Service.Images.Contains(image.Id))
                                {
                                    ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(examPage, null); // Goto Page
                                    ViewModel.IsBusy = false;
                                    return;
                                }
                            }
                            // Checks run in this order: question document, explanation, ImageId,
                            // Dependencies ids, then every answer document. Unlike deletion,
                            // answer documents are searched for every question type.
                            if (paragraphEntity is QuestionBlock)
                            {
                                // Check Question content
                                foreach (Question2 query in (paragraphEntity as QuestionBlock).Questions)
                                {
                                    // Check Question content
                                    if (ContainsId(query.QuestionDocument, image.Id))
                                    {
                                        ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                        ViewModel.IsBusy = false;
                                        return;
                                    }
                                    // Check explanation
                                    if (ContainsId(query.ExplanationDocument, image.Id))
                                    {
                                        ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                        ViewModel.IsBusy = false;
                                        return;
                                    }
                                    // check for answer images
                                    if (query.ImageId == image.Id)
                                    {
                                        ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                        ViewModel.IsBusy = false;
                                        return;
                                    }
                                    // check highlights
                                    if (query.Dependencies.Images.Contains(image.Id))
                                    {
                                        ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                        ViewModel.IsBusy = false;
                                        return;
                                    }
                                    // check Multiple choice answers
                                    foreach (AnswerOption answ in query.Answers)
                                    {
                                        if (ContainsId(answ.Document, image.Id))
                                        {
                                            ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                            ViewModel.IsBusy = false;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        // Check extra questions
                        foreach (Question2 query in exam.Questions)
                        {
                            // check question images
                            if (ContainsId(query.QuestionDocument, image.Id))
                            {
                                ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                ViewModel.IsBusy = false;
                                return;
                            }
                            // check question explanation images
                            if (ContainsId(query.ExplanationDocument, image.Id))
                            {
                                ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                ViewModel.IsBusy = false;
                                return;
                            }
                            // check for answer images
                            if (query.ImageId == image.Id)
                            {
                                ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                ViewModel.IsBusy = false;
                                return;
                            }
                            // check highlights
                            if (query.Dependencies.Images.Contains(image.Id))
                            {
                                ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                ViewModel.IsBusy = false;
                                return;
                            }
                            // check Multiple choice answers
                            foreach (AnswerOption answ in query.Answers)
                            {
                                if (ContainsId(answ.Document, image.Id))
                                {
                                    ExamCreator.DataClass.AppState.Instance.MainWindow.NavigateTo(query, null); // Goto Test Question query
                                    ViewModel.IsBusy = false;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            // Reached when no match is found, or after the empty catch has swallowed an exception
            // from the search or the navigation, so the busy flag is always cleared.
            ViewModel.IsBusy = false;
        }

        /// <summary>
        /// Looks only at the document's top-level Paragraph blocks and their direct inlines;
        /// content inside lists, tables, sections or nested spans is not visited.
        /// </summary>
        public bool ContainsId(FlowDocument document, Guid id)
        {
            foreach (Block block in document.Blocks)
            {
                if (!(block is Paragraph))
                    continue;
                foreach (Inline inline in (block as Paragraph).Inlines)
                {
                    if (!(inline is InlineUIContainer c))
                        continue;
                    // A tag whose text parses to Guid.Empty, or does not parse at all, is skipped
                    // before the comparison.
                    if (Guid.Empty == ImageUtility.ParseGuidOrEmpty(c.Tag.ToString()))
                        continue;
                    // The tag is unboxed as a Guid, so it matches only when the container was
                    // tagged with a Guid value equal to the one searched for.
                    if ((Guid)c.Tag == id)
                        return true;
                }
            }
            return false;
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            // The button follows the same confirmation and cleanup path as the Delete and
            // Backspace keys.
            DeleteSelectedItem();
        }

        private void OnWindowKeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes the window from anywhere in it, not only from the list.
            if (e.Key == Key.Escape)
                Close();
        }

        public class WindowViewModel : ObservableObject
        {
            public int cols
            {
                get => _cols;
                // Each property setter goes through setProperty on the ObservableObject base.
                set => setProperty(ref _cols, value);
            }

            /// <summary>
            /// Set and cleared by the double-click handler to guard against re-entry.
            /// </summary>
            public bool IsBusy
            {
                get => _isBusy;
                set => setProperty(ref _isBusy, value);
            }

            /// <summary>
            /// The list's bound source; ReloadItems replaces the whole collection instead of
            /// editing it, so the change is assigned through the setter.
            /// </summary>
            public ObservableCollection<ImageItem> Exams
            {
                get => _exams;
                set => setProperty(ref _exams, value);
            }

            internal void ReloadItems()
            {
                // Copies the registry into a new collection, so registry changes made later stay
                // invisible until the next call.
                Exams = new ObservableCollection<ImageItem>(ImageRegistry.Images);
            }

            private int _cols = 0;
            private bool _isBusy = false;
            /// <summary>
            /// Starts empty, so the bound list shows nothing until the window's Loaded handler
            /// calls ReloadItems.
            /// </summary>
            private ObservableCollection<ImageItem> _exams = new ObservableCollection<ImageItem>();
        }
    }
}
