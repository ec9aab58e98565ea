/*
 * Shows an Exam3 as a passage followed by one QuestionItemControl for each of its questions. On
 * every DataContext change, the old question items are unbound and removed, PassageBox is reset,
 * and then, if the context is an Exam3, PassageBox gets the exam and the items are rebuilt. unbind
 * gives PassageBox a new empty document and unbinds the items but leaves them in the panel.
 */
namespace ExamCreator.Controls.Import_Parts
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    ///Логика взаимодействия для PassageControl.xaml
    /// </summary>
    public partial class PassageControl : UserControl
    {
        public PassageControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ClearQuestions();
            // Resetting before the type check means a DataContext that is not an Exam3 leaves an
            // empty view rather than the previous exam.
            PassageBox.DataContext = null;
            DataClass.Exam3 list = DataContext as DataClass.Exam3;
            if (list == null) { return; }
            PassageBox.DataContext = list;
            UpdateQuestions();
        }
        private void ClearQuestions()
        {

            // Only QuestionItemControl children may go into ItemsPanel, because this loop casts
            // every child to that type.
            foreach (QuestionItemControl item in ItemsPanel.Children)
            {
                item.Unbind();
            }
            ItemsPanel.Children.Clear();
        }

        private void UpdateQuestions()
        {
            // Clears again itself, so it can also be called on its own and not only after a
            // DataContext change.
            ClearQuestions();
            DataClass.Exam3 list = DataContext as DataClass.Exam3;
            if (list == null) { return; }
            foreach (DataClass.Question2 ques in list.Questions)
            {
                QuestionItemControl cntrl = new QuestionItemControl();
                cntrl.DataContext = ques;
                ItemsPanel.Children.Add(cntrl);
            }
        }

        internal void unbind()
        {
            // A new empty FlowDocument replaces whatever PassageBox showed; the question items are
            // unbound but not removed from ItemsPanel.
            PassageBox.Document = new FlowDocument();
            foreach (QuestionItemControl ctl in ItemsPanel.Children)
            {
                ctl.Unbind();
            }
        }
    }
}
