/*
 * Context menu for exam nodes in the tree. Opening it selects the tree item under the pointer. Its
 * commands add a testlet or a question set to the Exam that is the control's DataContext, or
 * delete that exam, and each completed change calls AppState.EnableTestMode.
 */
using System.Windows;
using System.Windows.Controls;
using ExamCreator.Properties;
using ExamCreator.ServiceClasses;
using ExamCreator.DataClass;

namespace ExamCreator.Controls.Document_Tree
{
    /// <summary>
    /// Interaction logic for TreeContextMenu.xaml
    /// </summary>
    public partial class TreeContextMenu : UserControl
    {
        public TreeContextMenu()
        {
            InitializeComponent();
        }

        private void UserControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DependencyObject d = e.OriginalSource as DependencyObject;
            // Selecting the node under the right-click makes the highlighted node the one the menu
            // was opened on.
            TreeViewItem treeItem = RichTextHelper.FindTreeItem(d);
            if (treeItem != null)
            {
                treeItem.IsSelected = true;
            }
        }

        private void NewTestletMenuItem_Click(object sender, RoutedEventArgs e)
        {
            /* Добавление в экзамен тестлета: */
            Exam exam = DataContext as Exam;

            // When the DataContext is not an Exam, such as a set or question node, the command
            // does nothing.
            if (exam != null)
            {
                ExamFactory.AddTextBlock(exam, Properties.Resources.Text_Testlet);
                AppState.EnableTestMode();
            }
        }

        private void NewQuestionSetMenuItem_Click(object sender, RoutedEventArgs e)
        {                      
            /* Добавление в экзамен набора вопросов: */
            Exam exam = DataContext as Exam;

            if (exam != null)
            {
                // The new set gets the localized default name from resources, as the testlet does
                // above.
                ExamFactory.AddQuestionSet(exam, Properties.Resources.Text_QuestionSet);
                AppState.EnableTestMode();
            }         
        }

        private void DeleteExamMenuItem_Click(object sender, RoutedEventArgs e)
        {
            /* Удаление экзамена: */
            Exam exam = DataContext as Exam;

            if (exam != null)
            {
                // Unlike the Delete-key prompt, this dialog defaults to No, so pressing Enter
                // keeps the exam.
                if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Text_QuestionDeleteExam, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    ExamFactory.RemoveExam(AppState.Instance.SelectedExam, exam);
                    AppState.EnableTestMode();
                }
            }
        }
    }
}
