/*
 * Imports a PDF into the Exam object on a background worker while this window shows progress. The
 * worker converts the PDF to XPS, unpacks the package into a temporary directory, reads each
 * page's XML for text runs and images, and groups text runs into lines by vertical position. It
 * then feeds those lines through a state machine that builds exams, groups, case studies,
 * questions, answer options, explanations and sections. Every new FlowDocument and several
 * collection changes go through Application.Current.Dispatcher. Counts reach the labels through
 * ReportProgress with one shared ScoreSummary, and the window closes itself when the worker
 * completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using Spire.Pdf;
using FileFormat = Spire.Pdf.FileFormat;

namespace ExamCreator.Windows
{
    public partial class ImportProgressWindow
    {
        /// <summary>
        /// Negative codes for ReportProgress; Worker_ProgressChanged switches the bar to
        /// indeterminate for any negative percentage, so these act as status signals rather than
        /// progress values.
        /// </summary>
        enum ProgressState
        {
            Start = -100,
            Finish = -200,
            ChangeStep = -300,
            UnknownError = -400,
            NoMemory = -500
        }

        /// <summary>
        /// Parser state for the line loop in Worker_DoWork: it decides which object the accumulated
        /// text buffer is written to when the next marker line arrives.
        /// </summary>
        enum ParseBlock
        {
            /// <summary>
            /// Text seen in this state is dropped by the plain-line branches, so content before the
            /// first question or after a header tag is discarded.
            /// </summary>
            None,
            QuestionBlock,
            AnswerBlock,
            ExplanationBlock,
            /// <summary>
            /// Entered after a footer line; text gathered here becomes an Exam3 case study when the
            /// next question line starts.
            /// </summary>
            CaseStudy,
            /// <summary>
            /// Entered after an answer tag line; text gathered here can still be turned into an
            /// option at the next question or Section line.
            /// </summary>
            CorrectAnswer
        }

        /// <summary>
        /// Returns its argument unchanged; every encrypted literal passes through it before
        /// TextUtilities.DecryptText.
        /// </summary>
        static string _L(string _l) => _l;
        public Exam2 Exam { get; set; }
        public string PdfPath { get; set; }
        /// <summary>
        /// Decrypted once per window instance; it is indexed with the same index as
        /// AppState.Instance.ProtectedValue when option symbols are assigned, so it needs at least
        /// as many characters as that value has entries.
        /// </summary>
        public string OptionLetters = TextUtilities.DecryptText(_L("M7Gg/FVTEfxkCZlqbjGlmfTNCjxf6gIO4K22GWIbktg="));
        /// <summary>
        /// Only stores the target exam and source path; the import itself starts from
        /// Window_Loaded.
        /// </summary>
        public ImportProgressWindow(Exam2 Exam, string PdfPath)
        {
            InitializeComponent();

            this.Exam = Exam;
            this.PdfPath = PdfPath;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting on Loaded means the progress controls exist before the first
            // ProgressChanged event touches them.
            StartImport();
        }

        private void StartImport()
        {
            var pageItem = new ExamPageItem
            { Caption = PdfPath, Question = Exam, PageNumber = 0, ProgressIndicator = null };
            // The worker is created on the UI thread, so its ProgressChanged and
            // RunWorkerCompleted handlers run on the UI thread while DoWork runs on a pool thread.
            var worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // Must be true before any ReportProgress call; BackgroundWorker throws
            // InvalidOperationException otherwise.
            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync(pageItem);
        }

        /// <summary>
        /// Runs after DoWork returns or throws. Exceptions caught inside DoWork have already been
        /// shown there, so e.Error is set only for exceptions that escape, such as a position value
        /// with fewer than six comma-separated parts.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != e.Error)
            {
                RichTextHelper.LogException(e.Error);
                MessageBox.Show(Properties.Resources.Message_UnableImportPDF.Replace("{{MESSAGE}}", e.Error.Message), Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The window closes on every completion path, successful or not.
            Close();
        }

        /// <summary>
        /// Every ReportProgress call in DoWork passes the shared ScoreSummary, which the cast
        /// relies on; a different UserState would leave summary null.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var summary = e.UserState as ScoreSummary;
            // A negative percentage (either -1 or a ProgressState code) is written to Value as
            // well and also turns on the indeterminate animation.
            ImportProgressBar.Value = e.ProgressPercentage;
            if (0 > e.ProgressPercentage) ImportProgressBar.IsIndeterminate = true;
            else ImportProgressBar.IsIndeterminate = false;
            // The summary fields carry import counts rather than scores: TotalQuestions holds the
            // exam count, CorrectCount the CountChildren result, WrongCount the registered image
            // count, and FlaggedCount the current step number.
            QuestionCountLabel.Content = summary.TotalQuestions.ToString();
            TotalCountLabel.Content = summary.CorrectCount.ToString();
            ImageCountLabel.Content = summary.WrongCount.ToString();
            StepLabel.Content = summary.FlaggedCount.ToString();
        }

        /// <summary>
        /// Runs on the worker thread in four steps: convert and unpack, scan pages, group text into
        /// lines, then parse lines into the exam structure. FlaggedCount goes 1, 2, 3, 4 as the
        /// steps advance, and each step ends with a progress report of 0 to reset the bar.
        /// </summary>
        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var summary = new ScoreSummary();

            summary.FlaggedCount = 1;
            // -1 shows an indeterminate bar during the PDF conversion, whose length is unknown.
            worker.ReportProgress(-1, summary);
            // Prepare temporary directory
            var tempDirectory = AppPaths.GetTempFilePath(Guid.NewGuid().ToString());
            if (Directory.Exists(tempDirectory))
                Directory.Delete(tempDirectory, true);
            if (!Directory.Exists(tempDirectory))
                Directory.CreateDirectory(tempDirectory);
            var spareFilePath = Path.Combine(tempDirectory, Guid.NewGuid().ToString());
            var xpsPath = Path.Combine(tempDirectory, Guid.NewGuid().ToString());
            if (File.Exists(spareFilePath)) File.Delete(spareFilePath);

            // Saved so the process working directory can be put back after extraction, since
            // SetCurrentDirectory affects the whole process.
            var previousDirectory = Directory.GetCurrentDirectory();

            try
            {
                // The PDF is saved as XPS, which is a ZIP package, and then unzipped so its page
                // markup can be read as plain XML files.
                var pdfDocument = new PdfDocument();
                pdfDocument.LoadFromFile(PdfPath);
                pdfDocument.SaveToFile(xpsPath, FileFormat.XPS);
                Directory.SetCurrentDirectory(tempDirectory);
                ZipHelper.UnzipFile(xpsPath, tempDirectory);
            }
            catch (Exception ex)
            {
                // A load or conversion failure is reported here and ends DoWork without an
                // exception, so RunWorkerCompleted sees no error and only closes the window.
                RichTextHelper.LogException(ex);
                var message = Properties.Resources.Message_UnableImportPDF.Replace("{{MESSAGE}}", ex.Message);
                MessageBox.Show(message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                worker.ReportProgress((int)ProgressState.Finish, summary);
                return;
            }
            // Only the packed XPS file is removed; the extracted files stay until the whole scan
            // is done.
            File.Delete(xpsPath);
            summary.FlaggedCount += 1;

            worker.ReportProgress(0, summary);

            var xmlDocument = new XmlDocument();
            var baseDirectory = tempDirectory;

            var pageSources = new List<StringPair>();
            var textRuns = new List<ValueStore>();
            var imageRuns = new List<ValueStore>();
            var lines = new List<ScoreRecord>();

            // Two-level lookup: the first XML file read names the document file through its first
            // attribute, and that document lists the page files as key/value pairs.
            xmlDocument.Load(baseDirectory + TextUtilities.DecryptText(_L("qMvhYOvz2bRwzKAIhY3jX1nx68ZglLwLu/e5ZrJ14i8=")));
            var firstDocument = XmlHelper.ReadFirstAttributeValue(xmlDocument);
            xmlDocument.Load(baseDirectory + firstDocument);
            pageSources = XmlHelper.ReadAttributes(xmlDocument);

            // Page height used to stack pages into one vertical coordinate space. It defaults to
            // 3000 and is replaced by the height attribute of each page element read, so later
            // pages keep the last value parsed.
            var height = 3000.0;
            var page = 1;
            var total = pageSources.Count;
            foreach (var pageSource in pageSources)
            {
                // Page paths are relative to the directory of the document file, joined with a
                // backslash.
                xmlDocument.Load(baseDirectory + Path.GetDirectoryName(firstDocument) + "\\" + pageSource.Value);
                foreach (XmlNode pageNode in xmlDocument.GetElementsByTagName(TextUtilities.DecryptText(_L("pSqc0+5BPsA+OYoYGDzHSg==")))) {
                    foreach (XmlAttribute att in pageNode.Attributes)
                        if (att.Name == TextUtilities.DecryptText(_L("P9Iiiiwh7ZnYU3hp5+zI6Q==")))
                            height = ImageUtility.ParseLocalizedDouble(att.Value);
                }
                // Each text element becomes one ValueStore tagged with its page number in Rank,
                // keeping only three attributes. Later code appends the first one's value as line
                // text, splits the second on commas and takes element 5 as the vertical position,
                // and parses the third directly as a position.
                foreach (XmlNode textNode in xmlDocument.GetElementsByTagName(TextUtilities.DecryptText(_L("IoJ6H4eF5dz/z/sp8zkSkw==")))) {
                    var textRun = new ValueStore();
                    textRun.Rank = page;
                    foreach (XmlAttribute attribute in textNode.Attributes) {
                        if (TextUtilities.DecryptText(_L("S+RcgMkSlsMrOMdEZc9bW3+2+koKv3NS9EdgHPfoZ/M=")) == attribute.Name || TextUtilities.DecryptText(_L("BIb07WxlTjdpY9LWQaWV35bZaYU3nX5HNuIqvQzwKhg=")) == attribute.Name || TextUtilities.DecryptText(_L("uNdVMiG+DbRpdKSwuYLcuA==")) == attribute.Name)
                            textRun.Items.Add(new StringPair { Key = attribute.Name, Value = attribute.Value });
                    }
                    textRuns.Add(textRun);
                }
                // Each image element becomes a ValueStore holding its source path, vertical
                // position, registry id and height, with IsEnabled false meaning it has not yet
                // been placed into text.
                var nodes = xmlDocument.GetElementsByTagName(TextUtilities.DecryptText(_L("LNYe+63vOj8fNku1RK922w==")));
                foreach (XmlNode imageNode in nodes)
                {
                    var imageRun = new ValueStore();
                    imageRun.Rank = page;
                    foreach (XmlAttribute att in imageNode.Attributes)
                        if (TextUtilities.DecryptText(_L("bv9E4/yQwqPvDRlcTfX7XQ==")) == att.Name)
                            imageRun.Items.Add(new StringPair { Key = TextUtilities.DecryptText(_L("4RUPA32jge6klhAK+yZP9w==")), Value = att.Value });

                    // Position is read from an ancestor element's attribute, the same
                    // comma-separated attribute used for text runs, with element 5 as the top.
                    var ancestor = XmlHelper.FindAncestorElement(imageNode);
                    foreach (XmlAttribute att in ancestor.Attributes)
                    {
                        if (TextUtilities.DecryptText(_L("BIb07WxlTjdpY9LWQaWV35bZaYU3nX5HNuIqvQzwKhg=")) == att.Name)
                        {
                            var parts = att.Value.Split(',');
                            double top;
                            // A failed parse leaves top at 0. The page offset then moves it into
                            // the shared coordinate space; for example page 3 with height 1000 and
                            // a top of 150 gives 2150.
                            double.TryParse(parts[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out top);
                            top += (page - 1) * height;
                            var imageSource = imageRun.FindItem(TextUtilities.DecryptText(_L("4RUPA32jge6klhAK+yZP9w==")));
                            double imageWidth = 0;
                            double imageHeight = 0;
                            Guid imageId = Guid.NewGuid();
                            // The bitmap is loaded and registered on the UI thread because WPF
                            // bitmap objects belong to the thread that creates them; the lambda
                            // writes back the size and id through captured locals.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                var bitmap = RichTextHelper.LoadBitmapFromFile(baseDirectory + imageSource.Value);
                                imageWidth = bitmap.Width;
                                imageHeight = bitmap.Height;
                                imageId = ImageRegistry.Register(bitmap);
                            }
                            );
                            // These keys are read back during parsing: the key on the top entry
                            // shares its ciphertext with PREFIX_DECISION, the id entry with
                            // PREFIX_DRAGDROP_ANSWER, and the height entry with
                            // PREFIX_YOUR_ANSWER.
                            imageRun.Items.Add(new StringPair { Key = TextUtilities.DecryptText(_L("JOxtn75pWyXjjggJdO71/g==")), Value = TextUtilities.DecryptText(_L("rwIU0SgD5MSCYexA6gy9Gw==")) });
                            imageRun.Items.Add(new StringPair { Key = TextUtilities.DecryptText(_L("xe8tSJioxbxDJ/z/p/BY+Q==")), Value = top.ToString() });
                            // The value is a decrypted fixed prefix followed by the registry GUID;
                            // this is what gets embedded in the "[@_ ... _@]" markers.
                            imageRun.Items.Add(new StringPair { Key = TextUtilities.DecryptText(_L("lpymCEwlacA6KOBGPaBTgw==")), Value = TextUtilities.DecryptText(_L("fFrF1YxjmY3kVJn7dqltvw==")) + imageId });
                            imageRun.Items.Add(new StringPair { Key = TextUtilities.DecryptText(_L("P9Iiiiwh7ZnYU3hp5+zI6Q==")), Value = imageHeight.ToString() });
                            imageRun.IsEnabled = false;
                        }
                    }
                    imageRuns.Add(imageRun);
                }
                page++;
                // page has already been advanced, so the percentage reflects pages completed
                // including this one.
                summary.WrongCount = ImageRegistry.Images.Count;
                worker.ReportProgress(RichTextHelper.ComputePercent(total, page), summary);
            }
            summary.FlaggedCount += 1;

            worker.ReportProgress(0, summary);

            // Step three merges consecutive text runs that share a rounded top into one
            // ScoreRecord: Score holds the top, Id the page, and Name the concatenated text. The
            // initial empty record is added to the list first, and the parser skips it because its
            // Name is empty.
            var currentLine = new ScoreRecord();
            var lastTop = 0d;
            var runIndex = 0;
            var runCount = textRuns.Count;
            foreach (var textRun in textRuns)
            {
                worker.ReportProgress(RichTextHelper.ComputePercent(runCount, runIndex++), summary);
                // The comma-separated position attribute is preferred; the single-value one is the
                // fallback, and runs with neither are skipped entirely.
                var position = textRun.FindItem(TextUtilities.DecryptText(_L("BIb07WxlTjdpY9LWQaWV35bZaYU3nX5HNuIqvQzwKhg=")));
                if (null == position)
                    position = textRun.FindItem(TextUtilities.DecryptText(_L("uNdVMiG+DbRpdKSwuYLcuA==")));
                if (null != position)
                {
                    double top = 0;
                    if (TextUtilities.DecryptText(_L("uNdVMiG+DbRpdKSwuYLcuA==")) == position.Key)
                    {
                        double.TryParse(position.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out top);
                    }
                    else
                    {
                        var parts = position.Value.Split(',');
                        double.TryParse(parts[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out top);
                    }
                    // Rounding lets runs that differ by a fraction on the same baseline merge. For
                    // example, Rank 2, height 1000 and top 120.6 gives 121 + 1000 = 1121.
                    // Math.Round rounds halves to even, so 120.5 becomes 120.
                    top = Math.Round(top) + height * (textRun.Rank - 1);
                    // Only consecutive runs merge; a run that returns to an earlier top after a
                    // different one starts a new record rather than rejoining the old one.
                    if (top != lastTop)
                    {
                        lines.Add(currentLine);
                        currentLine = new ScoreRecord();
                        currentLine.Score = top;
                        currentLine.Id = textRun.Rank;
                        lastTop = top;
                    }
                    if (currentLine != null)
                        currentLine.Name += textRun.FindItem(TextUtilities.DecryptText(_L("S+RcgMkSlsMrOMdEZc9bW3+2+koKv3NS9EdgHPfoZ/M="))).Value;
                }
            }
            lines.Add(currentLine);
            // Sorts with the default comparer, so ScoreRecord must implement IComparable; OrderBy
            // is stable, so records that compare equal keep their scan order.
            var sortedLines = new List<ScoreRecord>(lines.OrderBy(x => x));
            lines = sortedLines;

            // Restored before deletion, because the process cannot remove the directory it is
            // currently in.
            Directory.SetCurrentDirectory(previousDirectory);

            try
            {
                // A failure here only leaves the temporary files behind; the import continues.
                if (Directory.Exists(tempDirectory)) Directory.Delete(tempDirectory, true);
            }
            catch (Exception)
            {
                // Ignored
            }
            summary.FlaggedCount += 1;

            worker.ReportProgress(0, summary);

            // Defaults applied before parsing; the Time Limit, Exam Name and Date tag lines can
            // overwrite them.
            Exam.TimeLimitMinutes = 120;
            Exam.Name = Properties.Resources.Text_NewTestName;
            Exam.ExamDate = "";
            // Decrypted marker strings compared against line starts and used as title prefixes;
            // they are named as they stand.
            var ACTION_IPA_QUESTION = TextUtilities.DecryptText(_L("89S4xXfhm4rUbnS9hxDJjA=="));
            var ACTION_IPA_EXAM = TextUtilities.DecryptText(_L("OkgQBd63NyO4/Ga+5f9VPA=="));
            var ACTION_IPA_2013_01 = TextUtilities.DecryptText(_L("9sUy6t/i4Rqdl1V6zwuNTw=="));
            var ACTION_IPA_2013_02 = TextUtilities.DecryptText(_L("jUkwFObOkKYShp58LcV/hZbHJHY8y9FTqQmhYNhDjZ8="));
            var ACTION_SHAREPOINT = TextUtilities.DecryptText(_L("C3VSzOaktTnTRnyxJsIK6g=="));
            var ACTION_IPA_114 = TextUtilities.DecryptText(_L("TTmvdaFPsTKYJ2mqOD5Lrg=="));
            var ACTION_AOTDW = TextUtilities.DecryptText(_L("W2xZNmt2SHJhUE27TA6+OQ=="));
            var ACTION_CA = TextUtilities.DecryptText(_L("yaVDQ9ethvng8BYu6VaQ8w=="));
            var ACTION_HTML_ENCODE = TextUtilities.DecryptText(_L("+e4gTDR7LG/jdqkI5/xy4JdlY7nfSCmFp8Yi5DNDeEY="));
            // These three share their ciphertext with the keys written into image runs, so they
            // look up an image's top, height and id.
            var PREFIX_DECISION = TextUtilities.DecryptText(_L("xe8tSJioxbxDJ/z/p/BY+Q=="));
            var PREFIX_YOUR_ANSWER = TextUtilities.DecryptText(_L("P9Iiiiwh7ZnYU3hp5+zI6Q=="));
            var PREFIX_DRAGDROP_ANSWER = TextUtilities.DecryptText(_L("lpymCEwlacA6KOBGPaBTgw=="));
            var PREFIX_CASE_NUMBERING = TextUtilities.DecryptText(_L("BHe4MJrPrexqhYq8xzts2A=="));

            try
            {
                // text accumulates the lines of the part currently being read, and block says what
                // that text belongs to. Every marker line first writes the pending text into the
                // right document and then resets both.
                var text = "";
                var block = ParseBlock.None;

                var builder = new DocumentBuilder();

                // currentParent decides where a new question goes: null means the exam's own
                // Questions list, and otherwise a QuestionBlock group, an Exam3 case study, or an
                // exam.
                DataClass.Exam currentExam = null;
                Question2 currentQuestion = null;
                AnswerOption currentAnswer = null;
                var number = 0;
                var lineIndex = 0;

                var lastScore = 0d;
                var lastPage = 0;
                var lineCount = lines.Count;
                var createdQuestions = new List<Question2>();
                object currentParent = null;

                foreach (ScoreRecord lineRecord in lines)
                {
                    if (string.IsNullOrEmpty(lineRecord.Name))
                        continue;
                    summary.TotalQuestions = Exam.Questions.Count( );
                    // Blocks the worker thread on the task until the child count is available.
                    summary.CorrectCount = Exam.CountChildren().Result;

                    worker.ReportProgress(RichTextHelper.ComputePercent(lineCount, lineIndex++), summary);
                    foreach (var imageRun in imageRuns)
                    {
                        if (imageRun.IsEnabled)
                            continue;
                        var topItem = imageRun.FindItem(PREFIX_DECISION);
                        if (null != topItem)
                        {
                            // Images shorter than 10 units are treated as inline and get a marker
                            // followed by a space; taller ones get a marker on its own line and
                            // their top shifted by 10.
                            if (10 > ImageUtility.ParseLocalizedDouble(imageRun.GetValue(PREFIX_YOUR_ANSWER)))
                            {
                                var top = ImageUtility.ParseLocalizedDouble(topItem.Value);
                                if (top > lastScore && top < lineRecord.Score)
                                {
                                    text += "[@_" + imageRun.GetValue(PREFIX_DRAGDROP_ANSWER) + "_@] ";
                                    // Marks the image as placed so later lines and the final sweep
                                    // do not insert it again.
                                    imageRun.IsEnabled = true;
                                }
                            }
                            else
                            {
                                var top = ImageUtility.ParseLocalizedDouble(topItem.Value) + 10;
                                if (top > lastScore && top < lineRecord.Score)
                                {
                                    text += "\r\n[@_" + imageRun.GetValue(PREFIX_DRAGDROP_ANSWER) + "_@]\r\n";
                                    imageRun.IsEnabled = true;
                                }
                            }
                        }
                    }
                    var lineText = lineRecord.Name;
                    lineText = TextUtilities.RemoveChars("", lineText);
                    // A gap strictly between 20 and 25 on the same page counts as a paragraph
                    // break; for example 1100 to 1122 prefixes a newline, while 1100 to 1125 does
                    // not.
                    if (25 > lineRecord.Score - lastScore && 20 < lineRecord.Score - lastScore && lineRecord.Id == lastPage)
                        lineText = "\n" + lineText;
                    lastScore = lineRecord.Score;
                    lastPage = lineRecord.Id;
                    // Used for "Key: Value" tag lines; only tags[1] is read as the value, so
                    // anything after a second colon is dropped.
                    var tags = lineText.Trim().Split(':');
                    // A header line closes any open explanation and starts a new exam, titled from
                    // the text after ACTION_IPA_2013_01 when the line begins with it.
                    // currentQuestion and currentParent are left as they were.
                    if (DocumentBuilder.MatchesHeaderPattern(lineText))
                    {
                        var examName = "";
                        if (0 == lineText.Trim().IndexOf(ACTION_IPA_2013_01))
                        {
                            examName = lineText.Trim().Substring(ACTION_IPA_2013_01.Length).Trim();
                            if (string.IsNullOrEmpty(examName))
                                examName = "";
                        }
                        if (ParseBlock.ExplanationBlock == block)
                            currentQuestion.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        text = "";
                        block = ParseBlock.None;

                        var abt = ACTION_IPA_EXAM;
                        // The number is the position the new exam will take in Exam.Questions;
                        // titles are renumbered again after parsing.
                        number = Exam.Questions.Count + 1;
                        currentExam = ExamFactory.CreateExam(abt + number, false);
                        if (!string.IsNullOrEmpty(examName))
                            currentExam.Title = examName;
                        Application.Current.Dispatcher.Invoke(() => Exam.Questions.Add(currentExam));
                    }
                    else if (DocumentBuilder.MatchesQuestionPattern(lineText))
                    {
                        // Need process the explanation text now or will get skipped in the following if statement
                        if (ParseBlock.ExplanationBlock == block)
                            currentQuestion.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        // Should we create a new Exam first
                        var createdExam = false;
                        // A question pattern before any exam creates one, together with a first
                        // empty question that is later attached to the new group.
                        if (null == currentExam)
                        {
                            var abu = "Exam ";
                            number = Exam.Questions.Count + 1;
                            currentExam = ExamFactory.CreateExam(abu + number, false);
                            Application.Current.Dispatcher.Invoke(() => Exam.Questions.Add(currentExam));
                            number = currentExam.Questions.Count + 1;
                            currentQuestion = builder.CreateNode(ACTION_IPA_114 + number, currentExam, QuestionKind.None);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // FlowDocument is a WPF object, so each one is created on the UI
                                // thread.
                                currentQuestion.QuestionDocument = new FlowDocument();
                                currentQuestion.ExplanationDocument = new FlowDocument();
                            }
                            );
                            createdExam = true;
                        }
                        // Each question pattern line opens a new QuestionBlock numbered by the
                        // exam's item count; it becomes currentParent so the following questions
                        // are added to it.
                        var group = new QuestionBlock(true);
                        number = currentExam.Items.Count + 1;
                        group.Title = ACTION_IPA_2013_02 + number;
                        group.Id = Guid.NewGuid();
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            currentExam.Items.Add(group);
                            currentParent = group;
                            // Should we attach the first question now
                            if (createdExam)
                                group.Questions.Add(currentQuestion);
                        }
                        );

                        // The question pattern line itself is not kept; the question text starts
                        // with the next line.
                        text = "";
                        block = ParseBlock.QuestionBlock;
                    }
                    else if (DocumentBuilder.MatchesFooterPattern(lineText))
                    {
                        var createExam = true;
                        if (ParseBlock.ExplanationBlock == block)
                        {
                            currentQuestion.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        }
                        else if (ParseBlock.AnswerBlock == block && string.IsNullOrEmpty(currentQuestion.RightAnswers) && !string.IsNullOrEmpty(text.Trim()))
                        {
                            if (null == currentAnswer)
                            {
                                currentAnswer = builder.BuildAnswerItem(currentQuestion);
                            }
                            if (!currentQuestion.Answers.Contains(currentAnswer))
                            {
                                currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                currentQuestion.Answers.Add(currentAnswer);
                            }
                            currentQuestion.Type = QuestionKind.Heading;
                            currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                        }
                        else if (ParseBlock.QuestionBlock == block)
                        {
                            // When the footer only closes question text, no new exam is created
                            // after it.
                            createExam = false;
                            currentQuestion.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        }
                        text = "";
                        block = ParseBlock.CaseStudy;

                        // An exam with no questions and no items is reused rather than followed by
                        // another empty one.
                        if ( Exam.Questions.Count > 0)
                        {
                            var lastExam = Exam.Questions.Last();
                            if (0 == lastExam.Questions.Count && 0 == lastExam.Items.Count)
                            {
                                createExam = false;
                            }
                        }
                        if (createExam)
                        {
                            var abt = ACTION_IPA_EXAM;
                            number = Exam.Questions.Count + 1;
                            currentExam = ExamFactory.CreateExam(abt + number, false);
                            // Reset so questions after the footer go directly into the new exam's
                            // Questions list.
                            currentParent = null;
                            Application.Current.Dispatcher.Invoke(() => Exam.Questions.Add(currentExam));
                        }
                    }
                    else if (DocumentBuilder.MatchesAnswerPattern(lineText))
                    {
                        if (null == currentExam)
                        {
                            var abt = ACTION_IPA_EXAM;
                            number = Exam.Questions.Count + 1;
                            currentExam = ExamFactory.CreateExam(abt + number, false);
                            Application.Current.Dispatcher.Invoke(() => Exam.Questions.Add(currentExam));
                            currentParent = currentExam;
                        }
                        // Case-study text collected since a footer becomes an Exam3 item with that
                        // text as its document, and the questions that follow are added under it.
                        if (( ParseBlock.CaseStudy == block) && !string.IsNullOrEmpty(text.Trim()))
                        {
                            var abt = ACTION_SHAREPOINT;
                            number = currentExam.Items.Count + 1;
                            var caseStudy = new Exam3(true);
                            caseStudy.Title = abt + number;
                            caseStudy.Id = Guid.NewGuid();
                            caseStudy.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                            Application.Current.Dispatcher.Invoke(() => currentExam.Items.Add(caseStudy));
                            currentParent = caseStudy;
                        }
                        // The Contains check keeps an option from being added twice; when it is
                        // already present, its document is rebuilt from its stored Answer text
                        // with the new text appended.
                        if (( ParseBlock.AnswerBlock == block || ParseBlock.CorrectAnswer == block) && string.IsNullOrEmpty(currentQuestion.RightAnswers) && !string.IsNullOrEmpty(text.Trim()))
                        {
                            if (null == currentAnswer)
                                currentAnswer = builder.BuildAnswerItem(currentQuestion);
                            // If the option with same content exists, append part of questions to existing one
                            if (!currentQuestion.Answers.Contains(currentAnswer))
                            {
                                currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                currentQuestion.Answers.Add(currentAnswer);
                            }
                            else
                            {
                                currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, currentAnswer.Answer + text.Trim());
                            }

                            currentQuestion.Type = QuestionKind.Heading;
                            currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                        }
                        if (ParseBlock.ExplanationBlock == block)
                            currentQuestion.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        if (ParseBlock.QuestionBlock == block)
                            currentQuestion.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        // This runs even when RightAnswers is already set, so option text gathered
                        // after a correct-answer line is still stored, creating and attaching an
                        // option if none is pending.
                        if (ParseBlock.AnswerBlock == block && !string.IsNullOrEmpty(text.Trim()))
                        {
                            if (null == currentAnswer)
                            {
                                currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                currentQuestion.Answers.Add(currentAnswer);
                                currentQuestion.Type = QuestionKind.Heading;
                            }
                            currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                        }

                        // The rest of the marker line becomes the first text of the new question.
                        var remainder = DocumentBuilder.RemoveAnswerPattern(lineText);
                        text = remainder;
                        block = ParseBlock.QuestionBlock;
                        number = currentExam.Questions.Count + 1;
                        // The name passed here is replaced inside the dispatcher call by one
                        // numbered within the parent the question is actually added to; for
                        // example a group already holding 3 questions gives ACTION_IPA_114 + 4.
                        currentQuestion = builder.CreateNode(ACTION_IPA_114 + number, currentExam, QuestionKind.None);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            currentQuestion.QuestionDocument = new FlowDocument();
                            currentQuestion.ExplanationDocument = new FlowDocument();
                            // Every question created here is recorded, so sections can be filled
                            // in for all of them after parsing.
                            createdQuestions.Add(currentQuestion);
                            // Need remember parent to be used for group if required
                            if (null == currentParent)
                            {
                                number = currentExam.Questions.Count + 1;
                                currentQuestion.Name = ACTION_IPA_114 + number;
                                currentExam.Questions.Add(currentQuestion);
                            }
                            else if (currentParent is Exam3)
                            {
                                var caseStudy = currentParent as Exam3;
                                number = caseStudy.Questions.Count + 1;
                                currentQuestion.Name = ACTION_IPA_114 + number;
                                caseStudy.Questions.Add(currentQuestion);
                            }
                            else if (currentParent is QuestionBlock)
                            {
                                var group = currentParent as QuestionBlock;
                                number = group.Questions.Count + 1;
                                currentQuestion.Name = ACTION_IPA_114 + number;
                                group.Questions.Add(currentQuestion);
                            }
                            else if (currentParent is DataClass.Exam)
                            {
                                var parentExam = currentParent as DataClass.Exam;
                                number = parentExam.Questions.Count + 1;
                                currentQuestion.Name = ACTION_IPA_114 + number;
                                parentExam.Questions.Add(currentQuestion);
                            }
                        }
                        );
                        // Cleared so the next option marker or tag line starts a fresh option for
                        // the new question.
                        currentAnswer = null;
                    }
                    else
                    {
                        // A line starting with ACTION_CA stores any pending option and then starts
                        // or extends the explanation with the text after the prefix. Unlike the
                        // two similar branches below, it leaves RightAnswers empty.
                        if (0 == lineText.Trim().IndexOf(ACTION_CA))
                        {
                            if ((ParseBlock.AnswerBlock == block || ParseBlock.CorrectAnswer == block) && string.IsNullOrEmpty(currentQuestion.RightAnswers) && !string.IsNullOrEmpty(text.Trim()))
                            {
                                if (null == currentAnswer)
                                    currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                // If the option with same content exists, append part of questions to existing one
                                if (!currentQuestion.Answers.Contains(currentAnswer))
                                {
                                    currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                    currentQuestion.Answers.Add(currentAnswer);
                                }
                                else
                                {
                                    currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, currentAnswer.Answer + text.Trim());
                                }

                                currentQuestion.Type = QuestionKind.Heading;
                                currentQuestion.RightAnswers = "";
                            }
                            if (ParseBlock.ExplanationBlock != block)
                            {
                                text = lineText.Trim().Substring( ACTION_CA.Length, lineText.Trim().Length - ACTION_CA.Length) + " \n";
                                block = ParseBlock.ExplanationBlock;
                            }
                            else if (ParseBlock.ExplanationBlock == block)
                            {
                                text += lineText.Trim().Substring( ACTION_CA.Length, lineText.Trim().Length - ACTION_CA.Length) + " \n";
                            }
                        }
                        else if (lineText.Trim() == ACTION_HTML_ENCODE)
                        {
                            // A line that is exactly ACTION_HTML_ENCODE is dropped without
                            // touching the buffer or the state.
                            continue;
                        }
                        else if (0 == lineText.Trim().IndexOf(ACTION_HTML_ENCODE))
                        {
                            if (ParseBlock.AnswerBlock == block && string.IsNullOrEmpty(currentQuestion.RightAnswers) && !string.IsNullOrEmpty(text.Trim()))
                            {
                                if (null == currentAnswer)
                                    currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                if (!currentQuestion.Answers.Contains(currentAnswer))
                                {
                                    currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                    currentQuestion.Answers.Add(currentAnswer);
                                }
                                currentQuestion.Type = QuestionKind.Heading;
                                currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                            }
                            if (ParseBlock.ExplanationBlock != block)
                            {
                                text = lineText.Trim().Substring( ACTION_HTML_ENCODE.Length, lineText.Trim().Length - ACTION_HTML_ENCODE.Length) + " \n";
                                block = ParseBlock.ExplanationBlock;
                            }
                            else if (ParseBlock.ExplanationBlock == block)
                            {
                                text += lineText.Trim().Substring( ACTION_HTML_ENCODE.Length, lineText.Trim().Length - ACTION_HTML_ENCODE.Length) + " \n";
                            }
                        }
                        else if (0 == lineText.Trim().IndexOf(ACTION_AOTDW))
                        {
                            if (ParseBlock.AnswerBlock == block && string.IsNullOrEmpty(currentQuestion.RightAnswers) && !string.IsNullOrEmpty(text.Trim()))
                            {
                                if (null == currentAnswer)
                                    currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                if (!currentQuestion.Answers.Contains(currentAnswer))
                                {
                                    currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                    currentQuestion.Answers.Add(currentAnswer);
                                }
                                currentQuestion.Type = QuestionKind.Heading;
                                currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                            }
                            if (ParseBlock.ExplanationBlock != block)
                            {
                                text = lineText.Trim().Substring( ACTION_AOTDW.Length, lineText.Trim().Length - ACTION_AOTDW.Length) + " \n";
                                block = ParseBlock.ExplanationBlock;
                            }
                            else if (ParseBlock.ExplanationBlock == block)
                            {
                                text += lineText.Trim().Substring( ACTION_AOTDW.Length, lineText.Trim().Length - ACTION_AOTDW.Length) + " \n";
                            }
                        }
                        else
                        {
                            var isOption = false;
                            // Option detection is skipped inside an explanation, so explanation
                            // lines that look like options stay part of the explanation.
                            if (ParseBlock.ExplanationBlock != block)
                            {
                                for (var i = 0; i < AppState.Instance.ProtectedValue.Length; i++)
                                {
                                    // A line starts an option when it begins with entry i of
                                    // ProtectedValue followed by PREFIX_CASE_NUMBERING; the
                                    // option's symbol is then OptionLetters[i], so both sequences
                                    // must line up by index.
                                    if (0 == lineText.Trim().IndexOf(AppState.Instance.ProtectedValue[i] + PREFIX_CASE_NUMBERING))
                                    {
                                        isOption = true;
                                        // Save last answer if any or question
                                        if (ParseBlock.QuestionBlock == block)
                                            currentQuestion.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                        if (ParseBlock.AnswerBlock == block)
                                        {
                                            currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                            // Answer keeps the raw text so that later tag lines
                                            // can rebuild the document from it plus more text.
                                            currentAnswer.Answer = text;
                                        }
                                        currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                        currentAnswer.Symbol = OptionLetters[i].ToString();
                                        currentQuestion.Answers.Add(currentAnswer);
                                        // Exactly two characters are cut from the trimmed line,
                                        // which covers the whole marker only when the entry plus
                                        // PREFIX_CASE_NUMBERING is two characters long.
                                        text = lineText.Trim().Substring(2) + " \n";
                                        block = ParseBlock.AnswerBlock;
                                        break;
                                    }
                                }
                            }
                            if (isOption)
                                continue;
                            // A line with no colon is plain content and is appended only while
                            // some part is open.
                            if (2 > tags.Length)
                            {
                                if (ParseBlock.None != block)
                                    text += lineText + " \n";
                            }
                            else
                            {
                                // Tags
                                switch (tags[0].Trim())
                                {
                                    // A Section tag first turns correct-answer text into a final
                                    // option. A single option with no answer makes the question a
                                    // Heading; a second option on a Table2 question drops the
                                    // first option and makes it Paragraph2.
                                    case "Section":
                                        // Last correct answer of explanation should be parsed here
                                        if (!string.IsNullOrEmpty(text) && ParseBlock.CorrectAnswer == block)
                                        {
                                            currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                            currentAnswer.Symbol = ACTION_IPA_QUESTION;
                                            currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                                            currentQuestion.Answers.Add(currentAnswer);
                                            if (1 == currentQuestion.Answers.Count)
                                            {
                                                if (string.IsNullOrEmpty(currentQuestion.RightAnswers))
                                                {
                                                    currentQuestion.Type = QuestionKind.Heading;
                                                    currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                                                }
                                            }
                                            else if (2 == currentQuestion.Answers.Count && (currentQuestion.Type == QuestionKind.Table2))
                                            {
                                                currentQuestion.Type = QuestionKind.Paragraph2;
                                                currentQuestion.Answers.RemoveAt(0);
                                                currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                                            }
                                            text = "";
                                        }
                                        var sectionName = tags[1].Trim();
                                        // Sections are matched by exact name, so each distinct
                                        // name is created once and shared by all questions that
                                        // name it.
                                        var section = Exam.Sections.FirstOrDefault(x => x.Name == sectionName);
                                        if (null == section)
                                        {
                                            section = ExamFactory.CreateSection(sectionName);
                                            Application.Current.Dispatcher.Invoke(() => Exam.Sections.Add(section));
                                        }
                                        currentQuestion.SectionLink = section;
                                        block = ParseBlock.None;
                                        break;
                                    case "Number":
                                        Exam.Number = tags[1].Trim();
                                        block = ParseBlock.None;
                                        break;
                                    case "File Version":
                                    case "Version":
                                        Exam.TestVersion = tags[1].Trim();
                                        block = ParseBlock.None;
                                        break;
                                    case "Date":
                                        Exam.ExamDate = tags[1].Trim();
                                        block = ParseBlock.None;
                                        break;
                                    case "Passing Score":
                                        Exam.MaxPoints = ImageUtility.ParseIntOrZero(tags[1].Trim());
                                        block = ParseBlock.None;
                                        break;
                                    case "Time Limit":
                                        // " min" is removed before parsing, so "90 min" gives 90;
                                        // anything ParseIntOrZero cannot read gives 0.
                                        Exam.TimeLimitMinutes = ImageUtility.ParseIntOrZero(tags[1].Trim().Replace(" min", ""));
                                        block = ParseBlock.None;
                                        break;
                                    case "Exam":
                                    case "Exam Name":
                                    case "Exam name":
                                        Exam.Name = tags[1].Trim();
                                        block = ParseBlock.None;
                                        break;
                                    case "Answer":
                                    case "ANSWER":
                                    case "Answer(s)":
                                    case "Answer (s)":
                                    case "Answers":
                                    case "Correct Answer":
                                    case "Correct Answers":
                                    case "Correct answers":
                                    case "Correct answer":
                                        var collectedText = text.Trim();
                                        // Inside an explanation an answer tag is ignored
                                        // completely; the line is not even added to the text.
                                        if (ParseBlock.ExplanationBlock == block)
                                            break;
                                        if (ParseBlock.QuestionBlock == block)
                                        {
                                            currentQuestion.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, collectedText);
                                            block = ParseBlock.AnswerBlock;
                                            text = "";
                                        }
                                        // Case-study text that ends in an answer tag, without a
                                        // question line in between, is discarded.
                                        if( ( ParseBlock.CaseStudy == block))
                                        {
                                            text = "";
                                        }
                                        if (ParseBlock.AnswerBlock == block)
                                        {
                                            if (null == currentAnswer)
                                            {
                                                currentAnswer = builder.BuildAnswerItem(currentQuestion);
                                            }
                                            currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, currentAnswer.Answer + text.Trim());
                                            currentAnswer.Answer = text;
                                            text = "";
                                        }

                                        block = ParseBlock.CorrectAnswer;
                                        // Sets the raw answer value, then checks it. A single
                                        // character counts only if it occurs in ProtectedValue and
                                        // options exist. Longer values have commas and spaces
                                        // removed, and every remaining character must occur in
                                        // ProtectedValue; for example "B, D" becomes "BD" and the
                                        // question becomes Paragraph2 when both letters occur
                                        // there.
                                        currentQuestion.RightAnswers = tags[1].Trim();
                                        if (1 == currentQuestion.RightAnswers.Length)
                                        {
                                            if (0 <= AppState.Instance.ProtectedValue.IndexOf(currentQuestion.RightAnswers) && 0 < currentQuestion.Answers.Count)
                                            {
                                                currentQuestion.Type = QuestionKind.Heading;
                                                currentQuestion.RightAnswers = currentQuestion.RightAnswers.Replace(",", "").Replace(" ", "");
                                            }
                                        }
                                        else
                                        {
                                            var letters = currentQuestion.RightAnswers.Replace(",", "").Replace(" ", "");
                                            // An empty answer value has length 0, so it always
                                            // comes here and is always invalid.
                                            var invalid = currentQuestion.RightAnswers.Length == 0;
                                            for (var i = 0; i < letters.Length; ++i)
                                                if (0 > AppState.Instance.ProtectedValue.IndexOf(letters[i].ToString())) invalid = true;

                                            // An invalid answer with no options becomes a single
                                            // option "A" holding the raw answer text with an empty
                                            // document. Only the plain case keeps it as
                                            // currentAnswer, so following lines can be added to
                                            // it.
                                            if (invalid && 0 == currentQuestion.Answers.Count)
                                            {
                                                if (0 <= collectedText.IndexOf("HOTSPOT"))
                                                {
                                                    currentQuestion.Type = QuestionKind.Heading;
                                                    var answer = new AnswerOption
                                                    {
                                                        Answer = tags[1].Trim(),
                                                        Symbol = "A",
                                                        Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim())
                                                    };
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                        {
                                                            answer.Document = new FlowDocument();
                                                        }
                                                        );
                                                    currentQuestion.Answers.Add(answer);
                                                }
                                                else if (0 <= collectedText.IndexOf("DRAG DROP"))
                                                {
                                                    currentQuestion.Type = QuestionKind.Heading;
                                                    var answer = new AnswerOption
                                                    {
                                                        Answer = tags[1].Trim(),
                                                        Symbol = "A",
                                                        Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim())
                                                    };
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                        {
                                                            answer.Document = new FlowDocument();
                                                        }
                                                        );
                                                    currentQuestion.Answers.Add(answer);
                                                }
                                                else
                                                {
                                                    currentQuestion.Type = QuestionKind.Heading;
                                                    var answer = new AnswerOption
                                                    {
                                                        Answer = tags[1].Trim(),
                                                        Symbol = "A",
                                                    };
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        answer.Document = new FlowDocument();
                                                    }
                                                    );
                                                    currentQuestion.Answers.Add(answer);
                                                    currentAnswer = answer;
                                                }
                                            }
                                            else if (invalid && 1 < currentQuestion.Answers.Count)
                                            {
                                                currentQuestion.Type = QuestionKind.Paragraph2;
                                                currentQuestion.RightAnswers = "";
                                            }
                                            else
                                            {
                                                currentQuestion.Type = QuestionKind.Paragraph2;
                                                currentQuestion.RightAnswers = currentQuestion.RightAnswers.Replace(",", "").Replace(" ", "");
                                            }
                                        }
                                        break;
                                    default:
                                        // Lines with a colon that are not known tags are kept as
                                        // ordinary content.
                                        if (ParseBlock.None != block)
                                            text += lineText + "\n";
                                        break;
                                }
                            }
                        }
                    }
                }
                // Last explanation should be parsed here
                if (ParseBlock.ExplanationBlock == block && !string.IsNullOrEmpty(text.Trim()))
                    currentQuestion.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());

                // Images never placed before a line, for example those below the last line, are
                // appended as block markers to whatever part is still open.
                foreach (var imageRun in imageRuns)
                {
                    if (imageRun.IsEnabled)
                        continue;
                    else
                    {
                        text += "\r\n[@_" + imageRun.GetValue(PREFIX_DRAGDROP_ANSWER) + "_@]\r\n";
                        imageRun.IsEnabled = true;
                    }
                }
                // Last answer should be parsed here
                if (ParseBlock.AnswerBlock == block && !string.IsNullOrEmpty(text.Trim()))
                {
                    if (null == currentAnswer)
                        currentAnswer = builder.BuildAnswerItem(currentQuestion);
                    currentAnswer.Document = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                    currentQuestion.Answers.Add(currentAnswer);
                    currentQuestion.Type = QuestionKind.Heading;
                    currentQuestion.RightAnswers = ACTION_IPA_QUESTION;
                }
                else if (ParseBlock.ExplanationBlock == block && !string.IsNullOrEmpty(text.Trim()))
                {
                    currentQuestion.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, text.Trim());
                }
                // Final clean-up runs on the UI thread: it makes sure a section exists, assigns
                // the last section to created questions without one, folds loose questions into a
                // group, and removes empty exams.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (0 == Exam.Sections.Count)
                    {
                        Exam.Sections.Add(new Section2 { Id = Guid.NewGuid(), Name = Properties.Resources.Text_DefaultSection });
                    }
                    // LastOrDefault means the default is the section created last, or the newly
                    // added default section when none existed.
                    var defaultSection = Exam.Sections.LastOrDefault();
                    foreach ( var question in createdQuestions)
                    {
                        if (null == question.SectionLink)
                            question.SectionLink = defaultSection;
                    }

                    foreach (var exam in Exam.Questions)
                    {
                        // After this loop no exam has both items and loose questions: loose
                        // questions move into a new group appended after the existing items.
                        if (0 < exam.Items.Count && 0 < exam.Questions.Count)
                        {
                            var group = new QuestionBlock(true);
                            number = exam.Items.Count + 1;
                            group.Title = ACTION_IPA_2013_02 + number;
                            group.Id = Guid.NewGuid();
                            foreach (var question in exam.Questions)
                            {
                                group.Questions.Add(question);
                            }
                            exam.Items.Add(group);
                            exam.Questions.Clear();
                        }
                    }

                    // Iterates backwards so RemoveAt does not shift the positions still to be
                    // visited.
                    for (var i = Exam.Questions.Count - 1; 0 <= i; i--)
                    {
                        var exam = Exam.Questions[i];
                        if (exam.IsEmpty())
                        {
                            Exam.Questions.RemoveAt(i);
                        }
                    }
                }
                );
                // Titles are renumbered from 1 in final order, so gaps left by removed empty exams
                // disappear.
                var numbering = 1;
                foreach (var exam in Exam.Questions)
                {
                    var abc = ACTION_IPA_EXAM + numbering++;
                    exam.Title = abc;
                }
                createdQuestions.Clear();

                // Finish is negative, so the bar goes indeterminate just before RunWorkerCompleted
                // closes the window.
                worker.ReportProgress((int)ProgressState.Finish, summary);
            }
            catch (Exception ex)
            {
                // Parsing errors are shown here, and DoWork then returns normally, so the window
                // closes without a second message; changes already made to Exam are left as they
                // are.
                RichTextHelper.LogException(ex);
                var message = Properties.Resources.Message_UnableImportPDF.Replace("{{MESSAGE}}", ex.Message);
                MessageBox.Show(message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                worker.ReportProgress((int)ProgressState.Finish, summary);
                return;
            }
        }
    }
}
