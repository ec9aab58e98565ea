using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for FormatParametersControl.xaml
    /// </summary>
    public partial class FormatParametersControl : UserControl
    {
        public FormatParametersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every Loaded event, which WPF can raise more than once, so unsaved edits are
        /// replaced by the stored lists each time. Each list is shown one keyword per line, joined
        /// with "\r\n" so that applyDatas can split it back.
        /// </summary>
        private void FormatParametersControl_Loaded(object sender, RoutedEventArgs e)
        {
            questionsTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsQuestions);
            exhibitsTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsExhibits);
            referencesTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsReferences);
            testletsTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsTeslets);
            answersTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsAnswers);
            correctAnswersTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsCorrectAnswers);
            sectionsTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsSections);
            explanationsTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsExplanations);
            nameTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsName);
            numberTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsNumber);
            dateTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsDate);
            versionTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsVersion);
            passingScoreTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsPassingScore);
            timeLimitTextBox.Text = String.Join("\r\n", FormatParameters.Instance.keywordsTimeLimit);
        }

        /// <summary>
        /// Replaces every keyword list with a new list built from its text box, then saves.
        /// Splitting is only on "\r\n" and drops empty entries: "Question\r\n\r\nQ:" gives
        /// ["Question", "Q:"], and an empty box gives an empty list. Lines are not trimmed, so a
        /// line of spaces is kept as a keyword. Text joined only by "\n" stays one entry.
        /// </summary>
        internal void applyDatas()
        {
            FormatParameters.Instance.keywordsQuestions = questionsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsExhibits = exhibitsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsReferences = referencesTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsAnswers = answersTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsCorrectAnswers = correctAnswersTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsSections = sectionsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsExplanations = explanationsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsTeslets = testletsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsName = nameTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsNumber = numberTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsDate = dateTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsVersion = versionTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsPassingScore = passingScoreTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            FormatParameters.Instance.keywordsTimeLimit = timeLimitTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Saves only after all fourteen lists are assigned, so the saved data never mixes old
            // and new lists.
            FormatParameters.Instance.saveData();
        }
    }
}
