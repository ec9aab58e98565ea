/*
 * Does for a QuestionBlock what PassageControl does for an exam, without a passage box. On every
 * DataContext change, the existing QuestionItemControls are unbound and removed, and when the
 * context is a QuestionBlock, one item is built for each of its questions in order. unbind only
 * unbinds the items.
 */
namespace ExamCreator.Controls.Import_Parts
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///Логика взаимодействия для QuestionListControl.xaml
    /// </summary>
    public partial class QuestionListControl : UserControl
    {
        public QuestionListControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing before the type check means a DataContext that is not a QuestionBlock
            // leaves an empty list.
            ClearQuestions();
            DataClass.QuestionBlock list = DataContext as DataClass.QuestionBlock;
            if (list == null) { return; }
            UpdateQuestions();
        }
        private void ClearQuestions()
        {
            // Every child of ItemsPanel must be a QuestionItemControl, because this loop casts
            // each one.
            foreach (QuestionItemControl item in ItemsPanel.Children)
            {
                item.Unbind();
            }
            ItemsPanel.Children.Clear();
        }

        private void UpdateQuestions()
        {
            ClearQuestions();
            DataClass.QuestionBlock list = DataContext as DataClass.QuestionBlock;
            if (list == null) { return; }
            foreach (DataClass.Question2 ques in list.Questions)
            {
                QuestionItemControl cntrl = new QuestionItemControl();
                cntrl.DataContext = ques;
                ItemsPanel.Children.Add(cntrl);
            }
        }
        /// <summary>
        /// The items stay in ItemsPanel after this; the next DataContext change removes them, and
        /// ClearQuestions calls Unbind on each of them again.
        /// </summary>
        internal void unbind()
        {
            foreach (QuestionItemControl ctl in ItemsPanel.Children)
            {
                ctl.Unbind();
            }
        }
    }
}
