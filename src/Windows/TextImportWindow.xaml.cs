/*
 * Prepares question text for import into the selected exam and then brings the imported questions
 * into that exam. The user fills a Windows Forms rich text box (SourceRichTextBox) by loading RTF,
 * text or PDF files or by inserting snippets, and can edit, search, replace and save it. The
 * import button sends that RTF through ImportWindow and ImportProgressWindow2, which fill
 * importExam. SetupPaths then shows one ImportPartsPanel per imported unit. Finishing moves those
 * units into AppState's selected exam. CurrentFilePath links loading and saving, and LastFindIndex
 * is shared by the find and replace handlers.
 */
using ExamCreator.Controls;
using ExamCreator.Controls.Import_Parts;
using ExamCreator.DataClass;
using ExamCreator.Properties;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using RichTextBoxFinds = System.Windows.Forms.RichTextBoxFinds;

namespace ExamCreator.Windows
{
    /// <summary>
    /// Interaction logic for TextImportWindow.xaml
    /// </summary>
    public partial class TextImportWindow : Window
    {
        #region Constructors

        /// <summary>
        /// Holds the result of the most recent import. Button_Click_16 replaces it on each
        /// confirmed import, and MenuItem_Click_1 moves its Questions into the selected exam. It
        /// starts as a fresh instance, so it is not null before the first import.
        /// </summary>
        DataClass.Exam2 importExam = new DataClass.Exam2(false);

        /// <summary>
        /// The optional path is only stored here. Window_Loaded opens it after the window has
        /// loaded.
        /// </summary>
        public TextImportWindow(string importFileName = null)
        {
            InitializeComponent();
            PendingFilePath = importFileName;
        }

        #endregion


        #region Variables

        /// <summary>
        /// An empty value means no file is associated yet, so saving asks for a path. Otherwise the
        /// extension of this path decides whether saving writes plain text or RTF.
        /// </summary>
        public string CurrentFilePath = "";
        /// <summary>
        /// Each find or replace click resets this to one past the current selection start. It is
        /// reset to 0 to wrap the search.
        /// </summary>
        public int LastFindIndex = 0;
        /// <summary>
        /// Cleared after use in Window_Loaded, so a later Loaded event does not load the file
        /// again.
        /// </summary>
        public string PendingFilePath = null;

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A fresh FlowDocument here gives MenuItem_Click_7 and Window_Unloaded a document
            // whose Blocks they can clear.
            DocumentViewer.Document = new FlowDocument();
            PanelBorder.Visibility = Visibility.Collapsed;
            if (!string.IsNullOrEmpty(PendingFilePath))
            {
                // The extension is lowercased, so ".TXT" and ".RTF" are accepted. Any other
                // extension loads nothing, but the pending path is still cleared.
                if (Path.GetExtension(PendingFilePath).ToLower() == ".txt")
                {
                    LoadTextFile(PendingFilePath);
                }
                else if (Path.GetExtension(PendingFilePath).ToLower() == ".rtf")
                {
                    LoadRtfFile(PendingFilePath);
                }
                PendingFilePath = null;
            }
        }

        /// <summary>
        /// Disposes the two Windows Forms rich text boxes hosted by the window. DocumentViewer is
        /// released separately in Window_Unloaded.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SourceRichTextBox.Dispose();
            SourceRichTextBox = null;

            ImportRichTextBox.Dispose();
            ImportRichTextBox = null;
        }

        private void Button_Click_22(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Forwards to the save handler with null event arguments.
        /// </summary>
        private void MenuItem_Click_11(object sender, RoutedEventArgs e) => MenuItem_Click_3(sender, null);

        /// <summary>
        /// Forwards to the open handler with null event arguments.
        /// </summary>
        private void MenuItem_Click_13(object sender, RoutedEventArgs e) => MenuItem_Click_5(sender, null);

        /// <summary>
        /// Moves the imported questions into the selected exam. Each gets a name made of the
        /// DecryptText prefix and a number that FindQuestionByName does not already report. For
        /// example, with 3 existing questions the first candidate suffix is 4, then 5 if 4 is
        /// taken, and so on.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            int num_unit = DataClass.AppState.Instance.SelectedExam.Questions.Count + 1;

            foreach (DataClass.Exam unit in importExam.Questions)
            {
                var code = ExamCreator.ServiceClasses.TextUtilities.DecryptText("OkgQBd63NyO4/Ga+5f9VPA==") + num_unit.ToString();

                // num_unit is not advanced after a unit is added. The next unit therefore starts
                // from the same number and relies on this lookup to step past the name just
                // assigned.
                while (DataClass.AppState.Instance.SelectedExam.FindQuestionByName(code) != null)
                {
                    code = ExamCreator.ServiceClasses.TextUtilities.DecryptText("OkgQBd63NyO4/Ga+5f9VPA==") + (++num_unit).ToString();
                }

                unit.Title = code;
                unit.Refresh();

                DataClass.AppState.Instance.SelectedExam.Questions.Add(unit);
                DataClass.AppState.EnableTestMode();
            }

            // This second pass covers every unit in the selected exam, not only the imported ones,
            // so earlier units are processed again.
            foreach (DataClass.Exam unit in DataClass.AppState.Instance.SelectedExam.Questions) // Legg til spørsmål i ressurser.
            {
                foreach (var item in unit.Items.ToList())
                {
                    if (item is DataClass.QuestionBlock)
                    {
                        var qset = item as DataClass.QuestionBlock;

                        foreach (var que in qset.Questions)
                        {
                            AssignSection(DataClass.AppState.Instance.SelectedExam, que);
                            que.TrackChanges = true;
                            que.ReadPlainText();
                            que.Validate();
                        }

                        qset.TrackChanges = true;
                    }
                }

                // Questions held directly on the unit are gathered into a new question set
                // appended to Items. They are then cleared from the unit, so a later pass finds no
                // loose questions here.
                if (0 < unit.Questions.Count)
                {
                    var qset = ExamCreator.ServiceClasses.ExamFactory.CreateQuestionSet(Properties.Resources.Text_QuestionSet, false);

                    foreach (var que in unit.Questions)
                    {
                        qset.Questions.Add(que);

                        // Same per-question sequence as for questions already inside a
                        // QuestionBlock: link a section, turn on change tracking, then
                        // ReadPlainText and Validate.
                        AssignSection(DataClass.AppState.Instance.SelectedExam, que);
                        que.TrackChanges = true;
                        que.ReadPlainText();
                        que.Validate();
                    }

                    if (0 < qset.Questions.Count)
                    {
                        unit.Items.Add(qset);
                        qset.TrackChanges = true;
                    }

                    unit.Questions.Clear();
                }

                unit.TrackChanges = true;
            }

            // SetupPaths adds only ImportPartsPanel children, which the cast in this foreach
            // expects. Items are unbound before the panels are removed and the window closes.
            foreach (ExamCreator.Controls.Import_Parts.ImportPartsPanel imp in ImportItemsPanel.Children)
            {
                imp.UnbindItems();
            }

            ImportItemsPanel.Children.Clear();
            this.Close();
        }

        /// <summary>
        /// Makes the question's SectionLink point at a section of the target exam. A null link
        /// takes the exam's first section, or null if it has none. A link to a foreign section is
        /// matched by name in the selected exam; if no section has that name, one is created. For
        /// example, a question linked to the import's section "A" is relinked to the exam's "A", or
        /// to a newly added "A". Callers pass SelectedExam, so the name lookup and the exam are the
        /// same object.
        /// </summary>
        private void AssignSection(DataClass.Exam2 exam, DataClass.Question2 que)
        {
            if (que.SectionLink == null)
            {
                que.SectionLink = exam.Sections.FirstOrDefault();
            }
            else
            {
                if (!exam.Sections.Contains(que.SectionLink))
                {
                    var sec = DataClass.AppState.Instance.SelectedExam.Sections.FirstOrDefault(x => x.Name == que.SectionLink.Name);

                    if (sec != null) que.SectionLink = sec;
                    else que.SectionLink = ExamCreator.ServiceClasses.ExamFactory.AddSection(exam, que.SectionLink.Name);
                }
            }
        }

        /// <summary>
        /// Rebuilds the import panel list for the given exam. Old panels are unbound and removed,
        /// and one ImportPartsPanel is created per unit with the unit as its DataContext. Finish is
        /// enabled only when CountChildren reports more than zero.
        /// </summary>
        private void SetupPaths(DataClass.Exam2 exam)
        {
            foreach (ExamCreator.Controls.Import_Parts.ImportPartsPanel aLessonId in ImportItemsPanel.Children)
            {
                aLessonId.UnbindItems();
            }

            ImportItemsPanel.Children.Clear();

            FinishButton.IsEnabled = false;

            foreach (DataClass.Exam unit in exam.Questions)
            {
                var admin_LessonId = new ExamCreator.Controls.Import_Parts.ImportPartsPanel();
                admin_LessonId.DataContext = unit;
                ImportItemsPanel.Children.Add(admin_LessonId);
            }

            if (0 < exam.CountChildren().Result) FinishButton.IsEnabled = true;
        }

        /// <summary>
        /// Saves the source box. With no current path, a save dialog limited to RTF runs, and
        /// cancelling returns without writing. With a path, a ".txt" file gets the plain text and
        /// an ".rtf" file gets the RTF. Other extensions write nothing.
        /// </summary>
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(CurrentFilePath))
            {
                var dialog = new Microsoft.Win32.SaveFileDialog();

                dialog.DefaultExt = ".rtf";
                dialog.Filter = "RTF (*.rtf)|*.rtf";

                if (dialog.ShowDialog(this).Value)
                {
                    CurrentFilePath = dialog.FileName;
                    File.WriteAllText(CurrentFilePath, SourceRichTextBox.Rtf);
                }
                else
                {
                    return;
                }
            }
            else
            {
                var importFormat = Path.GetExtension(CurrentFilePath);
                try
                {
                    if (".txt" == importFormat) File.WriteAllText(CurrentFilePath, SourceRichTextBox.Text);
                    else if (".rtf" == importFormat) File.WriteAllText(CurrentFilePath, SourceRichTextBox.Rtf);
                }
                catch (Exception ex)
                {
                    RichTextHelper.LogException(ex);
                    MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Opens a file chosen by the user. RTF and text go to their loaders, and PDF goes through
        /// the HTML import method.
        /// </summary>
        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.DefaultExt = ".rtf";
            dialog.Filter = "RTF, Text or PDF (*.rtf;*.txt;*.pdf)|*.rtf;*.txt;*.pdf";

            if (dialog.ShowDialog(this).Value)
            {
                if (".rtf" == Path.GetExtension(dialog.FileName)) LoadRtfFile(dialog.FileName);
                if (".txt" == Path.GetExtension(dialog.FileName)) LoadTextFile(dialog.FileName);
                if (".pdf" == Path.GetExtension(dialog.FileName)) ImportPdf(dialog.FileName, DocumentImportWindow.ImportMethods.HTML);
            }
        }

        /// <summary>
        /// Clears the viewer and forgets the path, so the next save asks for a file name.
        /// </summary>
        private void MenuItem_Click_7(object sender, RoutedEventArgs e)
        {
            DocumentViewer.Document.Blocks.Clear();
            this.CurrentFilePath = "";
        }

        /// <summary>
        /// Reads the whole file as the box's RTF. On any failure the exception is logged, a warning
        /// is shown, and neither CurrentFilePath nor the title changes.
        /// </summary>
        public void LoadRtfFile(string filePath)
        {
            try
            {
                var text = File.ReadAllText(filePath);
                SourceRichTextBox.Rtf = text;

                this.CurrentFilePath = filePath;

                Title = this.CurrentFilePath;
            }
            catch (Exception ex)
            {
                RichTextHelper.LogException(ex);
                MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Same as LoadRtfFile, but the content is set as plain text, so no RTF formatting is
        /// parsed.
        /// </summary>
        public void LoadTextFile(string filePath)
        {
            try
            {
                var text = File.ReadAllText(filePath);
                SourceRichTextBox.Text = text;

                this.CurrentFilePath = filePath;

                Title = this.CurrentFilePath;
            }
            catch (Exception ex)
            {
                RichTextHelper.LogException(ex);
                MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs DocumentImportWindow modally with the given method. Only a true dialog result
        /// replaces the source box with its RTF result; any other result shows the PDF error
        /// message. CurrentFilePath is not changed, so a later save still targets the previous file
        /// or asks for one.
        /// </summary>
        private void ImportPdf(string filePath, DocumentImportWindow.ImportMethods importMethod)
        {
            var pdfTextImporter = new DocumentImportWindow();
            pdfTextImporter.Owner = this;
            pdfTextImporter.ViewModel.SourceFile = filePath;
            pdfTextImporter.ImportMethod = importMethod;

            if (pdfTextImporter.ShowDialog().Value)
            {
                SourceRichTextBox.Rtf = pdfTextImporter.ViewModel.rtfResult;
            }
            else
            {
                MessageBox.Show(Properties.Resources.UnableOpenPDFFile, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ImportRichTextBox_ImportClipboard(object sender, KeyEventArgs e)
        {
        }

        private void ImportRichTextBox_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Runs the import. DocumentBuilder is initialized and the button is disabled while the
        /// dialogs run. It is re-enabled on both the normal and the exception path. If ImportWindow
        /// is not confirmed, importExam and the panels stay as they were.
        /// </summary>
        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
            ExamCreator.ServiceClasses.DocumentBuilder.Initialize();
            ImportButton.IsEnabled = false;

            try
            {
                var importWindow = new ImportWindow();
                importWindow.Owner = Application.Current.MainWindow;
                importWindow.ImportedText = SourceRichTextBox.Rtf;

                if (importWindow.ShowDialog().Value)
                {
                    // This WPF RichTextBox is never added to the visual tree. It only serves to
                    // turn the returned RTF into a FlowDocument for ImportProgressWindow2.
                    RichTextBox rtfClipboardHolder = new RichTextBox();
                    rtfClipboardHolder.Width = 10000;
                    rtfClipboardHolder.Height = 10000;

                    rtfClipboardHolder.InvalidateVisual();
                    rtfClipboardHolder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                    ExamCreator.ServiceClasses.FlowDocumentHelper.LoadIntoRichTextBox(rtfClipboardHolder, importWindow.ImportedText, DataFormats.Rtf);

                    importExam = new DataClass.Exam2(false);
                    // Each import gets a fresh Exam2 whose Hash is a random 15-character string of
                    // letters and digits.
                    importExam.Hash = ExamCreator.ServiceClasses.TextUtilities.GenerateRandomString(15, ExamCreator.ServiceClasses.TextUtilities.RandomGeneratorTypes.LettersDigits);

                    var Win = new ImportProgressWindow2(importExam, rtfClipboardHolder.Document);
                    Win.Owner = this;
                    Win.ShowDialog();

                    SetupPaths(importExam);
                }

                ImportButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                RichTextHelper.LogException(ex);
                MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                ImportButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// e.Result is the RTF string produced at the end of AddinImports_DoWork. The button
        /// disabled for the import is re-enabled here.
        /// </summary>
        private void AddinImports_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            ImportButton.IsEnabled = true;

            string text_result = e.Result.ToString();

            RichTextBox rtfClipboardHolder = new RichTextBox();
            rtfClipboardHolder.Width = 1000;
            rtfClipboardHolder.Height = 1000;

            rtfClipboardHolder.InvalidateVisual();
            rtfClipboardHolder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            ExamCreator.ServiceClasses.FlowDocumentHelper.LoadIntoRichTextBox(rtfClipboardHolder, text_result, DataFormats.Rtf);
        }

        /// <summary>
        /// Runs on a background worker, so every read or write of a rich text box goes through
        /// Dispatcher.Invoke. It copies the source RTF into ImportRichTextBox, leaving the source
        /// untouched, and replaces bullet characters with spaces. It then inserts the structure
        /// markers and round-trips the result through DocumentViewer to get the final RTF.
        /// </summary>
        private void AddinImports_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            bool replaced = false;

            string rtfText = "";

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                rtfText = SourceRichTextBox.Rtf;
                ImportRichTextBox.Rtf = rtfText;
            });

            string[] checks = new string[] { "·", "•" };

            foreach (string check in checks)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    replaced = TryReplaceNext(check, " ", ImportRichTextBox);
                });

                // One replacement is made per Invoke. After the first call, at most 1000 more run
                // before loops drops below zero, so each character gets at most 1001 replacements.
                var loops = 1000;

                while (replaced)
                {
                    if (0 > --loops) break;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        replaced = TryReplaceNext(check, " ", ImportRichTextBox);
                    });
                }
            }

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The exam and question markers are wrapped in line breaks so each stands on its
                // own line. The other markers are inserted inline, and the section and
                // correct-answer markers keep a following colon.
                ReplaceMarkers("exams", "\r\n[=e>>>=]\r\n");

                ReplaceMarkers("questions", "\r\n[=q>>>=]\r\n");

                ReplaceMarkers("answers", "[=abc>>>=]");
                ReplaceMarkers("sections", "[=s>>>=]:");
                ReplaceMarkers("correct-answers", "[=ca>>>=]:");
                ReplaceMarkers("explanations", "[=ex>>>=]");

                ReplaceMarkers("testlets", "[=tl>>>=]");
                ReplaceMarkers("qset", "[=qs>>>=]");
            });

            var result = "";

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ExamCreator.ServiceClasses.FlowDocumentHelper.LoadIntoRichTextBox(DocumentViewer, ImportRichTextBox.Rtf, DataFormats.Rtf);
                result = ExamCreator.ServiceClasses.FlowDocumentHelper.GetRichTextBoxContent(DocumentViewer, DataFormats.Rtf);
            });

            e.Result = result;
        }

        /// <summary>
        /// Scans a snapshot of the box's lines. GetEnabledMatchValues, given the records cached
        /// under recordKey and a trimmed line, yields strings that are each replaced by the marker
        /// at their first occurrence anywhere in the box. The line comes from the snapshot, so the
        /// recomputed list stays the same. The loop ends once the replacement of the list's last
        /// value finds nothing. For example, a list of one value found once is replaced on the
        /// first pass and ends on the second.
        /// </summary>
        private void ReplaceMarkers(string recordKey, string marker)
        {
            string s = ImportRichTextBox.Text;
            var strArrays = s.Replace("\r\n", "\n").Split(new char[] { '\n' });

            foreach (string line in strArrays)
            {
                List<string> init = ExamCreator.ServiceClasses.DocumentBuilder.GetEnabledMatchValues(ExamCreator.ServiceClasses.Import.ImportCache.Instance.GetRecords(recordKey), line.Trim());

                while (0 < init.Count)
                {
                    bool wasFixed = false;

                    foreach (string check in init)
                    {
                        wasFixed = TryReplaceNext(check, marker, ImportRichTextBox);
                    }

                    if (false == wasFixed) break;

                    init = ExamCreator.ServiceClasses.DocumentBuilder.GetEnabledMatchValues(ExamCreator.ServiceClasses.Import.ImportCache.Instance.GetRecords(recordKey), line.Trim());
                }
            }
        }

        /// <summary>
        /// Searches from the start of the box, case-sensitively, for the text without trailing
        /// whitespace, but selects find.Length characters. For "Q: " it searches "Q:" and replaces
        /// three characters, the character after the match included. Returns true when a
        /// replacement was made. Because each search restarts at 0, a replacement that contains the
        /// find text would be found again by the repeating callers.
        /// </summary>
        private bool TryReplaceNext(string find, string replacement, System.Windows.Forms.RichTextBox richTextBox)
        {
            int position = richTextBox.Find(find.TrimEnd(), RichTextBoxFinds.MatchCase);

            if (-1 != position)
            {
                richTextBox.SelectionStart = position;
                richTextBox.SelectionLength = find.Length;
                richTextBox.SelectedText = replacement; return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the clicked button's own context menu.
        /// </summary>
        private void Import_ButtonDynContextMenu(object sender, RoutedEventArgs e)
        {
            var aButton = sender as Button;
            if (null != aButton) aButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The menu item's Tag picks which snippet resource replaces the current selection of the
        /// source box. Other tags insert nothing.
        /// </summary>
        private void MenuAddin_Import(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem; if (null == mi) return;
            var doInsert = mi.Tag.ToString();

            if ("EXAM" == doInsert) SourceRichTextBox.SelectedText = Properties.Resources.snippet_exam;
            else if ("QUESTION" == doInsert) SourceRichTextBox.SelectedText = Properties.Resources.snippet_question;
            else if ("TESTLET" == doInsert) SourceRichTextBox.SelectedText = Properties.Resources.snippet_testlet;
            else if ("QSET" == doInsert) SourceRichTextBox.SelectedText = Properties.Resources.snippet_qset;
        }

        /// <summary>
        /// Shows or hides the find and replace panel.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e) => PanelBorder.Visibility =
            PanelBorder.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

        private void SelectAndScroll(int start, int length)
        {
            SourceRichTextBox.SelectionStart = start;
            SourceRichTextBox.SelectionLength = length;
            SourceRichTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Find next, case-sensitive, starting one past the selection start. For example, with the
        /// selection at 10 the search begins at 11, and a match of "abc" at 25 selects characters
        /// 25 to 27.
        /// </summary>
        private void Button_Click_14(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(FindTextBox.Text)) return;

                LastFindIndex = SourceRichTextBox.SelectionStart + 1;
                int index = 0;

                index = SourceRichTextBox.Find(FindTextBox.Text, LastFindIndex, RichTextBoxFinds.MatchCase);

                if (-1 < index)
                {
                    SelectAndScroll(index, FindTextBox.Text.Length);
                    LastFindIndex = index + FindTextBox.Text.Length;
                    return;
                }

                // LastFindIndex was set to SelectionStart + 1, which is at least 1, so the check
                // below passes whenever this point is reached and the search wraps to the top.
                if (-1 == index) // End of document. Try search from the top. 
                {
                    if (0 < LastFindIndex)
                    {
                        LastFindIndex = 0;
                        index = SourceRichTextBox.Find(FindTextBox.Text, LastFindIndex, RichTextBoxFinds.MatchCase);

                        if (-1 < index)
                        {
                            SelectAndScroll(index, FindTextBox.Text.Length);
                            LastFindIndex = index + FindTextBox.Text.Length;
                            return;
                        }
                    }
                }

                // The message resource holds a placeholder, the value returned by DecryptText,
                // which is replaced by the search text.
                string searchError = Properties.Resources.MessageCannotFindText.Replace(ExamCreator.ServiceClasses.TextUtilities.DecryptText("S+sWxNMD5WVQvtBlNyjCtw=="), FindTextBox.Text);
                MessageBox.Show(searchError, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Replace next. It searches from one past the selection start and replaces the match it
        /// finds, wrapping to the top once. A match starting exactly at the selection start is
        /// therefore skipped. For example, after a find selects a match at 25, this replaces the
        /// next match after 26.
        /// </summary>
        private void Button_Click_15(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(FindTextBox.Text)) return;

                LastFindIndex = SourceRichTextBox.SelectionStart + 1;
                var index = SourceRichTextBox.Find(FindTextBox.Text, LastFindIndex, RichTextBoxFinds.MatchCase);

                if (-1 < index)
                {
                    ReplaceRange(index, FindTextBox.Text.Length, ReplaceTextBox.Text);
                    LastFindIndex = index + FindTextBox.Text.Length;
                    return;
                }

                if (-1 == index) // End of document. Try search from the top. 
                {
                    if (0 < LastFindIndex)
                    {
                        LastFindIndex = 0;
                        index = SourceRichTextBox.Find(FindTextBox.Text, LastFindIndex, RichTextBoxFinds.MatchCase);

                        if (-1 < index)
                        {
                            ReplaceRange(index, FindTextBox.Text.Length, ReplaceTextBox.Text);
                            LastFindIndex = index + FindTextBox.Text.Length;
                            return;
                        }
                    }
                }

                string searchError = Properties.Resources.MessageCannotFindText.Replace(ExamCreator.ServiceClasses.TextUtilities.DecryptText("S+sWxNMD5WVQvtBlNyjCtw=="), FindTextBox.Text);
                MessageBox.Show(searchError, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void ReplaceRange(int start, int length, string replacement)
        {
            SourceRichTextBox.SelectionStart = start;
            SourceRichTextBox.SelectionLength = length;
            SourceRichTextBox.SelectedText = replacement;
            SourceRichTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Replace all, starting at 0. The search resumes after the inserted text, so a replacement
        /// containing the find text is not matched again. For example, replacing "a" with "aa" at 0
        /// resumes at 2. An empty replacement resumes at the same index, which is fine because the
        /// match there is gone.
        /// </summary>
        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FindTextBox.Text)) return;

            int index = SourceRichTextBox.Find(FindTextBox.Text, 0, RichTextBoxFinds.MatchCase);
            while (-1 < index)
            {
                ReplaceRange(index, FindTextBox.Text.Length, ReplaceTextBox.Text);
                int next = index + ReplaceTextBox.Text.Length;
                if (next >= SourceRichTextBox.TextLength) break;
                index = SourceRichTextBox.Find(FindTextBox.Text, next, RichTextBoxFinds.MatchCase);
            }
        }

        private void Select_Small_ButtonDynContextMenu(object sender, RoutedEventArgs e)
        {
            var aButton = sender as Button;

            if (null != aButton)
            {
                aButton.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The menu item's Tag sets the dialog filter. PDF_1 imports through HTML and PDF_2 through
        /// XPS. An unrecognised tag leaves the dialog unfiltered, and a PDF chosen that way is not
        /// imported.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem; if (null == mi) return;

            var dialog = new Microsoft.Win32.OpenFileDialog();
            var tag = mi.Tag.ToString();

            if ("TXT" == tag)
            {
                dialog.DefaultExt = ".txt";
                dialog.Filter = "Text Document (*.txt)|*.txt";
            }
            else if ("RTF" == tag)
            {
                dialog.DefaultExt = ".rtf";
                dialog.Filter = "RTF Document (*.rtf)|*.rtf";
            }
            else if ("PDF_1" == tag || "PDF_2" == tag)
            {
                dialog.DefaultExt = ".pdf";
                dialog.Filter = "PDF Document (*.pdf)|*.pdf";
            }

            if (dialog.ShowDialog(this).Value)
            {
                if (".rtf" == Path.GetExtension(dialog.FileName)) LoadRtfFile(dialog.FileName);
                if (".txt" == Path.GetExtension(dialog.FileName)) LoadTextFile(dialog.FileName);
                if (".pdf" == Path.GetExtension(dialog.FileName))
                {
                    if ("PDF_1" == tag) ImportPdf(dialog.FileName, DocumentImportWindow.ImportMethods.HTML);
                    else if ("PDF_2" == tag) ImportPdf(dialog.FileName, DocumentImportWindow.ImportMethods.XPS);
                }
            }
        }

        /// <summary>
        /// Empties the viewer and detaches it from its Grid parent before dropping the reference.
        /// Afterwards DocumentViewer is null, so handlers that use it must not run again.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            DocumentViewer.Document.Blocks.Clear();
            DocumentViewer.Document = new FlowDocument();

            if (this.DocumentViewer.Parent is Grid)
            {
                var Parent = this.DocumentViewer.Parent as Grid;
                Parent.Children.Remove(this.DocumentViewer);
            }

            DocumentViewer = null;
        }
    }
}
