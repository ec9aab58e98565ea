/*
 * Converts a WPF FlowDocument into an exam structure on a BackgroundWorker, in two phases. First
 * each block is flattened to text on the UI dispatcher: runs become style-tagged JSON fragments
 * through SerializeRun and SerializeSpan, and images are registered in ImageRegistry by
 * SerializeImage and replaced by GUID tokens. Then that text is split into lines and fed through a
 * marker-driven state machine. It tracks the current block kind, an accumulated note, the current
 * exam container, the testlet or question set, the question and the answer, and creates objects
 * under the Exam2 held in the Exam property. Progress flows out through one shared ScoreSummary to
 * OnImportProgressChnaged, and OnImportProgressCompleted fires once the worker ends.
 */
using ExamCreator.DataClass;
using ExamCreator.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses.Import
{
    /// <summary>
    /// The worker body reads Exam and Document through the properties below, so they should not be
    /// reassigned until OnImportProgressCompleted has fired for the current import.
    /// </summary>
    public class ExamImporter
    {
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        private static string _L(string _l) { return _l; }

        //use event handler for calling the result of thread and use for background worker calling completed function.
        public event EventHandler<ScoreSummary> OnImportProgressChnaged;
        /// <summary>
        /// Raised with a null argument after the worker ends, on success and on failure alike; on
        /// failure Exam.Questions has already been cleared by then.
        /// </summary>
        public event EventHandler<ScoreSummary> OnImportProgressCompleted;
        /// <summary>
        /// Target of the import: DoWork appends exam containers to its Questions and sections to
        /// its Sections, and fills header fields such as Number, TestVersion and Name from
        /// key/value lines.
        /// </summary>
        public Exam2 Exam { get; set; }

        /// <summary>
        /// Source document; its Blocks are read on the UI dispatcher during the first phase.
        /// </summary>
        public FlowDocument Document { get; set; }

        /// <summary>
        /// Parses the flow document into the exam element in the background
        /// </summary>
        /// <param name="exam">Exam element which receives the parsed data</param>
        /// <param name="document">Document whose content is parsed</param>
        public void parseFlowDocument(Exam2 exam, FlowDocument document, ProgressBar progressBar = null)
        {
            this.Exam = exam;
            this.Document = document;

            // Handed to RunWorkerAsync as the worker argument; the DoWork body works from the Exam
            // and Document properties instead of e.Argument.
            ExamPageItem arg = new ExamPageItem()
            {
                Content = document,
                Question = exam,
                PageNumber = 0,
                ProgressIndicator = null
            };

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // Runs on a thread-pool thread, so every touch of FlowDocument elements or new
            // FlowDocument objects is marshalled through Application.Current.Dispatcher.
            backgroundWorker.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                DocumentBuilder builder = new DocumentBuilder();

                // One instance is reused for every progress report, so handlers see the same
                // object mutate between calls rather than a snapshot.
                ScoreSummary progressUserState = new ScoreSummary();
                // Phase one reports progress per block; the percentage comes from
                // RichTextHelper.ComputePercent using the block count and the index before
                // increment, so the first report uses index 0.
                int stepCount = Document.Blocks.Count;
                int processCount = 0;
                string documentText = "";
                int currentStepIndex = 0;

                // FlaggedCount carries the phase: 1 while blocks are serialized, 2 once line
                // parsing starts.
                progressUserState.FlaggedCount = 1;
                foreach (var block in Document.Blocks)
                {
                    // WrongCount carries the number of images registered so far, which grows as
                    // SerializeImage registers each image.
                    progressUserState.WrongCount = ImageRegistry.Images.Count;
                    worker.ReportProgress(RichTextHelper.ComputePercent(stepCount, currentStepIndex++), progressUserState);

                    //I need to invoke
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        string blockText = "";
                        // Only Paragraph and BlockUIContainer blocks produce text; any other block
                        // kind adds an empty string.
                        if (block is Paragraph)
                        {
                            Paragraph paragraph = block as Paragraph;
                            string paragraphText = "";
                            // Inlines other than Run, Span and image-holding InlineUIContainer,
                            // such as a LineBreak placed directly in the paragraph, add nothing.
                            foreach (var inline in paragraph.Inlines)
                            {
                                if (inline is Run)
                                {
                                    paragraphText += SerializeRun(inline as Run);
                                }
                                else if (inline is Span)
                                {
                                    paragraphText += SerializeSpan(inline as Span);
                                }
                                else if (inline is InlineUIContainer)
                                {
                                    InlineUIContainer inlineUIContainer = inline as InlineUIContainer;
                                    if (inlineUIContainer.Child is Image)
                                    {
                                        Image imageEle = inlineUIContainer.Child as Image;
                                        imageEle.InvalidateVisual();
                                        paragraphText += SerializeImage(imageEle, Document, Exam);
                                    }
                                }
                            }
                            // Each paragraph ends with CRLF, so the later split on '\n' leaves a
                            // trailing '\r' on lines that Trim removes.
                            blockText += paragraphText + "\r\n";
                        }
                        else if (block is BlockUIContainer)
                        {
                            string uiContainerText = "";
                            BlockUIContainer blockUIContainer = block as BlockUIContainer;
                            if (blockUIContainer.Child is Image)
                            {
                                Image imageEle = blockUIContainer.Child as Image;
                                imageEle.InvalidateVisual();
                                // A block-level image is surrounded by line breaks so its token
                                // always sits on a line of its own.
                                uiContainerText += "\r\n" + SerializeImage(imageEle, Document, Exam) + "\r\n";
                            }
                            blockText += uiContainerText + "\r\n";
                        }
                        documentText += blockText;
                    }));
                }

                // Second phase: any exception here reports Finish and is rethrown, which
                // BackgroundWorker passes to RunWorkerCompleted as e.Error.
                try
                {
                    progressUserState.FlaggedCount = 2;

                    // note collects the text of the block currently open; each marker flushes it
                    // into the matching document and resets it.
                    string note = "";
                    // The current state; it decides what the next marker flushes and whether plain
                    // text is kept.
                    BlockKind _blockType = BlockKind.None;
                    // The current exam container, an Exam placed inside Exam.Questions; new
                    // questions land here when no testlet or set is open.
                    Exam currentExam = null;
                    Question2 Question = null;
                    // The answer currently being filled; reset to null when a new question starts
                    // so the next answer is built fresh.
                    AnswerOption answerHistory = null;
                    int procnt = 0;

                    // Blank and whitespace-only lines, including the bare '\r' left between
                    // paragraphs, are dropped before counting, so AnsweredCount holds the number
                    // of lines that will be parsed.
                    List<string> strlines = documentText.Split('\n').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                    processCount = strlines.Count;
                    progressUserState.AnsweredCount = processCount;

                    // Collects every question started by a question marker, so the final pass can
                    // give a section to each question that never got one.
                    List<Question2> Questions = new List<Question2>();
                    // Either null, an Exam3 testlet or a QuestionBlock; decides where new
                    // questions are added and how GetNextQuestionTitle numbers them.
                    object currentTestletOrSet = null;

                    foreach (string _line in strlines)
                    {
                        // SkippedCount counts lines consumed so far.
                        progressUserState.SkippedCount++;

                        if (string.IsNullOrEmpty(_line.Trim()))
                            continue;

                        // Refreshes the totals carried in the progress state before each line's
                        // report.
                        progressUserState.TotalQuestions = Exam.Questions.Count;
                        progressUserState.CorrectCount = Exam.CountChildren().Result;
                        progressUserState.WrongCount = ImageRegistry.Images.Count;

                        System.Console.WriteLine(string.Format("Progress {0} / {1}", processCount, procnt));
                        worker.ReportProgress(RichTextHelper.ComputePercent(processCount, procnt++), progressUserState);

                        // Content is taken from line, which is trimmed and passed through
                        // TextUtilities.RemoveChars, while markers are tested on checkline, which
                        // starts from the untrimmed original.
                        string line = _line.Trim();
                        line = TextUtilities.RemoveChars("", line);

                        string checkline = _line;
                        // Block delimiters are removed before marker tests, so a marker still
                        // matches when a delimiter precedes it on the same line.
                        checkline = checkline.Replace("{%__endBlock__%}", "");
                        checkline = TextUtilities.ReplaceBetween(checkline, "{%__block", "}__%}", "");

                        #region Initialize variables
                        // Key/value lines are split on every colon, so "Time Limit: 1:30" yields "
                        // 1" as paramArray[1], not the text after the first colon.
                        string[] paramArray = DocumentBuilder.StripMarkers(checkline).Trim().Split(':');
                        #endregion

                        #region Parse every line
                        // Each marker test checks that the trimmed line starts with the decoded
                        // marker, since IndexOf returns 0 only for a match at the start.
                        if (checkline.Trim().IndexOf(TextUtilities.DecryptText("hC6V1+X+MklCPdw/lqSWSA==")) == 0)
                        {
                            /// block open/close
                            if (_blockType == BlockKind.ExplanationBlock)
                                Question.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                            // This marker closes any open block and always starts a fresh exam
                            // container, so later questions, sets and testlets attach to it.
                            note = "";
                            _blockType = BlockKind.None;
                            currentExam = ExamFactory.CreateExam(Resources.Text_Exam, false);
                            Exam.Questions.Add(currentExam);
                        }
                        else if (checkline.Trim().IndexOf(TextUtilities.DecryptText("PyKn7WVwXR0JEz4Iv8uzzQ==")) == 0)
                        {
                            /// block open/close
                            if (_blockType == BlockKind.ExplanationBlock)
                                Question.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());

                            // When no container exists yet, a container and a placeholder question
                            // with empty documents are created, and the placeholder becomes the
                            // first member of the new set.
                            bool qs_add_force = false;
                            if (currentExam == null)
                            {
                                currentExam = ExamFactory.CreateExam(Resources.Text_Exam, false);
                                Exam.Questions.Add(currentExam);

                                string t = GetNextQuestionTitle(currentTestletOrSet, currentExam);
                                Question = builder.CreateNode(t, currentExam, QuestionKind.None);

                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Question.QuestionDocument = new FlowDocument();
                                    Question.ExplanationDocument = new FlowDocument();
                                });

                                qs_add_force = true;
                            }

                            // The number is taken before the set is added: a container with no
                            // items yields "Question Set 1".
                            QuestionBlock questionSet = new QuestionBlock(true) { Title = "Question Set " + (currentExam.Items.Count + 1), Id = Guid.NewGuid() };
                            currentExam.Items.Add(questionSet);

                            currentTestletOrSet = questionSet;

                            if (qs_add_force)
                                questionSet.Questions.Add(Question);

                            note = "";
                            // Following plain text accumulates as the shared stem of the set until
                            // the next marker flushes it.
                            _blockType = BlockKind.QuestionBlock;
                        }
                        else if (checkline.Trim().IndexOf(TextUtilities.DecryptText("kJdXEZMSU/gY3HAao+Ndcg==")) == 0)
                        {
                            /// block open/close
                            bool semi_automatic = true;

                            //add explanation if it's the last block
                            if (_blockType == BlockKind.ExplanationBlock)
                            {
                                Question.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                            }
                            //AnswerBlock
                            else if (_blockType == BlockKind.AnswerBlock && string.IsNullOrEmpty(Question.RightAnswers) && !string.IsNullOrEmpty(note.Trim()))
                            {
                                //add answer whatever it is
                                if (answerHistory == null)
                                {
                                    answerHistory = builder.BuildAnswerItem(Question);
                                }
                                answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                Question.Answers.Add(answerHistory);
                                Question.Type = QuestionKind.Heading;
                                Question.RightAnswers = TextUtilities.DecryptText("89S4xXfhm4rUbnS9hxDJjA==");
                            }
                            //add question
                            else if (_blockType == BlockKind.QuestionBlock)
                            {
                                semi_automatic = false;
                                Question.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                            }
                            note = "";
                            // Text up to the next question marker becomes the case-study body,
                            // which that marker turns into a testlet.
                            _blockType = BlockKind.CaseStudy;

                            if (0 < Exam.Questions.Count)
                            {
                                semi_automatic = false;
                            }

                            if (semi_automatic)
                            {
                                currentExam = ExamFactory.CreateExam(Resources.Text_Exam, false);
                                Exam.Questions.Add(currentExam);
                            }
                        }
                        else
                        {
                            // Question marker: flushes whatever block is open, then starts a new
                            // question.
                            if (checkline.Trim().IndexOf(TextUtilities.DecryptText("dLD1QelCUF82DpVPYwnRHA==")) == 0)
                            {
                                if (currentExam == null)
                                {
                                    currentExam = ExamFactory.CreateExam(Resources.Text_Exam, false);
                                    Exam.Questions.Add(currentExam);
                                }

                                //Case study block
                                if (_blockType == BlockKind.CaseStudy)
                                {
                                    // A testlet is created only when the case-study text is not
                                    // empty; a count of 2 existing items gives "Testlet 3", and
                                    // the testlet becomes the target for following questions.
                                    if (!string.IsNullOrEmpty(note.Trim()))
                                    {
                                        Exam3 testlet = new Exam3(true) { Title = "Testlet " + (currentExam.Items.Count + 1), Id = Guid.NewGuid() };
                                        testlet.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                        currentExam.Items.Add(testlet);
                                        currentTestletOrSet = testlet;
                                    }
                                }
                                else if (_blockType == BlockKind.AnswerBlock && string.IsNullOrEmpty(Question.RightAnswers) && !string.IsNullOrEmpty(note.Trim()))
                                {
                                    //add answer whatever it is
                                    if (answerHistory == null)
                                    {
                                        answerHistory = builder.BuildAnswerItem(Question);
                                        System.Windows.Application.Current.Dispatcher.Invoke(() => answerHistory.Document = new FlowDocument());
                                    }
                                    if (!Question.Answers.Contains(answerHistory))
                                    {
                                        answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                        Question.Answers.Add(answerHistory);
                                    }

                                    Question.Type = QuestionKind.Paragraph2;
                                    Question.RightAnswers = "";
                                }

                                //add explanation if it's the last block
                                if (_blockType == BlockKind.ExplanationBlock && Question != null) Question.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                else
                                //AnswerBlock
                                if (_blockType == BlockKind.AnswerBlock && !string.IsNullOrEmpty(note.Trim()))
                                {
                                    //add answer whatever it is
                                    if (answerHistory == null)
                                    {
                                        answerHistory = builder.BuildAnswerItem(Question);
                                        Question.Answers.Add(answerHistory);
                                        Question.Type = QuestionKind.Heading;
                                    }

                                    answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                }
                                note = "";
                                _blockType = BlockKind.QuestionBlock;
                                // The title is numbered from the current testlet or set, or else
                                // from the container, before the new question is added to it.
                                string question_id = GetNextQuestionTitle(currentTestletOrSet, currentExam);
                                Question = builder.CreateNode(question_id, currentExam, QuestionKind.None);

                                // FlowDocuments must be created on the UI thread, so empty
                                // documents are made through the dispatcher.
                                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                                    Question.QuestionDocument = new FlowDocument();
                                    Question.ExplanationDocument = new FlowDocument();
                                });
                                Questions.Add(Question);

                                // The question goes into the open testlet or set if there is one;
                                // otherwise it goes straight into the container's Questions.
                                if (currentTestletOrSet == null)
                                    currentExam.Questions.Add(Question);
                                else
                                {
                                    if (currentTestletOrSet is Exam3)
                                        (currentTestletOrSet as Exam3).Questions.Add(Question);
                                    else if (currentTestletOrSet is QuestionBlock)
                                        (currentTestletOrSet as QuestionBlock).Questions.Add(Question);
                                    else if (currentTestletOrSet is Exam)
                                        (currentTestletOrSet as Exam).Questions.Add(Question);
                                }

                                answerHistory = null;
                            }
                            else if (checkline.Trim().IndexOf(TextUtilities.DecryptText("+Is0B3SJzXHS1zoFYY0/fA==")) == 0)
                            {
                                /// block open/close
                                if (_blockType == BlockKind.AnswerBlock && string.IsNullOrEmpty(Question.RightAnswers) && !string.IsNullOrEmpty(note.Trim()))
                                {
                                    //add answer whatever it is
                                    if (answerHistory == null)
                                    {
                                        answerHistory = builder.BuildAnswerItem(Question);
                                        System.Windows.Application.Current.Dispatcher.Invoke(() => answerHistory.Document = new FlowDocument());
                                    }
                                    if (!Question.Answers.Contains(answerHistory))
                                    {
                                        answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                        Question.Answers.Add(answerHistory);
                                    }

                                    Question.Type = QuestionKind.Paragraph2;
                                    Question.RightAnswers = TextUtilities.DecryptText("89S4xXfhm4rUbnS9hxDJjA==");
                                }

                                //add expplanantion if it's the last block
                                if (!(_blockType == BlockKind.ExplanationBlock))
                                {
                                    // When the trimmed line is exactly the compared marker, the
                                    // line adds no text and note is left as it stands; otherwise
                                    // note restarts from this line with the explanation tag
                                    // removed.
                                    if (checkline.Trim() != TextUtilities.DecryptText("yaVDQ9ethvng8BYu6VaQ8w=="))
                                        note = line.Replace("[=ex>>>=]", "") + "\n";
                                    _blockType = BlockKind.ExplanationBlock;
                                }
                                else
                                {
                                    // Already inside an explanation, further explanation-marked
                                    // lines are appended instead of restarting the note.
                                    if (_blockType == BlockKind.ExplanationBlock)
                                    {
                                        if (checkline.Trim() != TextUtilities.DecryptText("yaVDQ9ethvng8BYu6VaQ8w=="))
                                            note = note + line.Replace("[=ex>>>=]", "") + "\n";
                                    }
                                }
                            }
                            else if (checkline.Trim().IndexOf(TextUtilities.DecryptText("SzjbmKkD31BL5wko89FhWw==")) == 0)
                            {
                                /// block open/close

                                if (_blockType == BlockKind.ExplanationBlock)
                                {
                                    note = note + line.Replace("[=abc>>>=]", "") + "\n";
                                }
                                else
                                {
                                    // Flushes the open question stem, or the previous answer's
                                    // document and raw text, before starting a new answer.
                                    if (_blockType == BlockKind.QuestionBlock)
                                    {
                                        if (Question != null)
                                        {
                                            Question.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                        }
                                    }
                                    else if (_blockType == BlockKind.AnswerBlock)
                                    {
                                        if (answerHistory != null)
                                        {
                                            answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                            answerHistory.Answer = note;
                                        }
                                    }
                                    if (Question != null)
                                    {
                                        answerHistory = builder.BuildAnswerItem(Question);
                                        System.Windows.Application.Current.Dispatcher.Invoke(() => answerHistory.Document = new FlowDocument());

                                        // The symbol is the character of AnswerLetters at the
                                        // current answer count: with two answers already present
                                        // the third character is used; once the count reaches the
                                        // length of AnswerLetters the index throws and the parse
                                        // ends through the catch below.
                                        answerHistory.Symbol = AnswerLetters[Question.Answers.Count].ToString();
                                        Question.Answers.Add(answerHistory);
                                    }
                                    // The new answer's text begins with this line minus its tag
                                    // and continues with following plain lines.
                                    note = line.Replace("[=abc>>>=]", "");
                                    _blockType = BlockKind.AnswerBlock;
                                }
                            }
                            else
                            {
                                // Lines without a colon are content; they are kept only while a
                                // block is open and ignored in state None.
                                if (2 > paramArray.Length)
                                {
                                    /// normal text
                                    if (_blockType != BlockKind.None)
                                        note = note + line + "\n";
                                }
                                else
                                {
                                    switch (paramArray[0].Trim())
                                    {
                                        // Section line: if a correct-answer line left text in
                                        // note, that text first becomes another answer, and as the
                                        // first answer it makes the question Heading with right
                                        // answer "A". Requires a started question, since
                                        // SectionLink is set on Question.
                                        case "[=s>>>=]":
                                            if (!string.IsNullOrEmpty(note) && _blockType == BlockKind.CorrectAnswer)
                                            {
                                                answerHistory = builder.BuildAnswerItem(Question);
                                                answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                                Question.Answers.Add(answerHistory);
                                                if (1 == Question.Answers.Count)
                                                {
                                                    if (string.IsNullOrEmpty(Question.RightAnswers))
                                                    {
                                                        Question.Type = QuestionKind.Heading;
                                                        Question.RightAnswers = "A";
                                                    }
                                                }
                                                note = "";
                                            }

                                            string sectionName = paramArray[1].Trim();
                                            // A blank section name falls back to the default
                                            // section resource; sections are matched by exact name
                                            // and created once.
                                            if (string.IsNullOrWhiteSpace(sectionName))
                                            {
                                                sectionName = Resources.Text_DefaultSection;
                                            }
                                            Section2 section = Exam.Sections.FirstOrDefault(x => x.Name == sectionName);
                                            if (section == null)
                                            {
                                                section = ExamFactory.CreateSection(sectionName);
                                                Exam.Sections.Add(section);
                                            }
                                            Question.SectionLink = section;
                                            _blockType = BlockKind.None;
                                            break;
                                        // Header lines set exam fields and return to state None,
                                        // so plain text after them is dropped until the next
                                        // marker.
                                        case "Number":
                                            Exam.Number = paramArray[1].Trim();
                                            _blockType = BlockKind.None;
                                            break;
                                        case "File Version":
                                        case "Version":
                                            Exam.TestVersion = paramArray[1].Trim();
                                            _blockType = BlockKind.None;
                                            break;
                                        case "Date":
                                            Exam.ExamDate = paramArray[1].Trim();
                                            _blockType = BlockKind.None;
                                            break;
                                        case "Passing Score":
                                            Exam.MaxPoints = ImageUtility.ParseIntOrZero(paramArray[1].Trim());
                                            _blockType = BlockKind.None;
                                            break;
                                        case "Time Limit":
                                            // For example "Time Limit: 120 min" becomes "120"
                                            // before ImageUtility.ParseIntOrZero converts it.
                                            Exam.TimeLimitMinutes = ImageUtility.ParseIntOrZero(paramArray[1].Trim().Replace(" min", ""));
                                            _blockType = BlockKind.None;
                                            break;
                                        case "Exam":
                                        case "Exam Name":
                                        case "Exam name":
                                            Exam.Name = paramArray[1].Trim();
                                            _blockType = BlockKind.None;
                                            break;
                                        // Correct-answer line: ignored inside an explanation;
                                        // otherwise it closes the stem or last answer, then sets
                                        // RightAnswers and the question type.
                                        case "[=ca>>>=]":
                                            if (_blockType == BlockKind.ExplanationBlock)
                                                break;

                                            if (_blockType == BlockKind.QuestionBlock)
                                            {
                                                Question.QuestionDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                                                _blockType = BlockKind.AnswerBlock;
                                                note = "";
                                            }
                                            // Text gathered in a case-study block is discarded
                                            // when a correct-answer line follows it directly.
                                            if (_blockType == BlockKind.CaseStudy)
                                            {
                                                note = "";
                                            }
                                            if (_blockType == BlockKind.AnswerBlock && !string.IsNullOrEmpty(note.Trim()))
                                            {
                                                if (answerHistory == null && Question != null)
                                                {
                                                    answerHistory = builder.BuildAnswerItem(Question);
                                                    System.Windows.Application.Current.Dispatcher.Invoke(() => answerHistory.Document = new FlowDocument());
                                                }
                                                if (answerHistory != null)
                                                {
                                                    // The last answer's document is built from its
                                                    // stored Answer text followed by the pending note,
                                                    // then Answer is replaced by the note.
                                                    answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, answerHistory.Answer + note.Trim());
                                                    answerHistory.Answer = note;
                                                }
                                                note = "";
                                            }
                                            _blockType = BlockKind.CorrectAnswer;

                                            #region set question/answer type
                                            Question.RightAnswers = paramArray[1].Trim();
                                            // A single-character right answer found in
                                            // AnswerLetters, with answers present, makes the
                                            // question Heading; otherwise the type is left
                                            // unchanged.
                                            if (Question.RightAnswers.Length == 1)
                                            {
                                                if (0 <= AnswerLetters.IndexOf(Question.RightAnswers) && Question.Answers.Count > 0)
                                                {
                                                    Question.Type = QuestionKind.Heading;
                                                    Question.RightAnswers = Question.RightAnswers.Replace(",", "").Replace(" ", "");
                                                }
                                            }
                                            else
                                            {
                                                // Commas and spaces are removed, and the flag is set
                                                // if the value is empty or holds any character not
                                                // in AnswerLetters; for example "A, C" compacts to
                                                // "AC" and sets no flag when both characters occur
                                                // in AnswerLetters.
                                                string _tmp = Question.RightAnswers.Replace(",", "").Replace(" ", "");
                                                bool _tmp_checker = Question.RightAnswers.Length == 0;
                                                for (int i = 0; i < _tmp.Length; i++)
                                                    if (0 > AnswerLetters.IndexOf(_tmp[i].ToString())) _tmp_checker = true;

                                                // Flagged with no answers: the raw text becomes the
                                                // only answer of a Heading question. Flagged with
                                                // two or more answers: Paragraph2 with no right
                                                // answer. Otherwise, including flagged with exactly
                                                // one answer, Paragraph2 with the compacted letters.
                                                if (_tmp_checker && Question.Answers.Count == 0)
                                                {
                                                    Question.Type = QuestionKind.Heading;
                                                    AnswerOption answer = builder.BuildAnswerItem(Question);
                                                    answer.Answer = paramArray[1].Trim();
                                                    System.Windows.Application.Current.Dispatcher.Invoke(() => answer.Document = new FlowDocument());
                                                    Question.Answers.Add(answer);
                                                }
                                                else if (_tmp_checker && Question.Answers.Count > 1)
                                                {
                                                    Question.Type = QuestionKind.Paragraph2;
                                                    Question.RightAnswers = "";
                                                }
                                                else
                                                {
                                                    Question.Type = QuestionKind.Paragraph2;
                                                    Question.RightAnswers = Question.RightAnswers.Replace(",", "").Replace(" ", "");
                                                }
                                            }
                                            #endregion
                                            break;
                                        default:
                                            /// normal text
                                            if (_blockType != BlockKind.None)
                                                note = note + line + "\n";
                                            break;
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    #region checking again
                    // The loop flushes a block only when the next marker arrives, so an answer or
                    // explanation still open at the end of the text is flushed here, with the same
                    // rules as inside the loop.
                    if (_blockType == BlockKind.AnswerBlock && !string.IsNullOrEmpty(note.Trim()))
                    {
                        //add answer whatever it is
                        if (answerHistory == null)
                        {
                            answerHistory = builder.BuildAnswerItem(Question);
                            Question.Answers.Add(answerHistory);
                        }

                        answerHistory.Document = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                        Question.Type = QuestionKind.Heading;
                        Question.RightAnswers = TextUtilities.DecryptText("89S4xXfhm4rUbnS9hxDJjA==");
                    }
                    else if (_blockType == BlockKind.ExplanationBlock && !string.IsNullOrEmpty(note.Trim()))
                    {
                        Question.ExplanationDocument = DocumentBuilder.ConvertToFlowDocument(Exam, note.Trim());
                    }
                    #endregion

                    //Last thing we have to do is to make sure that there must be at least one section.
                    if (Exam.Sections.Count == 0) Exam.Sections.Add(ExamFactory.CreateSection(Resources.Text_DefaultSection));
                    // Every question without a section is linked to the last section, which is the
                    // default one created just above when the document declared none.
                    var lastSection = Exam.Sections.LastOrDefault();
                    //link question to section
                    foreach (var question in Questions)
                    {
                        if (question.SectionLink == null) question.SectionLink = lastSection;
                    }

                    // A container holding both items and loose questions gets those questions
                    // moved into a new set appended after its items; two existing items give
                    // "Question Set 3".
                    foreach (var examItem in Exam.Questions)
                    {
                        if (0 < examItem.Items.Count && 0 < examItem.Questions.Count)
                        {
                            QuestionBlock questionSet = new QuestionBlock(true) { Title = "Question Set " + (examItem.Items.Count + 1), Id = Guid.NewGuid() };
                            foreach (var q in examItem.Questions)
                            {
                                questionSet.Questions.Add(q);
                            }
                            examItem.Items.Add(questionSet);
                            examItem.Questions.Clear();
                        }
                    }
                    Questions.Clear();
                    // Finish is -200, outside the 0–100 percent range, so listeners can tell the
                    // end report apart from ordinary progress.
                    worker.ReportProgress((int)ImportStage.Finish, progressUserState);
                }
                catch (Exception)
                {
                    // Finish is reported before rethrowing so listeners still see the end stage
                    // when parsing fails.
                    worker.ReportProgress((int)ImportStage.Finish, progressUserState);
                    throw;
                }

                e.Result = "";
            };
            // ProgressChanged runs on the thread that called RunWorkerAsync; every report carries
            // the shared ScoreSummary, so the cast succeeds.
            backgroundWorker.ProgressChanged += (sender, e) =>
            {
                var eventArgs = e.UserState as ScoreSummary;
                // TimeSpent carries the percentage or the negative Finish stage value.
                eventArgs.TimeSpent = e.ProgressPercentage;
                this.OnImportProgressChnaged?.Invoke(this, eventArgs);
            };
            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                // A failed parse is reported and its half-built questions are not handed on.
                if (e.Error != null)
                {
                    RichTextHelper.LogException(e.Error);
                    MessageBox.Show(e.Error.Message, Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    Exam.Questions.Clear();
                }
                this.OnImportProgressCompleted?.Invoke(this, null);
            };

            // Must be set before RunWorkerAsync, since ReportProgress throws
            // InvalidOperationException when progress reporting is disabled.
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.RunWorkerAsync(arg);
        }

        /// <summary>
        /// Numbers a new question by the count of the open testlet or set plus one, or by the
        /// container's count plus one when none is open; a testlet with 4 questions yields the
        /// prefix followed by 5. An open target of another type, or no target and no container,
        /// gives the fixed fallback title.
        /// </summary>
        private string GetNextQuestionTitle(object testletOrSet, Exam exam)
        {
            if (testletOrSet != null)
            {
                Exam3 testlet = testletOrSet as Exam3;
                if (testlet != null) return TextUtilities.DecryptText("TTmvdaFPsTKYJ2mqOD5Lrg==") + (testlet.Questions.Count + 1);

                QuestionBlock questionset = testletOrSet as QuestionBlock;
                if (questionset != null) return TextUtilities.DecryptText("TTmvdaFPsTKYJ2mqOD5Lrg==") + (questionset.Questions.Count + 1);
            }
            else
            if (exam != null)
            {
                return TextUtilities.DecryptText("TTmvdaFPsTKYJ2mqOD5Lrg==") + (exam.Questions.Count + 1);
            }
            return TextUtilities.DecryptText("AVmnrmpGGrpMq/1B0u1Mug==");
        }

        /// <summary>
        /// Wraps a run's text together with a JSON copy of its font weight, size, family and colour
        /// between fixed markers, so the parser can rebuild styled text.
        /// </summary>
        private string SerializeRun(Run run)
        {
            string obj;

            try
            {
                TextStyle serialize = new TextStyle();

                // Both reads go through the dispatcher because Run properties belong to the UI
                // thread; the closures fill the captured serialize and text variables, and the
                // passed argument is not what carries the result.
                Application.Current.Dispatcher.Invoke(new Action<object>(res =>
                {
                    serialize.FontWeight = run.FontWeight;
                    serialize.Size = run.FontSize;
                    serialize.FontFamily = run.FontFamily;
                    serialize.Color = (run.Foreground as SolidColorBrush).Color;
                }), new object[] { serialize });

                var text = new object();
                Application.Current.Dispatcher.Invoke(new Action<object>(res => {
                    text = run.Text;
                }), new object[] { text });

                obj = TextUtilities.DecryptText("l401PBUuglv+ziIJJKT5eg==") + Newtonsoft.Json.JsonConvert.SerializeObject(serialize) + TextUtilities.DecryptText("AICFFdlU+hNwwv/YE13wZA==") + (text as string) + TextUtilities.DecryptText("FqM3insMiR8FD14wnGV72egYcDauWZdju/tCW/uxQb0=");
            }
            catch (Exception)
            {
                var fontWeigt = run.FontWeight;
                var fontSize = run.FontSize;
                var fontFamily = run.FontFamily;
                var fontColor = (run.Foreground as SolidColorBrush).Color;

                // The fallback returns the run's bare text without style markers.
                obj = run.Text;
            }
            return obj;
        }

        /// <summary>
        /// Handles only Run, LineBreak and image-holding InlineUIContainer children; other inlines,
        /// including nested spans, add nothing.
        /// </summary>
        private string SerializeSpan(Span span)
        {
            string spanText = "";
            foreach (Inline inline in span.Inlines)
            {
                if (inline is Run) spanText += SerializeRun(inline as Run);
                else if (inline is LineBreak) spanText += "\r\n";
                else
                if (inline is InlineUIContainer)
                {
                    InlineUIContainer inlineUI = inline as InlineUIContainer;
                    if (inlineUI.Child is Image)
                    {
                        // This method is reached from inside the block's dispatcher call, and
                        // Invoke from the UI thread runs the delegate at once, so spanText is
                        // appended in order.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            spanText += SerializeImage(inlineUI.Child as Image, Document, Exam);
                        });
                    }
                }
            }
            return spanText;
        }

        /// <summary>
        /// Renders the image to a temporary PNG, loads it into a BitmapImage, registers it and
        /// returns the registry GUID between fixed markers; any exception returns an empty string,
        /// so that image adds nothing to the text.
        /// </summary>
        private string SerializeImage(Image image, FlowDocument document, Exam2 exam)
        {
            string result = "";
            try {
                string tempfile = Path.Combine(AppPaths.TempDirectory, System.Guid.NewGuid().ToString() + ".tmp");
                ImageHelper.SaveAsPng(image, tempfile);

                // load image to BitmapImage
                BitmapImage bitmapImage = new BitmapImage();
                using (MemoryStream memData = new MemoryStream(File.ReadAllBytes(tempfile)))
                {
                    memData.Position = 0;
                    bitmapImage.BeginInit();
                    bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad reads all pixel data during EndInit, so the bitmap stays usable after
                    // the memory stream is disposed and the temporary file deleted.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = memData;
                    bitmapImage.UriSource = null;
                    bitmapImage.EndInit();
                }
                FileSystemHelper.DeleteFile(tempfile);

                Guid _guid = Guid.Empty;
                if (bitmapImage != null)
                {
                    _guid = ImageRegistry.Register(bitmapImage);
                }
                result = TextUtilities.DecryptText("Gh7FKs7SsYpeaIWzRfKgzw==") + _guid.ToString() + TextUtilities.DecryptText("jg2raZlTtStDoS39g/6NtA==");
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Stage codes reported in place of a percentage; the negative values cannot collide with
        /// the 0–100 range.
        /// </summary>
        private enum ImportStage
        {
            Start = -100,
            Finish = -200,
            ChangeStep = -300,
            UnknownError = -400,
            NoMemory = -500,
        };
        /// <summary>
        /// Parser states: which kind of text the note is collecting and how the next marker flushes
        /// it.
        /// </summary>
        private enum BlockKind
        {
            None,
            QuestionBlock,
            AnswerBlock,
            ExplanationBlock,
            CaseStudy,
            CorrectAnswer
        }

        private ImportData importData = new ImportData();
        /// <summary>
        /// Its characters serve as answer symbols by position, and IndexOf on it tests whether a
        /// right-answer character is a valid symbol.
        /// </summary>
        public string AnswerLetters = TextUtilities.DecryptText("M7Gg/FVTEfxkCZlqbjGlmfTNCjxf6gIO4K22GWIbktg=");
    }

}
