/*
 * Reads an exam file in the V8 layout on a BackgroundWorker and builds an Exam2 that then replaces
 * the selected exam. The worker reads length-prefixed header texts from a fixed offset, then the
 * variation records, then the image records. Each read consumes one record, so that order keeps
 * the stream aligned. The decoded sections, exam infos and variations are rebuilt into records:
 * image placeholders are rewritten to registry guids, and HTML is turned into flow documents on
 * the UI thread. Progress travels as negative sentinel codes or percentages, and the completed
 * handler either installs importedExam or reports the error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using ExamCreator.ServiceClasses;

namespace ExamCreator.DataClass.File_Formats.V8
{
    /// <summary>
    /// Keeps its result in the importedExam field. The worker thread fills it and the completed
    /// handler reads it, so the field is only valid after a successful run.
    /// </summary>
    public class ExamImporter : ExamContext
    {
        /// <summary>
        /// Runs the import off the UI thread. BackgroundWorker raises ProgressChanged and
        /// RunWorkerCompleted on the thread that called RunWorkerAsync, so the handlers below can
        /// touch AppState and show message boxes.
        /// </summary>
        public void StartImport()
        {
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(ImportWorker_DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ImportWorker_ProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ImportWorker_RunWorkerCompleted);
            backgroundWorker.WorkerReportsProgress = backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.RunWorkerAsync(FileTitle);
        }

        /// <summary>
        /// Does the whole read and rebuild on the worker thread. Work that needs WPF objects
        /// (bitmaps, flow documents) is marshalled with Dispatcher.Invoke, which blocks until the
        /// UI thread has finished it.
        /// </summary>
        private void ImportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var backgroundWorker = sender as BackgroundWorker;
            var metadata = new ExamFileV8();
            var imageElements = new List<ExamImage>();
            // The registry is cleared first so that the guids handed out below belong only to this
            // file's images.
            ImageRegistry.clear();
            backgroundWorker.ReportProgress((int)ProgressCode.Start);
            int totalOperations = 0;
            int completedOperations = 0;
            using (var fileStream = new FileStream(FileTitle, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // Locks the whole file against writes by other processes for as long as the using
                // block holds the stream open.
                fileStream.Lock(0L, fileStream.Length);
                // Records start at byte offset 951; the bytes before it are not read here.
                fileStream.Seek(951L, SeekOrigin.Begin);
                string examUid = FileHelper.ReadLengthPrefixedText(fileStream);
                string passwordToken = FileHelper.ReadLengthPrefixedText(fileStream);
                string salt = FileHelper.ReadLengthPrefixedText(fileStream);
                string secretKey = FileHelper.ReadLengthPrefixedText(fileStream);
                // The third and fourth header texts are used only as counts: the number of
                // variation records and the number of image records that follow the header.
                int variationCount = ImageUtility.ParseIntOrZero(salt);
                int qstCount = ImageUtility.ParseIntOrZero(secretKey);
                string v8MetaStr = FileHelper.ReadLengthPrefixedText(fileStream);
                string qstsStr = FileHelper.ReadLengthPrefixedText(fileStream);
                string testletsStr = FileHelper.ReadLengthPrefixedText(fileStream);
                // The next three texts are Base64-encoded UTF-8 JSON holding the exam info, the
                // per-question infos and the sections.
                metadata.Info = Newtonsoft.Json.JsonConvert.DeserializeObject<Exam>(ImageUtility.DecodeUtf8Base64(v8MetaStr));
                metadata.ExamInfos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TestData>>(ImageUtility.DecodeUtf8Base64(qstsStr));
                metadata.Sections = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Section2>>(ImageUtility.DecodeUtf8Base64(testletsStr));
                KeyPair cacheEntry = null;
                // Only when the licence check passes and the uid differs from the built-in
                // constant is a key pair fetched; .Result blocks the worker until the load
                // finishes. If nothing comes back, the user is asked, and a true answer cancels
                // the import after the progress display is reset.
                if (AppState.Instance.RefreshLicenseStatus())
                {
                    if (TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==") != examUid)
                    {
                        cacheEntry = ExamLoader.LoadExam(examUid, passwordToken, true).Result;
                        if (cacheEntry is null) { e.Cancel = UiHelper.ConfirmDemoFileOpen(backgroundWorker); if (e.Cancel) { backgroundWorker.ReportProgress((int)ProgressCode.Finish); return; } }
                    }
                }
                if (cacheEntry is not null)
                {
                    importedExam.ApiKey.PublicKey = cacheEntry.PublicKey;
                    importedExam.ApiKey.PrivateKey = cacheEntry.PrivateKey;
                }
                else
                {
                    // Without a fetched key pair, both keys take the same built-in value, and that
                    // value is what the variation decoding below uses.
                    importedExam.ApiKey.PublicKey = TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                    importedExam.ApiKey.PrivateKey = TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                }

                // The total counts two steps per variation (one when it is read, one when it is
                // rebuilt) plus one per image. For example, 5 variations and 3 images give 13.
                totalOperations += variationCount * 2;
                totalOperations += qstCount;
                for (int variationIndex = 0; variationIndex < variationCount; ++variationIndex)
                {
                    string variationText = FileHelper.ReadLengthPrefixedText(fileStream);
                    string unwrapped = "";
                    bool unwrapFailed = false;
                    // A variation is first tried as plain Base64 UTF-8. Only if that throws is it
                    // treated as encoded with the private key and decoded again.
                    try { unwrapped = ImageUtility.DecodeUtf8Base64(variationText); } catch (Exception) { unwrapFailed = true; }
                    if (unwrapFailed)
                    {
                        try
                        {
                            // A variation that still cannot be read is skipped. The record has
                            // already been read, so the stream stays aligned.
                            string decrypted = TextUtilities.SubtractCharCodes(importedExam.ApiKey.PrivateKey, variationText);
                            unwrapped = ImageUtility.DecodeUtf8Base64(decrypted);
                        }
                        catch (Exception) { continue; }
                    }
                    Question2 variation = null;
                    try
                    {
                        variation = Newtonsoft.Json.JsonConvert.DeserializeObject<Question2>(unwrapped);
                        // A record that does not deserialize, or whose trim throws, is skipped. It
                        // is still counted in totalOperations but never reported.
                        variation.TrimCaseStudy();
                    }
                    catch (Exception) { continue; }
                    if (variation is null) { continue; }
                    // The deserialized section is swapped for the header section with the same Id,
                    // so later Id lookups and GetSectionById see the same object. If no Id
                    // matches, the deserialized section is kept.
                    if (variation.Section is not null)
                    {
                        int testletId = variation.Section.Id;
                        foreach (var tl in metadata.Sections)
                        {
                            if (tl.Id == testletId)
                            {
                                variation.Section = tl;
                                break;
                            }
                        }
                    }
                    else if (metadata.Sections is not null && 0 < metadata.Sections.Count)
                        variation.Section = metadata.Sections.First();
                    metadata.Questions.Add(variation);
                    // The post-increment passes the count before this step, so the first variation
                    // reports with 0 completed.
                    backgroundWorker.ReportProgress(RichTextHelper.ComputePercent(totalOperations, completedOperations++));
                }
                for (int qstIndex = 0; qstIndex < qstCount; ++qstIndex)
                {
                    try
                    {
                        // Each image record is a name text followed by the image data. Any
                        // exception skips the rest of that record's handling.
                        string qstText = FileHelper.ReadLengthPrefixedText(fileStream);
                        ExamImage imageElement = new ExamImage { ImageName = qstText };
                        object imageLock = new object();
                        // The bitmap is read and registered on the UI thread. Invoke waits, so the
                        // stream has moved past the image before the next name is read.
                        Application.Current.Dispatcher.Invoke((Action<object>)((res) =>
                        {
                            BitmapImage image = FileHelper.ReadImage(fileStream);
                            imageElement.Guid = ImageRegistry.Register(image);
                            imageElements.Add(imageElement);
                        }), imageLock);
                        // Names that start with "QST:" carry a question id: "QST:42" adds the
                        // image's guid to the AnswerGuids of variation 42, if it exists. A name
                        // shorter than four characters makes Substring throw, but the image was
                        // already registered and listed.
                        if (imageElement.ImageName.Substring(0, 4) == "QST:")
                        {
                            int questionId = ImageUtility.ParseIntOrZero(imageElement.ImageName.Replace("QST:", ""));
                            var question = metadata.Questions.FirstOrDefault(x => x.Id == questionId);
                            if (question is not null)
                            {
                                question.AnswerGuids.Add(imageElement.Guid);
                            }
                        }
                        backgroundWorker.ReportProgress(RichTextHelper.ComputePercent(totalOperations, completedOperations++));
                    }
                    catch (Exception) { }
                }
            }
            // This replaces the exam with a fresh record built from the header details, keeping
            // the ApiKey filled in above.
            KeyPair apiKey = importedExam.ApiKey;
            // This runs after the stream is closed; everything from here on works only on the
            // decoded metadata and the image list.
            importedExam = metadata.Info.ToRecord();
            importedExam.ApiKey = apiKey;
            // Sections are copied in header order. The SectionLink lookup further down finds them
            // by their Guid.
            foreach (var testlet in metadata.Sections)
                importedExam.Sections.Add(testlet.ToRecord());
            try
            {
                foreach (var imageElement in imageElements)
                    metadata.Info.Description = metadata.Info.Description.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                // FlowDocument has to be created on the UI thread, hence the Invoke around each
                // HTML conversion.
                Application.Current.Dispatcher.Invoke(new Action(() => { importedExam.Document = FlowDocumentHelper.HtmlToFlowDocument(metadata.Info.Description); }));
                foreach (var question in metadata.ExamInfos)
                {
                    foreach (var imageElement in imageElements)
                        question.CaseStudy = question.CaseStudy.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                    var questionOrTestlet = question.ToRecord();
                    questionOrTestlet.TestId = importedExam.Id;
                    object internalObject = null;
                    // An info becomes a testlet when its case study still has text after HTML is
                    // stripped, or when any variation whose ExamId equals the info's Id has a
                    // non-empty trimmed case study.
                    if (!string.IsNullOrEmpty(TextUtilities.StripHtml(question.CaseStudy).Trim()) || metadata.Questions.Where(x => x.ExamId == question.Id && !string.IsNullOrEmpty(x.TrimmedCaseStudy)).Count() != 0)
                    {
                        // The testlet's title number is one more than the record's current Items
                        // count.
                        var internalObj = new Exam3(true) { Id = Guid.NewGuid(), Title = $"Testlet {(questionOrTestlet.Items.Count + 1).ToString()}", Title3 = question.CaseStudy, Capacity = 20 };
                        foreach (var imageElement in imageElements)
                            internalObj.Title3 = internalObj.Title3.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                        Application.Current.Dispatcher.Invoke(new Action(() => { internalObj.Document = FlowDocumentHelper.HtmlToFlowDocument(internalObj.Title3); }));
                        // Each listed variation with a non-empty case study adds one page. Order
                        // takes the current section count, so pages are numbered 0, 1, 2 in list
                        // order.
                        foreach (int variationId in question.QuestionIds)
                        {
                            var variation = metadata.Questions.FirstOrDefault(x => x.Id == variationId);
                            if (variation is not null)
                            {
                                foreach (var imageElement in imageElements)
                                    variation.CaseStudy = variation.CaseStudy.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                                if (!string.IsNullOrEmpty(variation.TrimmedCaseStudy))
                                {
                                    // The page text is taken after the placeholders in the case
                                    // study have been rewritten.
                                    var attachment = new ContentNode { Text = variation.CaseStudy, Order = internalObj.Sections.Count, Title = variation.Name, Kind = ContentNode.NodeKind.Page};
                                    Application.Current.Dispatcher.Invoke(new Action(() => { attachment.Document = FlowDocumentHelper.HtmlToFlowDocument(variation.CaseStudy); }));
                                    internalObj.Sections.Add(attachment);
                                }
                            }
                        }
                        internalObject = internalObj;
                    }
                    else { internalObject = questionOrTestlet; }
                    // The second pass turns each listed variation into a question record. Ids with
                    // no matching variation add nothing but are still counted for progress.
                    foreach (int variationId in question.QuestionIds)
                    {
                        var questionVariation = metadata.Questions.FirstOrDefault(x => x.Id == variationId);
                        if (questionVariation is not null)
                        {
                            foreach (var imageElement in imageElements)
                            {
                                // Placeholders in the prompt, the explanation, the case study and
                                // every answer option are rewritten with each image's guid.
                                questionVariation.Text = questionVariation.Text.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                                questionVariation.Explanation = questionVariation.Explanation.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                                questionVariation.CaseStudy = questionVariation.CaseStudy.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                                foreach (var option in questionVariation.Answers)
                                {
                                    option.Answer = option.Answer.Replace($"[@_{imageElement.ImageName}_@]", $"[@_img_{imageElement.Guid.ToString()}_@]");
                                }
                            }
                            var questionInQuestionnaire = questionVariation.ToRecord();
                            // Each question points back to its info record, and also to the
                            // testlet when one was built, so the same question can be found from
                            // either.
                            questionInQuestionnaire.ExamId = questionOrTestlet.Id;
                            questionInQuestionnaire.AssignLabels();
                            if (internalObject is Exam3) questionInQuestionnaire.TestletId = (internalObject as Exam3).Id;
                            // Section is null only when the header had no sections; such a
                            // variation gets no section link.
                            var testlet = metadata.Sections.FirstOrDefault(x => x.Id == questionVariation.Section?.Id);
                            if (testlet is not null)
                                questionInQuestionnaire.SectionLink = importedExam.GetSectionById(testlet.Guid);
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // The prompt and explanation documents are built before
                                // ReadPlainText and Validate, which run straight after on the
                                // worker thread.
                                questionInQuestionnaire.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(questionInQuestionnaire.Prompt);
                                questionInQuestionnaire.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(questionInQuestionnaire.Explanation);
                            }));
                            questionInQuestionnaire.ReadPlainText();
                            questionInQuestionnaire.Validate();
                            // A failure anywhere in this rebuild reaches the completed handler as
                            // e.Error, so a partly built exam is never selected.
                            if (internalObject is ExamCreator.DataClass.Exam) (internalObject as ExamCreator.DataClass.Exam).Questions.Add(questionInQuestionnaire);
                            else if (internalObject is Exam3) (internalObject as Exam3).Questions.Add(questionInQuestionnaire);
                        }
                        // One step per listed id; these make up the second half of the
                        // per-variation count.
                        backgroundWorker.ReportProgress(RichTextHelper.ComputePercent(totalOperations, completedOperations++));
                    }
                    // Only a built testlet goes into Items. The info record itself is always added
                    // to the exam, in ExamInfos order.
                    if (internalObject is Exam3) questionOrTestlet.Items.Add(internalObject as Exam3);
                    importedExam.Questions.Add(questionOrTestlet);
                }
            }
            catch (Exception) { throw; }
            // Finish resets the progress display; after a failure the completed handler resets it.
            backgroundWorker.ReportProgress((int)ProgressCode.Finish);
        }

        /// <summary>
        /// Start (-100) and Finish (-200) are negative, so they cannot be mistaken for a percentage
        /// from 0 to 100. Start sets a decrypted label with value 0, Finish clears the label, and
        /// any other value updates the progress value.
        /// </summary>
        private void ImportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if ((int)ProgressCode.Start == e.ProgressPercentage)
            {
                AppState.Instance.SetSource(TextUtilities.DecryptText("p1vVXPOiQLio+uRdNchduw=="), 0);
            }
            else if ((int)ProgressCode.Finish == e.ProgressPercentage)
            {
                AppState.Instance.SetSource(null, 0);
            }
            else AppState.Instance.SetSource(e.ProgressPercentage);
        }

        /// <summary>
        /// The ApiKey is checked after the swap. An exam left with an empty public key triggers
        /// LoadSavedExam.
        /// </summary>
        private void ImportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed import keeps the current exam: the error is shown and the progress display
            // reset. On cancel a blank default exam with no file name takes the place of the
            // current one.
            if (e.Error != null)
            {
                RichTextHelper.LogException(e.Error);
                MessageBox.Show(e.Error.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                AppState.Instance.SetSource(null, 0);
            }
            else if (e.Cancelled)
            {
                // The default exam is both assigned and passed to ReplaceSelection, so the
                // selection and the view show the same object.
                AppState.Instance.SelectedExam = ExamFactory.CreateDefaultExam();
                AppState.Instance.SelectedExam.FileName = "";
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);
                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamLoader.LoadSavedExam();
                }
            }
            else
            {
                // The previous exam is reset only after importedExam has taken its place.
                var tempExam = AppState.Instance.SelectedExam;
                AppState.Instance.SelectedExam = importedExam;
                tempExam.Reset();
                // Maximum points of 100 or less are scaled by ten, for example 80 becomes 800. A
                // value of 150 is left as it is.
                if (AppState.Instance.SelectedExam.MaxPoints <= 100)
                    AppState.Instance.SelectedExam.MaxPoints = AppState.Instance.SelectedExam.MaxPoints * 10;
                AppState.Instance.SelectedExam.FileName = FilePath;
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);
                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamLoader.LoadSavedExam();
                }
            }
            // The tree is refreshed on every outcome, including failure, when the current exam
            // stays in place.
            AppState.Instance.MainWindow.RefreshTree();
        }

        /// <summary>
        /// Created once per importer; DoWork replaces it with the record built from the header.
        /// </summary>
        private Exam2 importedExam = new Exam2(true);

        /// <summary>
        /// Sentinel codes sent through ReportProgress in place of a percentage.
        /// </summary>
        private enum ProgressCode : int
        {
            Start = -100,
            Finish = -200,
        }
    }
}
