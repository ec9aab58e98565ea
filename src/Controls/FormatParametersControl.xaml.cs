/*
 * Edits the pattern lists held in the static DocumentBuilder.PatternSettings, showing each list in
 * its own text box with one entry per line. On Loaded, each box is filled by joining its list with
 * CRLF. applyDatas reverses this: it splits each box on CRLF, replaces every list and then calls
 * SaveAll. Because Loaded can fire again when the control re-enters the visual tree, any edits not
 * yet applied are then overwritten from the settings. The round trip keeps order and duplicates
 * but drops blank lines.
 */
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

        private void FormatParametersControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Joining with "\r\n" matches the separator applyDatas splits on, so unchanged text
            // maps back to the same list; an entry that itself contains "\r\n" would come back as
            // two entries, and an empty entry would vanish.
            questionsTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.QuestionEntries);
            exhibitsTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.ExhibitEntries);
            referencesTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.ReferenceEntries);
            testletsTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.TestletEntries);
            answersTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.AnswerEntries);
            correctAnswersTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.CorrectAnswerEntries);
            sectionsTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.SectionEntries);
            explanationsTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.ExplanationEntries);
            nameTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.NameEntries);
            numberTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.NumberEntries);
            dateTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.DateEntries);
            versionTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.VersionEntries);
            passingScoreTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.ScoreEntries);
            timeLimitTextBox.Text = String.Join("\r\n", DocumentBuilder.PatternSettings.TimeEntries);
        }

        /// <summary>
        /// Each list is replaced outright by the content of its box, so calling this before Loaded
        /// has filled the boxes would store whatever the boxes held at that moment.
        /// </summary>
        internal void applyDatas()
        {
            // Only "\r\n" separates entries, so a lone "\n" does not split. RemoveEmptyEntries
            // drops blank lines, but whitespace-only lines and surrounding spaces are kept:
            // "a\r\n\r\n b" gives ["a", " b"], and an empty box gives an empty list.
            DocumentBuilder.PatternSettings.QuestionEntries = questionsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.ExhibitEntries = exhibitsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.ReferenceEntries = referencesTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.AnswerEntries = answersTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.CorrectAnswerEntries = correctAnswersTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.SectionEntries = sectionsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.ExplanationEntries = explanationsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.TestletEntries = testletsTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.NameEntries = nameTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.NumberEntries = numberTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.DateEntries = dateTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.VersionEntries = versionTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.ScoreEntries = passingScoreTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            DocumentBuilder.PatternSettings.TimeEntries = timeLimitTextBox.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // SaveAll is called only after all fourteen lists are assigned, so it sees the
            // complete new set.
            DocumentBuilder.PatternSettings.SaveAll();
        }
    }
}
