/*
 * Edits the pattern entry lists held in PatternSettings, using one multi-line text box per list
 * with one entry per line. On load, each list is joined with CRLF into its box; SaveLines splits
 * every box back on CRLF, replaces the matching list and then persists everything with a single
 * SaveAll call. The box-to-list pairing must match in both methods, and boxes 03 and 04 are paired
 * out of numeric order (03 testlets, 04 references). Because OnLoaded rereads the settings each
 * time the control loads, edits not passed through SaveLines are replaced by the stored lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using static ExamCreator.ServiceClasses.DocumentBuilder;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for LinesEditor.xaml
    /// </summary>
    public partial class LinesEditor : UserControl
    {
        public LinesEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For example, a list holding "Q" and "Question" shows as two lines, and an empty list
        /// gives an empty box.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Need to NewLine strings
            ItemsTextBox01.Text =
                string.Join("\r\n", PatternSettings.QuestionEntries);
            ItemsTextBox02.Text =
                string.Join("\r\n", PatternSettings.ExhibitEntries);
            ItemsTextBox04.Text =
                string.Join("\r\n", PatternSettings.ReferenceEntries);
            ItemsTextBox03.Text =
                string.Join("\r\n", PatternSettings.TestletEntries);

            ItemsTextBox05.Text =
                string.Join("\r\n", PatternSettings.AnswerEntries);
            ItemsTextBox06.Text =
                string.Join("\r\n", PatternSettings.CorrectAnswerEntries);
            ItemsTextBox07.Text =
                string.Join("\r\n", PatternSettings.SectionEntries);
            ItemsTextBox08.Text =
                string.Join("\r\n", PatternSettings.ExplanationEntries);
            ItemsTextBox09.Text =
                string.Join("\r\n", PatternSettings.NameEntries);
            ItemsTextBox10.Text =
                string.Join("\r\n", PatternSettings.NumberEntries);
            ItemsTextBox11.Text =
                string.Join("\r\n", PatternSettings.DateEntries);

            ItemsTextBox12.Text =
                string.Join("\r\n", PatternSettings.VersionEntries);
            ItemsTextBox13.Text =
                string.Join("\r\n", PatternSettings.ScoreEntries);
            ItemsTextBox14.Text =
                string.Join("\r\n", PatternSettings.TimeEntries);
        }
        /// <summary>
        /// Nothing in this control calls it, so the owner decides when edits are kept. Only the
        /// exact "\r\n" sequence splits entries, so a lone "\n" stays inside one entry.
        /// RemoveEmptyEntries drops blank lines, so "A\r\n\r\nB\r\n" becomes ["A", "B"], but a line
        /// of spaces is kept as an entry. Every list is reassigned before saving, so an emptied box
        /// stores an empty list.
        /// </summary>
        internal void SaveLines()
        {
            // Need to NewLine strings
            PatternSettings.QuestionEntries =
                ItemsTextBox01.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.ExhibitEntries =
                ItemsTextBox02.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.ReferenceEntries =
                ItemsTextBox04.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.TestletEntries =
                ItemsTextBox03.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            PatternSettings.AnswerEntries =
                ItemsTextBox05.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.CorrectAnswerEntries =
                ItemsTextBox06.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.SectionEntries =
                ItemsTextBox07.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.ExplanationEntries =
                ItemsTextBox08.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.NameEntries =
                ItemsTextBox09.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.NumberEntries =
                ItemsTextBox10.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.DateEntries =
                ItemsTextBox11.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            PatternSettings.VersionEntries =
                ItemsTextBox12.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.ScoreEntries =
                ItemsTextBox13.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.TimeEntries =
                ItemsTextBox14.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Runs once after all fourteen lists are assigned, so each save writes the full set of
            // edits together.
            PatternSettings.SaveAll();
        }
    }
}
