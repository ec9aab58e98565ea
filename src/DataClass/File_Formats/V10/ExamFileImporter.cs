/*
 * Loads an exam file on a background worker and turns it into the exam that the application
 * selects. Starting at a fixed byte offset, it reads length-prefixed text fields in a set order:
 * key fields, three counts, Base64 JSON metadata blocks, then question texts, images and reference
 * images. Images are registered, and their placeholders in all rich text are rewritten to registry
 * ids. Pages, groups and sections are then built into the models in the `loadedExam` field. WPF
 * objects are created on the UI thread through the dispatcher, and the completion handler swaps
 * `loadedExam` into the application state.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;

namespace ExamCreator.DataClass.File_Formats.V10
{
    /// <summary>
    /// Each import fills the private `loadedExam` field, so an instance serves one load, started
    /// through StartImport.
    /// </summary>
    public class ExamFileImporter : ExamContext

    {
        /// <summary>
        /// Sentinel progress values, kept negative so WorkerOnProgressChanged can tell them apart
        /// from the percentages reported during loading.
        /// </summary>
        private enum ImportProgressCode
        {
            Start = -100,
            Finish = -200,
        }
        /// <summary>
        /// Runs LoadWorker on a thread-pool thread. When this is called from the UI thread, the
        /// progress and completion handlers run back on that thread, where they may touch
        /// application state.
        /// </summary>
        public void StartImport()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoadWorker;
            worker.ProgressChanged += WorkerOnProgressChanged;
            worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(FileTitle);
        }
        private void LoadWorker(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            ExamFileV10 examFile = new ExamFileV10();

            List<ExamImage> imageList = new List<ExamImage>();
            // The registry is emptied before this file's images and references are registered, so
            // the unique ids assigned below start from a clean registry.
            ImageRegistry.clear();

            // Start makes the progress handler show the loading status text at zero percent.
            worker.ReportProgress((int)ImportProgressCode.Start);

            int progressTotal = 0;
            int progressCount = 0;
            // The stream stays locked for its whole length until the using block disposes it, so
            // other processes cannot read or write the file during the import.
            using (FileStream fs = new FileStream(FileTitle, FileMode.Open, FileAccess.Read))
            {
                fs.Lock(0, fs.Length);

                // Reading begins at byte offset 953, so bytes before it are never read here.
                fs.Seek(953, System.IO.SeekOrigin.Begin);
                // Each call consumes the next field from the stream. These reads must keep this
                // exact order, or every later field is read from the wrong position.
                string keyId = FileHelper.ReadLengthPrefixedText(fs);

                string keyData = FileHelper.ReadLengthPrefixedText(fs);
                string questionCountText = FileHelper.ReadLengthPrefixedText(fs);
                // A count that comes back as zero makes its read loop below do nothing, and it
                // adds nothing to the progress total.
                int questionCount = ImageUtility.ParseIntOrZero(questionCountText);
                string imageCountText = FileHelper.ReadLengthPrefixedText(fs);
                int imageCount = ImageUtility.ParseIntOrZero(imageCountText);
                string referenceCountText = FileHelper.ReadLengthPrefixedText(fs);
                int referenceCount = ImageUtility.ParseIntOrZero(referenceCountText);
                string infoText = FileHelper.ReadLengthPrefixedText(fs);

                // The metadata blocks are Base64 UTF-8 JSON. Note where each one lands: sections
                // go to ExamInfos, categories to Records, pages to Options and groups to
                // Resources.
                examFile.Info = JsonConvert.DeserializeObject<ExamInfo>(ImageUtility.DecodeUtf8Base64(infoText));

                string sectionsText = FileHelper.ReadLengthPrefixedText(fs);
                examFile.ExamInfos = JsonConvert.DeserializeObject<ObservableCollection<ExamSection>>(ImageUtility.DecodeUtf8Base64(sectionsText));

                string categoriesText = FileHelper.ReadLengthPrefixedText(fs);
                examFile.Records = JsonConvert.DeserializeObject<ObservableCollection<Category>>(ImageUtility.DecodeUtf8Base64(categoriesText));

                string pagesText = FileHelper.ReadLengthPrefixedText(fs);
                examFile.Options = JsonConvert.DeserializeObject<ObservableCollection<ExamPage>>(ImageUtility.DecodeUtf8Base64(pagesText));

                string groupsText = FileHelper.ReadLengthPrefixedText(fs);
                examFile.Resources = JsonConvert.DeserializeObject<ObservableCollection<ExamGroup>>(ImageUtility.DecodeUtf8Base64(groupsText));

                KeyPair user = null;
                // The stored keys are looked up only when the licence check passes and keyId
                // differs from the decrypted constant. `.Result` blocks this worker thread until
                // LoadExam completes. If no key pair comes back, the user is asked, and a cancel
                // reports Finish and returns, so the completion handler sees Cancelled.
                if (AppState.Instance.RefreshLicenseStatus())
                {
                    if (TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==") != keyId)
                    {
                        user = ExamLoader.LoadExam(keyId, keyData, true).Result;
                        if (user == null)
                        {
                            e.Cancel = UiHelper.ConfirmDemoFileOpen(worker);
                            if (e.Cancel)
                            {
                                worker.ReportProgress((int)ImportProgressCode.Finish);
                                return;
                            }
                        }
                    }
                }

                // The key pair chosen here becomes the PrivateKey used below to decode question
                // texts stored in the subtracted form.
                if (user != null)
                {
                    loadedExam.ApiKey.PublicKey = user.PublicKey;
                    loadedExam.ApiKey.PrivateKey = user.PrivateKey;
                }
                else
                {
                    loadedExam.ApiKey.PublicKey = TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                    loadedExam.ApiKey.PrivateKey = TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                }
                // Each image, reference, parsed question and placed question id advances
                // progressCount by one. With 10 questions, 3 images and 2 references, the total is
                // 10*2+3+2 = 25.
                progressTotal += (questionCount * 2);
                progressTotal += (imageCount);
                progressTotal += (referenceCount);

                List<string> questionTexts = new List<string>();
                List<Exam3> pages = null;
                List<QuestionBlock> blocks = null;
                // In the stream, question texts come before the binary image data. They are
                // buffered raw here and parsed only after the images and references have been
                // read.
                for (int x = 0; x < questionCount; x++)
                {
                    string questionText = FileHelper.ReadLengthPrefixedText(fs);
                    questionTexts.Add(questionText);

                }

                for (int x = 0; x < imageCount; x++)
                {
                    // A failing image is skipped without a progress report, and the loop moves on
                    // to the next image.
                    try
                    {
                        string encId = FileHelper.ReadLengthPrefixedText(fs);

                        ExamImage image = new ExamImage { ImageName = encId };

                        // Invoke blocks until the UI thread has read the image from the stream.
                        // The stream position therefore advances in order, and the BitmapImage
                        // belongs to the UI thread that later displays it.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            BitmapImage icon = FileHelper.ReadImage(fs);
                            image.SetImage(icon);
                            image.UniqueId = ImageRegistry.Register(icon);
                        }));
                        // When SetImage left no data, the image is re-encoded as Base64 PNG so the
                        // exam always carries its bytes.
                        if (string.IsNullOrEmpty(image.ImageData)) image.ImageData = ImageUtility.ToBase64Png(image.GetImage());

                        imageList.Add(image);

                        // The post-increment passes the count from before this image, so the first
                        // report uses 0.
                        worker.ReportProgress((int)RichTextHelper.ComputePercent(progressTotal, progressCount++));
                    }
                    catch (Exception)
                    {
                    }
                }

                // Each reference is stored as id text, file name and image. There is no try here,
                // so a failure ends the worker, and the completion handler receives it as an
                // error.
                for (int x = 0; x < referenceCount; x++)
                {

                    string referenceIdText = FileHelper.ReadLengthPrefixedText(fs);
                    string referenceName = FileHelper.ReadLengthPrefixedText(fs);

                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var referenceImage = FileHelper.ReadImage(fs);
                        // The numeric Id links the reference to questions and pages, and UniqueId
                        // is its registry handle.
                        examFile.Groups.Add(new ImageReference { FilePath = referenceName, Id = ImageUtility.ParseIntOrZero(referenceIdText), Image = referenceImage, UniqueId = ImageRegistry.Register(referenceImage) });
                    }));
                    worker.ReportProgress((int)RichTextHelper.ComputePercent(progressTotal, progressCount++));

                }

                // A text is first treated as plain Base64 JSON. If decoding throws, it is taken as
                // encrypted: its character codes are offset by the private key and the result is
                // decoded again. A question that still fails, or whose JSON does not parse, is
                // dropped without a progress report.
                foreach (string rawText in questionTexts)
                {
                    string questionText = rawText;

                    bool isCrypt = false;
                    try { questionText = ImageUtility.DecodeUtf8Base64(rawText); }
                    catch (Exception) { isCrypt = true; }

                    if (isCrypt)
                    {
                        try
                        {
                            string decrypted = TextUtilities.SubtractCharCodes(loadedExam.ApiKey.PrivateKey, rawText);
                            questionText = ImageUtility.DecodeUtf8Base64(decrypted);
                        }
                        catch (Exception) { continue; }
                    }

                    QuestionData question = null;

                    try
                    {
                        question = JsonConvert.DeserializeObject<QuestionData>(questionText);
                        // Each load gives every question a new Guid, so ids never persist across
                        // imports.
                        question.UniqueId = Guid.NewGuid();
                    }
                    catch (Exception) { continue; }
                    if (question == null) continue;

                    examFile.Questions.Add(question);
                    worker.ReportProgress((int)RichTextHelper.ComputePercent(progressTotal, progressCount++));
                }

                // Image placeholders are rewritten from file names to registry ids. For example,
                // an image named abc that was registered as 7 turns "[@_abc_@]" into
                // "[@_img_7_@]". Answer texts are rewritten only for question types 1 and 2.
                foreach (QuestionData question in examFile.Questions)
                {
                    foreach (ExamImage image in imageList)
                    {
                        question.Prompt = question.Prompt.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");
                        question.Explanation = question.Explanation.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");

                        if (question.Type == 2 || question.Type == 1)
                        {
                            foreach (AnswerItem answer in question.Answers)
                            {
                                answer.Text = answer.Text.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");
                            }
                        }
                    }
                    // File-level image ids are mapped to reference UniqueIds, and ids with no
                    // matching reference are dropped.
                    foreach (int resourceId in question.ImageIds)
                    {
                        ImageReference reference = examFile.Groups.FirstOrDefault(x => x.Id == resourceId);
                        if (reference != null) question.ImageGuids.Add(reference.UniqueId);
                    }
                    // AdditionalValue holds the numeric id of the question's main reference image.
                    ImageReference mainReference = examFile.Groups.FirstOrDefault(x => x.Id == question.AdditionalValue);
                    if (mainReference != null) question.ImageGuid = mainReference.UniqueId;
                }

                // The summary is built from the parsed file and replaces loadedExam, keeping the
                // keys chosen above. The image rewriting below therefore acts on the new object's
                // description.
                KeyPair apiKey = loadedExam.ApiKey;
                loadedExam = examFile.ToSummary();
                loadedExam.ApiKey = apiKey;
                loadedExam.State = ExamState.Loaded;
                // Sections must exist before the GetSectionById lookups that link questions to
                // categories further down.
                loadedExam.Sections = examFile.BuildEntries();
                pages = new List<Exam3>();
                blocks = new List<QuestionBlock>();

                foreach (ExamImage image in imageList)
                {
                    loadedExam.Description = loadedExam.Description.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");
                }
                // FlowDocument is a WPF object, so it is built on the UI thread from the
                // description with its placeholders already rewritten.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    loadedExam.Document = FlowDocumentHelper.HtmlToFlowDocument(loadedExam.Description);
                }));
                // Placeholders are rewritten in the page title, its sections and their direct
                // children, one level deep, before the page becomes an Exam3. Groups are passed in
                // so the page can resolve its image references.
                foreach (ExamPage page in examFile.Options)
                {
                    foreach (ExamImage image in imageList)
                    {
                        page.Title = page.Title.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");

                        foreach (QuestionNode node in page.Sections)
                        {
                            node.Text = node.Text.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");
                            foreach (QuestionNode childNode in node.Children)
                            {
                                childNode.Text = childNode.Text.Replace("[@_" + image.ImageName + "_@]", "[@_img_" + image.UniqueId + "_@]");
                            }
                        }
                    }
                    Exam3 pageModel = page.ToExam3(loadedExam, examFile.Groups);

                    pages.Add(pageModel);
                }

                foreach (ExamGroup group in examFile.Resources) blocks.Add(group.ToQuestionBlock());

                // Every section becomes one Exam. Its AnswerIds are matched against page ids
                // first, and against group ids only when no page matches. A page therefore wins
                // over a group that has the same numeric id.
                foreach (ExamSection section in examFile.ExamInfos)
                {
                    Exam exam = section.ToExam();

                    foreach (int itemId in section.AnswerIds)
                    {
                        ExamPage pageDto = examFile.Options.FirstOrDefault(x => x.Id == itemId);
                        if (pageDto != null)
                        {
                            // The built Exam3 is found through the DTO's UniqueId, which connects
                            // the raw page to the model created in the loop above.
                            Guid pageGuid = pageDto.UniqueId;
                            Exam3 pageModel = pages.FirstOrDefault(x => x.Id == pageGuid);
                            if (pageModel != null)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // The page's documents are built on the UI thread from its
                                    // already-rewritten HTML.
                                    pageModel.Document = FlowDocumentHelper.HtmlToFlowDocument(pageModel.Title3);
                                    foreach (ContentNode contentNode in pageModel.Sections)
                                    {
                                        contentNode.Document = FlowDocumentHelper.HtmlToFlowDocument(contentNode.Text);
                                        foreach (ContentNode child in contentNode.Children)
                                        {
                                            child.Document = FlowDocumentHelper.HtmlToFlowDocument(child.Text);
                                        }
                                    }
                                }));

                                // A page's CorrectAnswers list the ids of the questions it
                                // contains. Each id reports progress whether or not a question
                                // matches.
                                foreach (int questionId in pageDto.CorrectAnswers)
                                {
                                    QuestionData question = examFile.Questions.FirstOrDefault(x => x.Id == questionId);
                                    if (question != null)
                                    {
                                        Question2 questionModel = question.ToQuestion();
                                        questionModel.TestletId = pageModel.Id;
                                        questionModel.ExamId = exam.Id;
                                        if (questionModel != null)
                                        {
                                            // The question's TimeLimit is matched against category
                                            // ids, and a match links the question to the section
                                            // built from that category.
                                            Category category = examFile.Records.FirstOrDefault(x => x.Id == question.TimeLimit);
                                            if (category != null) questionModel.SectionLink = loadedExam.GetSectionById(category.UniqueId);
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                // The documents are created on the UI thread.
                                                // ReadPlainText and Validate then run back on the
                                                // worker after Invoke returns.
                                                questionModel.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(question.Prompt);
                                                questionModel.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(question.Explanation);
                                                foreach (AnswerOption option in questionModel.Answers)
                                                {
                                                    option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                                                }
                                            }));
                                            questionModel.ReadPlainText();

                                            questionModel.Validate();

                                            pageModel.Questions.Add(questionModel);
                                        }
                                    }
                                    worker.ReportProgress((int)RichTextHelper.ComputePercent(progressTotal, progressCount++));

                                }
                                exam.Items.Add(pageModel);
                            }
                        }
                        else
                        {
                            ExamGroup groupDto = examFile.Resources.FirstOrDefault(x => x.Id == itemId);
                            if (groupDto != null)
                            {
                                // The block was built earlier from the same group, and it is found
                                // again through the group's UniqueId.
                                QuestionBlock block = blocks.FirstOrDefault(x => x.Id == groupDto.UniqueId);
                                foreach (int questionId in groupDto.CorrectAnswers)
                                {
                                    QuestionData question = examFile.Questions.FirstOrDefault(x => x.Id == questionId);
                                    if (question != null)
                                    {
                                        Question2 questionModel = question.ToQuestion();
                                        // Questions placed in a group point at their block through
                                        // TestletId, in the same way page questions point at their
                                        // page.
                                        questionModel.TestletId = block.Id;
                                        questionModel.ExamId = exam.Id;
                                        if (questionModel != null)
                                        {
                                            Category category = examFile.Records.FirstOrDefault(x => x.Id == question.TimeLimit);
                                            if (category != null) questionModel.SectionLink = loadedExam.GetSectionById(category.UniqueId);
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                questionModel.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(question.Prompt);
                                                questionModel.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(question.Explanation);
                                                foreach (AnswerOption option in questionModel.Answers)
                                                {
                                                    option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                                                }
                                            }));
                                            questionModel.ReadPlainText();

                                            questionModel.Validate();

                                            block.Questions.Add(questionModel);
                                        }
                                    }
                                    worker.ReportProgress((int)RichTextHelper.ComputePercent(progressTotal, progressCount++));

                                }
                                exam.Items.Add(block);
                            }
                        }
                    }

                    // A section's CorrectAnswers are questions that belong directly to the exam,
                    // outside any page or block, so they get no TestletId.
                    foreach (int itemId in section.CorrectAnswers)
                    {
                        QuestionData question = examFile.Questions.FirstOrDefault(x => x.Id == itemId);
                        if (question != null)
                        {
                            Question2 questionModel = question.ToQuestion();

                            questionModel.ExamId = exam.Id;
                            if (questionModel != null)
                            {
                                Category category = examFile.Records.FirstOrDefault(x => x.Id == question.TimeLimit);
                                if (category != null) questionModel.SectionLink = loadedExam.GetSectionById(category.UniqueId);
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    questionModel.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(question.Prompt);
                                    questionModel.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(question.Explanation);
                                    foreach (AnswerOption option in questionModel.Answers)
                                    {
                                        option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                                    }
                                }));
                                questionModel.ReadPlainText();

                                questionModel.Validate();

                                exam.Questions.Add(questionModel);
                            }
                        }
                        worker.ReportProgress((int)RichTextHelper.ComputePercent(progressTotal, progressCount++));

                    }

                    // The section's exam is added to loadedExam only after all of its items and
                    // questions have been attached.
                    loadedExam.Questions.Add(exam);
                }
            }
            // Finish clears the status. An early cancel also reports it before returning.
            worker.ReportProgress((int)ImportProgressCode.Finish);

        }
        /// <summary>
        /// Runs on the thread that started the worker. Start shows the decrypted status text at
        /// zero, Finish clears it, and any other value is passed on as a percentage.
        /// </summary>
        private void WorkerOnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == (int)ImportProgressCode.Start) AppState.Instance.SetSource(TextUtilities.DecryptText("p1vVXPOiQLio+uRdNchduw=="), 0);
            else if (e.ProgressPercentage == (int)ImportProgressCode.Finish) AppState.Instance.SetSource(null, 0);
            else AppState.Instance.SetSource(e.ProgressPercentage);
        }

        /// <summary>
        /// The worker fills this instance's ApiKey and then replaces the whole object, and the
        /// completion handler reads the result. The initial instance exists only to carry the key
        /// pair until the summary is built.
        /// </summary>
        private Exam2 loadedExam = new Exam2(true);

        private void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed import keeps the current exam: the error is shown and the progress status
            // cleared. On cancel, a default exam with no file name replaces the selection, and
            // loadedExam is discarded.
            if (e.Error != null)
            {
                RichTextHelper.LogException(e.Error);
                MessageBox.Show(e.Error.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                AppState.Instance.SetSource(null, 0);
            }
            else if (e.Cancelled)
            {
                AppState.Instance.SelectedExam = ExamFactory.CreateDefaultExam();
                AppState.Instance.SelectedExam.FileName = "";
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);
                // When the default exam has no public key, LoadSavedExam is called.
                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamLoader.LoadSavedExam();
                }
            }
            else
            {
                // The previous exam is reset only after the new one has taken its place in the
                // application state.
                Exam2 previousExam = AppState.Instance.SelectedExam;
                AppState.Instance.SelectedExam = loadedExam;
                previousExam.Reset();
                // A maximum of 100 or less is scaled by ten, so 80 becomes 800, while 150 is left
                // unchanged.
                if (AppState.Instance.SelectedExam.MaxPoints <= 100) AppState.Instance.SelectedExam.MaxPoints *= 10;
                AppState.Instance.SelectedExam.FileName = FilePath;
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);

                // As on the cancel path, LoadSavedExam is called when the newly selected exam has
                // no public key.
                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamLoader.LoadSavedExam();
                }
            }

        }
    }
}
