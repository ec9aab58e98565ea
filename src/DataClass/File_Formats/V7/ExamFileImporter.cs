/*
 * Imports an exam file on a background worker and builds the exam model that becomes the selected
 * exam. StartImport wires three handlers. DoWork reads header fields and length-prefixed Base64
 * JSON records for the exam info, case studies, sections, questions and images, then rebuilds the
 * model into importedExam. ProgressChanged forwards step percentages and two sentinel markers to
 * the status display. RunWorkerCompleted installs importedExam on success, or a default exam on
 * cancel. Bitmaps and flow documents are created through the application dispatcher so they belong
 * to the UI thread.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass.File_Formats.V7
{
    /// <summary>
    /// DoWork opens FileTitle, while the completed handler stores FilePath as the exam's file name.
    /// </summary>
    public class ExamFileImporter : ExamContext    {
        /// <summary>
        /// ProgressChanged compares each reported value with these two before treating it as a step
        /// percentage.
        /// </summary>
        private enum ImportProgressMarker : int {
            Start = -100,
            Finish = -200
        }

        /// <summary>
        /// Returns at once. The result arrives later through the completed handler, which replaces
        /// AppState's selected exam.
        /// </summary>
        public void StartImport()
        {
            // A fresh worker per call, so each import has its own handlers and its own run.
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += ImportWorker_DoWork;
            worker.ProgressChanged += ImportWorker_ProgressChanged;
            worker.RunWorkerCompleted += ImportWorker_RunWorkerCompleted;

            worker.WorkerReportsProgress = worker.WorkerSupportsCancellation = true;

            worker.RunWorkerAsync(FileTitle);
        }

        private void ImportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ExamFileV7 examFile = new ExamFileV7();
            List<ExamImage> images = new List<ExamImage>();

            // The image registry is cleared before any image of this file is registered into it.
            ImageRegistry.clear();

            // The Start marker makes ProgressChanged show the import status text before any
            // reading begins.
            worker.ReportProgress((int)ImportProgressMarker.Start);

            App app = (App)App.Current;

            // totalSteps is filled once the header counts are known. currentStep is passed to
            // ComputePercent before it increments, so the first report is step 0.
            int totalSteps = 0;
            int currentStep = 0;

            using (FileStream stream = new FileStream(FileTitle, FileMode.Open, FileAccess.Read))
            {
                // Locks the whole file length against other processes for the life of this stream,
                // which the using block closes.
                stream.Lock(0L, stream.Length);

                // Header fields start at the fixed byte offset 951. Nothing before it is read
                // here.
                stream.Seek(951L, SeekOrigin.Begin);

                // Each read continues where the previous one stopped, so the seven fields must be
                // read in this order: owner key, session key, question count, image count, then
                // the info, case-study and section blocks.
                string ownerKey = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);
                string sessionKey = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);
                string questionCountText = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);
                string imageCountText = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);
                // The two counts decide how many question records and image records follow the
                // header.
                int questionCount = ExamCreator.ServiceClasses.ImageUtility.ParseIntOrZero(questionCountText);
                int imageCount = ExamCreator.ServiceClasses.ImageUtility.ParseIntOrZero(imageCountText);
                string infoText = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);
                string caseStudiesText = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);
                string sectionsText = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);

                // Each block is Base64 text holding UTF-8 JSON. A failure here leaves DoWork and
                // reaches the completed handler as e.Error.
                examFile.Info = JsonConvert.DeserializeObject<Exam>(ExamCreator.ServiceClasses.ImageUtility.DecodeUtf8Base64(infoText));
                examFile.ExamInfos = JsonConvert.DeserializeObject<List<CaseStudy2>>(ExamCreator.ServiceClasses.ImageUtility.DecodeUtf8Base64(caseStudiesText));
                examFile.Sections = JsonConvert.DeserializeObject<List<QuestionSection>>(ExamCreator.ServiceClasses.ImageUtility.DecodeUtf8Base64(sectionsText));

                KeyPair keyPair = null;

                // Keys are looked up only when RefreshLicenseStatus returns true and the owner key
                // differs from the decrypted constant. In every other case keyPair stays null and
                // the fallback keys below apply.
                if (AppState.Instance.RefreshLicenseStatus())
                {
                    if (ExamCreator.ServiceClasses.TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==") != ownerKey)
                    {
                        // .Result blocks this worker thread, not the UI thread, until LoadExam's
                        // task finishes.
                        keyPair = ExamCreator.ServiceClasses.ExamLoader.LoadExam(ownerKey, sessionKey, true).Result;

                        if (keyPair == null)
                        {
                            // A null key pair asks the user through ConfirmDemoFileOpen. A true
                            // answer cancels the import, sends Finish to clear the status and
                            // returns, so the completed handler sees Cancelled and installs a
                            // default exam.
                            e.Cancel = ExamCreator.ServiceClasses.UiHelper.ConfirmDemoFileOpen(worker);

                            if (e.Cancel)
                            {
                                worker.ReportProgress((int)ImportProgressMarker.Finish);

                                return;
                            }
                        }
                    }
                }

                // The keys are set on the current importedExam and carried over when it is
                // replaced by the rebuilt model.
                if (keyPair != null)
                {
                    importedExam.ApiKey.PublicKey = keyPair.PublicKey;
                    importedExam.ApiKey.PrivateKey = keyPair.PrivateKey;
                }
                else
                {
                    // Without a looked-up pair, both keys get the same decrypted value, which the
                    // question loop's fallback decoding then uses.
                    importedExam.ApiKey.PublicKey = ExamCreator.ServiceClasses.TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                    importedExam.ApiKey.PrivateKey = ExamCreator.ServiceClasses.TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                }

                // Two steps per question and one per image. Example: 10 questions and 4 images
                // give 24 steps. The question loop reports up to 10, the image loop up to 4, and
                // the case-study loop one per listed question id.
                totalSteps += questionCount * 2;

                totalSteps += imageCount;

                for (int questionIndex = 0; questionIndex < questionCount; questionIndex++)
                {
                    // Each record is read before decoding, so the stream stays aligned even when
                    // the question is later dropped.
                    string encodedQuestion = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);

                    string questionJson = "";

                    bool decodeFailed = false;

                    try
                    {
                        questionJson = ExamCreator.ServiceClasses.ImageUtility.DecodeUtf8Base64(encodedQuestion);
                    }
                    catch (Exception)
                    {
                        decodeFailed = true;
                    }

                    // A record that is not plain Base64 is first restored with SubtractCharCodes
                    // using the private key, then decoded. If that also fails, the question is
                    // dropped without a progress report.
                    if (decodeFailed)
                    {
                        try
                        {
                            string restoredQuestion = ExamCreator.ServiceClasses.TextUtilities.SubtractCharCodes(importedExam.ApiKey.PrivateKey, encodedQuestion);

                            questionJson = ExamCreator.ServiceClasses.ImageUtility.DecodeUtf8Base64(restoredQuestion);
                        }
                        catch (System.Exception)
                        {
                            continue;
                        }
                    }

                    Question2 question = null;

                    try
                    {
                        question = JsonConvert.DeserializeObject<Question2>(questionJson);

                        // A deserialization or PrepareCaseStudy failure drops the question the
                        // same way.
                        question.PrepareCaseStudy();
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }

                    if (question == null)
                        continue;

                    // Each exhibit is registered as a bitmap and its id is appended to
                    // AnswerLocalIds in exhibit order. Dispatcher.Invoke builds the BitmapImage on
                    // the UI thread and waits, because WPF objects belong to the thread that
                    // created them.
                    foreach (string exhibit in question.Exhibits)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            BitmapImage image = ExamCreator.ServiceClasses.ImageUtility.FromBase64Image(exhibit);

                            Guid imageId = ImageRegistry.Register(image);

                            question.AnswerLocalIds.Add(imageId);
                        });
                    }


                    // The deserialized section is swapped for the file's section with the same Id,
                    // so questions share the header's entries. With no match, the question keeps
                    // its own copy. A question without a section takes the first file section when
                    // one exists.
                    if (question.Section != null)
                    {
                        int sectionId = question.Section.Id;

                        foreach (QuestionSection section in examFile.Sections)
                        {
                            if (section.Id == sectionId)
                            {
                                question.Section = section;

                                break;
                            }
                        }
                    }
                    else if (examFile.Sections != null && 0 < examFile.Sections.Count)
                        question.Section = examFile.Sections.ToList().First();

                    examFile.Questions.Add(question);

                    worker.ReportProgress(ExamCreator.ServiceClasses.RichTextHelper.ComputePercent(totalSteps, currentStep++));
                }

                // Image records follow every question record. A failing image is skipped: nothing
                // is registered, no progress is reported, and its placeholders stay unchanged in
                // the text.
                for (int imageIndex = 0; imageIndex < imageCount; imageIndex++)
                {
                    try
                    {
                        string encodedImage = ExamCreator.ServiceClasses.FileHelper.ReadLengthPrefixedText(stream);

                        ExamImage examImage = JsonConvert.DeserializeObject<ExamImage>(ExamCreator.ServiceClasses.ImageUtility.DecodeUtf8Base64(encodedImage));

                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            BitmapImage image = ExamCreator.ServiceClasses.ImageUtility.FromBase64Image(examImage.ImageDump);

                            // The registry Guid becomes part of the placeholder. For an image
                            // named chart, "[@_chart_@]" is later rewritten to "[@_img_" + LocalId
                            // + "_@]".
                            examImage.LocalId = ImageRegistry.Register(image);

                            images.Add(examImage);
                        });

                        worker.ReportProgress(ExamCreator.ServiceClasses.RichTextHelper.ComputePercent(totalSteps, currentStep++));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The exam model is rebuilt from the file's info record, keeping the keys chosen
            // above, and its sections are added before any question is linked to them through
            // GetSectionById.
            KeyPair apiKey = importedExam.ApiKey;
            importedExam = examFile.Info.ToModel();
            importedExam.ApiKey = apiKey;

            foreach (QuestionSection section in examFile.Sections)
                importedExam.Sections.Add(section.ToModel());

            try
            {
                // Description placeholders are rewritten before conversion, so the FlowDocument
                // refers to the registered image ids.
                foreach (ExamImage examImage in images)
                    examFile.Info.Description =
                        examFile.Info.Description.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The document is built on the UI thread, where it will be shown.
                    importedExam.Document = ExamCreator.ServiceClasses.FlowDocumentHelper.HtmlToFlowDocument(examFile.Info.Description);
                });

                // Each case study becomes one testlet in importedExam.Questions, holding the
                // questions it lists.
                foreach (CaseStudy2 caseStudy in examFile.ExamInfos)
                {
                    foreach (ExamImage examImage in images)
                        caseStudy.CaseStudyText =
                            caseStudy.CaseStudyText.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");

                    ExamCreator.DataClass.Exam testlet = caseStudy.ToTestlet();

                    testlet.TestId = importedExam.Id;

                    object container = null;

                    // The Exam3 container is used when the case study has text left after
                    // stripping HTML and trimming, or when any question whose ExamId equals this
                    // case study's Id has a non-empty CleanedCaseStudy. Otherwise questions go
                    // straight into the plain testlet.
                    if (!string.IsNullOrEmpty(ExamCreator.ServiceClasses.TextUtilities.StripHtml(caseStudy.CaseStudyText).Trim()) || examFile.Questions.Where(x => x.ExamId == caseStudy.Id && !string.IsNullOrEmpty(x.CleanedCaseStudy)).Count() != 0)
                    {
                        // The title follows the testlet's Items count: with no items yet it reads
                        // "Testlet 1".
                        Exam3 caseStudyTestlet = new Exam3(true)
                        {
                            Id = Guid.NewGuid(),
                            Title = "Testlet " + (testlet.Items.Count + 1).ToString(),
                            Title3 = caseStudy.CaseStudyText,
                            Capacity = 20
                        };

                        foreach (ExamImage examImage in images)
                            caseStudyTestlet.Title3 =
                                caseStudyTestlet.Title3.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");

                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            caseStudyTestlet.Document = ExamCreator.ServiceClasses.FlowDocumentHelper.HtmlToFlowDocument(caseStudyTestlet.Title3);
                        });

                        // Each listed question with a non-empty CleanedCaseStudy adds one page.
                        // Order is the page count before adding, so pages get 0, 1, 2 in list
                        // order. Ids missing from the parsed questions are skipped.
                        foreach (int questionId in caseStudy.QuestionIds)
                        {
                            Question2 question = examFile.Questions.FirstOrDefault(x => x.Id == questionId);

                            if (question != null)
                            {

                                foreach (ExamImage examImage in images)
                                    question.CaseStudyText =
                                        question.CaseStudyText.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");



                                if (!string.IsNullOrEmpty(question.CleanedCaseStudy))
                                {
                                    ContentNode page = new ContentNode()
                                    {
                                        Text = question.CaseStudyText,
                                        Order = caseStudyTestlet.Sections.Count,
                                        Title = question.Name,
                                        Kind = ContentNode.NodeKind.Page
                                    };

                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        page.Document = ExamCreator.ServiceClasses.FlowDocumentHelper.HtmlToFlowDocument(question.CaseStudyText);
                                    });

                                    caseStudyTestlet.Sections.Add(page);
                                }
                            }
                        }

                        container = caseStudyTestlet;
                    }
                    else
                    {
                        container = testlet;
                    }

                    // A second pass over the same ids rewrites placeholders in text, explanation,
                    // case-study text and answers, then converts each question and adds it. A
                    // progress step is reported for every listed id, found or not.
                    foreach (int questionId in caseStudy.QuestionIds)
                    {
                        Question2 question = examFile.Questions.FirstOrDefault(x => x.Id == questionId);

                        if (question != null)
                        {
                            foreach (ExamImage examImage in images)
                            {
                                question.QuestionText =
                                     question.QuestionText.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");

                                question.Explanation =
                                    question.Explanation.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");

                                question.CaseStudyText =
                                    question.CaseStudyText.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");

                                foreach (Answer answer in question.Answers)
                                {
                                    answer.Text =
                                        answer.Text.Replace("[@_" + examImage.ImageName + "_@]", "[@_img_" + examImage.LocalId.ToString() + "_@]");
                                }
                            }

                            // ExamId points at the testlet. TestletId is set only when the Exam3
                            // container is in use.
                            ExamCreator.DataClass.Question2 modelQuestion = question.ToModel();

                            modelQuestion.ExamId = testlet.Id;

                            modelQuestion.AssignLabels();

                            if (container is Exam3)
                                modelQuestion.TestletId = (container as Exam3).Id;

                            // The section is matched by Id against the file's sections. Its
                            // LocalId is then used to find the model section created from it. A
                            // question with no section (the file has none) gets no link.
                            QuestionSection matchedSection = examFile.Sections.FirstOrDefault(x => x.Id == question.Section?.Id);

                            if (matchedSection != null)
                                modelQuestion.SectionLink = importedExam.GetSectionById(matchedSection.LocalId);

                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Both documents are built from the model's Prompt and Explanation
                                // after ToModel, on the UI thread.
                                modelQuestion.QuestionDocument = ExamCreator.ServiceClasses.FlowDocumentHelper.HtmlToFlowDocument(modelQuestion.Prompt);

                                modelQuestion.ExplanationDocument = ExamCreator.ServiceClasses.FlowDocumentHelper.HtmlToFlowDocument(modelQuestion.Explanation);
                            });

                            modelQuestion.ReadPlainText();

                            modelQuestion.Validate();

                            // The container is either the plain testlet or the Exam3, so exactly
                            // one branch adds the question.
                            if (container is ExamCreator.DataClass.Exam)
                                (container as ExamCreator.DataClass.Exam).Questions.Add(modelQuestion);
                            else if (container is Exam3)
                                (container as Exam3).Questions.Add(modelQuestion);
                        }

                        worker.ReportProgress(ExamCreator.ServiceClasses.RichTextHelper.ComputePercent(totalSteps, currentStep++));
                    }

                    // The Exam3 is attached only after all its questions are in. The testlet joins
                    // importedExam.Questions in both cases.
                    if (container is Exam3)
                        testlet.Items.Add(container as Exam3);

                    importedExam.Questions.Add(testlet);
                }
            }
            catch (Exception)
            {
                throw;
            }

            // The finish marker clears the status display. When the rebuild above throws, the
            // completed handler clears it instead.
            worker.ReportProgress((int)ImportProgressMarker.Finish);
        }

        private void ImportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Start shows a decrypted status text at 0, and Finish clears the source. Any other
            // value is passed on as a step percentage.
            if ((int)ImportProgressMarker.Start == e.ProgressPercentage)
            {
                AppState.Instance.SetSource(
                    ExamCreator.ServiceClasses.TextUtilities.DecryptText("p1vVXPOiQLio+uRdNchduw=="), 0
                    );
            }
            else if ((int)ImportProgressMarker.Finish == e.ProgressPercentage)
            {
                AppState.Instance.SetSource(null, 0);
            }
            else
                AppState.Instance.SetSource(e.ProgressPercentage);
        }

        private void ImportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed import keeps the current exam: the error is shown and the progress status
            // cleared. Cancelled is true only when DoWork set e.Cancel. A default exam then
            // replaces the selection.
            if (e.Error != null)
            {
                ExamCreator.ServiceClasses.RichTextHelper.LogException(e.Error);
                System.Windows.MessageBox.Show(e.Error.Message, Properties.Resources.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                AppState.Instance.SetSource(null, 0);
            }
            else if (e.Cancelled)
            {
                AppState.Instance.SelectedExam = ExamCreator.ServiceClasses.ExamFactory.CreateDefaultExam();
                AppState.Instance.SelectedExam.FileName = "";

                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);

                // When the selected exam has no public key, LoadSavedExam is called. The same
                // check follows a successful import.
                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamCreator.ServiceClasses.ExamLoader.LoadSavedExam();
                }
            }
            else
            {
                // The previous exam is reset only after the imported one has taken its place.
                Exam2 previousExam = AppState.Instance.SelectedExam;

                AppState.Instance.SelectedExam = importedExam;

                previousExam.Reset();


                // Points of 100 or less are scaled by ten: 70 becomes 700 and 100 becomes 1000,
                // while 150 stays 150.
                if (!(AppState.Instance.SelectedExam.MaxPoints > 100))
                    AppState.Instance.SelectedExam.MaxPoints *= 10;

                AppState.Instance.SelectedExam.FileName = FilePath;
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);

                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamCreator.ServiceClasses.ExamLoader.LoadSavedExam();
                }
            }
        }

        /// <summary>
        /// Starts as a new Exam2 so DoWork can set ApiKey on it. DoWork then replaces it with the
        /// rebuilt model, which the completed handler installs on success.
        /// </summary>
        private Exam2 importedExam = new Exam2(true);
    }
}
