/*
 * Shows one Question2: its question text, its explanation and a panel of answer controls whose
 * type depends on the question kind. On a DataContext change, the two text boxes are first
 * detached and then, for a Question2, bound to it. The answers are then rebuilt, sorted by Symbol,
 * and the explanation box and label are collapsed when the explanation has no blocks. Unbind
 * detaches the text boxes, replaces their documents, unbinds the answer editors and empties the
 * panel. PassageControl and QuestionListControl call it before removing an item.
 */
namespace ExamCreator.Controls.Import_Parts
{
    using System;
using System.Linq;
using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    ///Логика взаимодействия для QuestionItemControl.xaml
    /// </summary>
    public partial class QuestionItemControl : UserControl
    {
        public QuestionItemControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first means a DataContext that is not a Question2 leaves both boxes
            // unbound.
            QuestionBox.DataContext = null;
            ExplanationBox.DataContext = null;

            DataClass.Question2 data = DataContext as DataClass.Question2;
            if (data == null) { return; }

            QuestionBox.DataContext = DataContext;
            ExplanationBox.DataContext = DataContext;
            UpdateAnswers();
            // An ExplanationDocument with zero blocks hides both the explanation box and its
            // label.
            if(data.ExplanationDocument.Blocks.Count == 0)
            {
                ExplanationBox.Visibility = Visibility.Collapsed;
                ExplanationLabel.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateAnswers()
        {
            // Only the two editor types are unbound before removal; AnswerItemControl children are
            // simply cleared.
            foreach (object item in AnswersPanel.Children)
            {
                if (item is Controls.Answers.RadioAnswerEditor)
                {
                    (item as Controls.Answers.RadioAnswerEditor).unbind();
                }
                else if (item is Controls.Answers.RichAnswerEditor)
                {
                    (item as Controls.Answers.RichAnswerEditor).unbind();
                }
            }
            AnswersPanel.Children.Clear();

            DataClass.Question2 data = DataContext as DataClass.Question2;
            if (data == null) { return; }

            string randomKey = ServiceClasses.TextUtilities.GenerateRandomString(10, ServiceClasses.TextUtilities.RandomGeneratorTypes.LettersDigits);
            // Answers are shown sorted by Symbol, so symbols stored as C, A, B are shown as A, B,
            // C.
            foreach (DataClass.AnswerOption ans in data.Answers.OrderBy(x => x.Symbol))
            {
                // Paragraph2 allows several correct symbols, tested with Contains. Heading allows
                // exactly one, tested with equality. Any other kind gets a plain item with no
                // correct mark.
                if (data.Type == DataClass.QuestionKind.Paragraph2)
                {
                    Controls.Answers.RichAnswerEditor cntrl = new Controls.Answers.RichAnswerEditor();
                    cntrl.CorrectCheckBox.IsChecked = data.RightAnswers.Contains(ans.Symbol);
                    // A disabled checkbox and a hidden action button leave the editor for display
                    // only; the correct mark cannot be changed here.
                    cntrl.CorrectCheckBox.IsEnabled = false;
                    cntrl.ActionButton.Visibility = Visibility.Collapsed;
                    cntrl.DataContext = ans;
                    AnswersPanel.Children.Add(cntrl);
                }
                else if (data.Type == DataClass.QuestionKind.Heading)
                {
                    Controls.Answers.RadioAnswerEditor cntrl = new Controls.Answers.RadioAnswerEditor();
                    // For example, RightAnswers "B" checks only the radio for symbol B.
                    cntrl.CorrectRadio.IsChecked = data.RightAnswers == ans.Symbol;
                    cntrl.CorrectRadio.IsEnabled = false;
                    cntrl.ActionButton.Visibility = Visibility.Collapsed;
                    cntrl.DataContext = ans;
                    AnswersPanel.Children.Add(cntrl);
                }
                else
                {
                    // The plain item only has its delete button hidden.
                    Controls.Answers.AnswerItemControl cntrl = new Controls.Answers.AnswerItemControl();
                    cntrl.DeleteButton.Visibility = Visibility.Collapsed;
                    cntrl.DataContext = ans;
                    AnswersPanel.Children.Add(cntrl);
                }
            }

        }

        public void Unbind()
        {
            // The contexts are cleared before the documents are replaced with new empty ones, so
            // the boxes end up holding no Question2 and showing nothing.
            QuestionBox.DataContext = null;
            ExplanationBox.DataContext = null;
            QuestionBox.Document = new FlowDocument();
            ExplanationBox.Document = new FlowDocument();
            foreach (object item in AnswersPanel.Children)
            {
                if (item is Controls.Answers.RadioAnswerEditor)
                {
                    (item as Controls.Answers.RadioAnswerEditor).unbind();
                }
                else if (item is Controls.Answers.RichAnswerEditor)
                {
                    (item as Controls.Answers.RichAnswerEditor).unbind();
                }
            }
            // Unlike the unbind methods of the two list controls, this also empties the panel.
            AnswersPanel.Children.Clear();
        }
    }
}
