/*
 * Rewrites imported RTF so that its bullet characters become spaces and the labels cached for each
 * import tag become bracketed markers. The caller puts RTF in ImportedText; the Loaded handler
 * hands it to a background worker, which loads it into an unseen WinForms RichTextBox and drives
 * every read and write of that box through the application dispatcher. When the worker finishes,
 * the rewritten RTF goes back into ImportedText and the dialog closes with true. A failure is
 * logged and shown, and the dialog closes with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ExamCreator.Properties;

namespace ExamCreator.Windows
{
    /// <summary>
    /// Interaction logic for ImportWindow.xaml
    /// </summary>
    public partial class ImportWindow : Window
    {
        public string ImportedText = "";
        public System.Windows.Documents.FlowDocument Document = null;

        /// <summary>
        /// OnClosing reads IsBusy on this worker to decide whether to detach the completion
        /// handler.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        public ImportWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            worker.WorkerSupportsCancellation = true;
            // ImportedText must already hold RTF when the window loads, because its value becomes
            // e.Argument in Worker_DoWork.
            worker.RunWorkerAsync(ImportedText);
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancellation is only requested; DoWork never checks it, so the worker runs to its
            // end and Cancelled stays false. Its completion is unhooked, so it cannot set
            // DialogResult on the closed window.
            if (worker.IsBusy) { worker.CancelAsync(); worker.RunWorkerCompleted -= Worker_RunWorkerCompleted; }
        }

        private void Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A failed run ends the dialog with false, so the caller parses nothing.
            if (null != e.Error)
            {
                ServiceClasses.RichTextHelper.LogException(e.Error);
                MessageBox.Show(e.Error.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                DialogResult = false;
                return;
            }
            // A null result leaves ImportedText unchanged; assigning DialogResult is what closes
            // the dialog.
            if (null != e.Result) ImportedText = e.Result.ToString();
            DialogResult = !e.Cancelled;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Each access to the editor goes through Dispatcher.Invoke, so it runs on the UI
                // thread while this worker thread blocks until it returns.
                System.Windows.Forms.RichTextBox editor = new System.Windows.Forms.RichTextBox();
                string text = e.Argument.ToString();
                Application.Current.Dispatcher.Invoke(new Action(() => { editor.Rtf = text; }));

                foreach (string textline in new string[] { "·", "•" })
                {
                    // The counter is decremented after each successful replacement, and the loop
                    // breaks once it drops below zero, so at most 1001 occurrences of each
                    // character are replaced (1000 down to -1).
                    int remaining = 1000;
                    bool found = false;
                    while (found = Application.Current.Dispatcher.Invoke(new Func<bool>(() => ReplaceText(0, textline, " ", editor)))) if (0 > --remaining) break;
                }

                // Tags are processed strictly in this order, and each tag's loop finishes before
                // the next starts, so markers inserted for earlier tags are part of the text
                // searched for later tags.
                ReplaceTags(editor, "exams", "\r\n[=e>>>=]\r\n");
                ReplaceTags(editor, "questions", "\r\n[=q>>>=]\r\n");
                ReplaceTags(editor, "answers", "\r\n[=abc>>>=]");
                ReplaceTags(editor, "sections", "\r\n[=s>>>=]:");
                ReplaceTags(editor, "correct-answers", "\r\n[=ca>>>=]:");
                ReplaceTags(editor, "explanations", "\r\n[=ex>>>=]\r\n");
                ReplaceTags(editor, "testlets", "\r\n[=tl>>>=]\r\n");
                ReplaceTags(editor, "qset", "\r\n[=qs>>>=]\r\n");

                // If any step throws, the exception reaches RunWorkerCompleted as e.Error.
                Application.Current.Dispatcher.Invoke(new Action(() => { e.Result = editor.Rtf; }));
                // Writes the plain text of the rewritten document to the console output.
                Application.Current.Dispatcher.Invoke(new Action(() => Console.WriteLine(editor.Text)));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Matches the cached records for the tag against the editor's current plain text and
        /// replaces the first match, then re-reads the text so the next pass sees the change. The
        /// loop ends when no match remains or ReplaceText reports no hit, so a label found in the
        /// plain text but missed by the whole-word, case-sensitive search stops the loop.
        /// </summary>
        private void ReplaceTags(System.Windows.Forms.RichTextBox editor, string tag, string replacement)
        {
            string currentText = "";

            currentText = Application.Current.Dispatcher.Invoke(new Func<string>(() => editor.Text));

            bool found = false;
            System.Collections.Generic.List<ExamCreator.ServiceClasses.Import.ImportOptions> matches = new System.Collections.Generic.List<ExamCreator.ServiceClasses.Import.ImportOptions>();
            do
            {
                found = false;

                matches = ExamCreator.ServiceClasses.DocumentBuilder.GetEnabledMatches(ExamCreator.ServiceClasses.Import.ImportCache.Instance.GetRecords(tag), currentText);
                if (0 < matches.Count)
                {
                    // The match's Priority is passed as the search start; ReplaceText falls back
                    // to 0 when that value lies past the end of the text.
                    found = Application.Current.Dispatcher.Invoke(new Func<bool>(() => ReplaceText(matches[0].Priority, matches[0].Label, replacement, editor)));

                    currentText = Application.Current.Dispatcher.Invoke(new Func<string>(() => editor.Text));
                }
                System.Threading.Thread.Sleep(1);
            } while ((null != matches && 0 < matches.Count) && found);
        }

        /// <summary>
        /// Searches from start for the trimmed label as a whole, case-matching word, selects
        /// find.Length characters at the hit and types the replacement over them. Returns true only
        /// when a replacement was made; a miss or any exception returns false.
        /// </summary>
        private bool ReplaceText(int start, string find, string replacement, System.Windows.Forms.RichTextBox editor)
        {
            try
            {
                // For example, start 500 in a 300-character text becomes 0, so the search covers
                // the whole text.
                if (!(start < editor.TextLength)) start = 0;

                int position = editor.Find(find.Trim(), start, System.Windows.Forms.RichTextBoxFinds.WholeWord | System.Windows.Forms.RichTextBoxFinds.MatchCase);
                if (-1 != position)
                {
                    editor.SelectionStart = position;
                    editor.SelectionLength = find.Length;
                    editor.SelectedText = replacement;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
