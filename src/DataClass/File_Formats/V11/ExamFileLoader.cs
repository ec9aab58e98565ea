/*
 * Loads an exam file in the background and installs its contents as the selected exam. StartLoad
 * wires a BackgroundWorker. DoWork reads a header of length-prefixed text fields, five Base64 JSON
 * blocks, the images and the question items, then builds the in-app model in MainDataContainer.
 * ProgressChanged turns two negative signal values and the percentages into status updates.
 * RunWorkerCompleted either swaps MainDataContainer into AppState or falls back to a default exam,
 * and fixSections then prunes unused sections; MainDataContainer is the only state the worker and
 * the completion handler share.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using ExamCreator.ServiceClasses;

namespace ExamCreator.DataClass.File_Formats.V11
{
    /// <summary>
    /// An instance carries one load: the worker writes its result into MainDataContainer, and the
    /// completion handler reads that same field afterwards.
    /// </summary>
    public class ExamFileLoader : ExamContext
    {
        /// <summary>
        /// Pass through a string
        /// </summary>
        /// <param name="origstring">English string</param>
        /// <returns>The given string</returns>
        private static string _(string origstring)
        {
            return origstring;
        }

        /// <summary>
        /// Starts out only as a holder for the keys chosen in DoWork; the whole object is replaced
        /// later in DoWork, after the keys are copied out.
        /// </summary>
        private Exam2 MainDataContainer = new Exam2(true);

        public ExamFileLoader()
        {
        }

        /// <summary>
        /// worker_ProgressChanged compares against the literal values -100 and -200 rather than
        /// these members, so any change here must be repeated there.
        /// </summary>
        private enum WorkerSignal : int
        {
            Start = -100,
            Finish = -200,
        }


        /// <summary>
        /// Start loading the exam file in the background
        /// </summary>
        public void StartLoad()
        {
            // The worker is local; its handlers reach back into this instance. FileTitle is passed
            // as the argument, but DoWork reads the FileTitle property directly rather than
            // e.Argument.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, and every stage below reports progress.
            worker.WorkerReportsProgress = worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(FileTitle);
        }

        /// <summary>
        /// Background process data unpacking
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ExamFile importStruct = new ExamFile();
            // Emptied before the image loop below registers this file's images under their stored
            // Guids.
            ImageRegistry.clear();
            // Raises the Start signal, which sets the status text and a progress of 0 before any
            // reading starts.
            worker.ReportProgress((int)WorkerSignal.Start);

            int total = 0;
            int count = 0;
            List<Exam3> imports;
            List<QuestionBlock> imports2;
            // The file is opened for reading and locked for its full length while reading; it is
            // deleted once the stream is closed, so it must not be reused after this method.
            using (FileStream filestream = new FileStream(FileTitle, FileMode.Open, FileAccess.Read))
            {
                // Lock file to disallow outside manipulation
                filestream.Lock(0, filestream.Length);

                // Read file header
                filestream.Seek(953, SeekOrigin.Begin); // skip fixed-size header
                // The header fields are read in a fixed order, each read continuing where the
                // previous one stopped: the image Guid, a value passed on to ExamLoader.LoadExam,
                // the question item count, the image count, and then five Base64 JSON blocks.
                // Reordering any read shifts every later one.
                string imageGuid = FileHelper.ReadLengthPrefixedText(filestream);
                string defsLength = FileHelper.ReadLengthPrefixedText(filestream);
                string imgLinesLen = FileHelper.ReadLengthPrefixedText(filestream);
                // Number of question item entries; the item loop further down reads exactly this
                // many, and it also weighs double in the progress total.
                int imgLineLen = ImageUtility.ParseIntOrZero(imgLinesLen);
                string imgCount = FileHelper.ReadLengthPrefixedText(filestream);
                int ImageCount = ImageUtility.ParseIntOrZero(imgCount);
                string defsBase64 = FileHelper.ReadLengthPrefixedText(filestream);

                // De-serialize object definition
                importStruct.Info = JsonConvert.DeserializeObject<ExamInfo>(ImageUtility.DecodeUtf8Base64(defsBase64));

                // The record, reference, section and tag-group blocks follow the definitions
                // block; each is Base64 text holding JSON for one collection of importStruct.
                string serializedData = FileHelper.ReadLengthPrefixedText(filestream);
                importStruct.ExamInfos = JsonConvert.DeserializeObject<ObservableCollection<ExamRecord>>(ImageUtility.DecodeUtf8Base64(serializedData));

                string serializedQuestionPools = FileHelper.ReadLengthPrefixedText(filestream);
                importStruct.Records = JsonConvert.DeserializeObject<ObservableCollection<NamedReference>>(ImageUtility.DecodeUtf8Base64(serializedQuestionPools));

                string serializedTestInstances = FileHelper.ReadLengthPrefixedText(filestream);
                importStruct.Options = JsonConvert.DeserializeObject<ObservableCollection<ExamSection>>(ImageUtility.DecodeUtf8Base64(serializedTestInstances));

                string serializedResources = FileHelper.ReadLengthPrefixedText(filestream);
                importStruct.Resources = JsonConvert.DeserializeObject<ObservableCollection<TagGroup>>(ImageUtility.DecodeUtf8Base64(serializedResources));

                // Read key data
                KeyPair imageSource = null;
                // Keys are loaded only when RefreshLicenseStatus returns true and the header Guid
                // differs from the decrypted constant; otherwise imageSource stays null and the
                // default keys below are used.
                if (AppState.Instance.RefreshLicenseStatus())
                {
                    if (TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==") != imageGuid)
                    {
                        // .Result blocks the worker thread until the asynchronous load completes.
                        imageSource = ExamLoader.LoadExam(imageGuid, defsLength, true).Result;

                        if (imageSource == null)
                        {
                            // When the user declines, e.Cancel makes RunWorkerCompleted see
                            // Cancelled; the early return also skips File.Delete and the directory
                            // restore after the using block.
                            e.Cancel = UiHelper.ConfirmDemoFileOpen(worker);
                            if (e.Cancel)
                            {
                                worker.ReportProgress((int)WorkerSignal.Finish);
                                return;
                            }
                        }
                    }
                }

                // The private key chosen here is used later to decode question items that are not
                // plain Base64.
                if (imageSource != null)
                {
                    // Take the loaded keys
                    MainDataContainer.ApiKey.PublicKey = imageSource.PublicKey;
                    MainDataContainer.ApiKey.PrivateKey = imageSource.PrivateKey;
                }
                else
                {
                    // Use default keys
                    MainDataContainer.ApiKey.PublicKey = TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                    MainDataContainer.ApiKey.PrivateKey = TextUtilities.DecryptText("57Df3DQhOLBItdA2ZWNqDO==");
                }

                // Progress total: each question item is counted twice and each image once, e.g. 5
                // items and 3 images give 5*2+3 = 13. count grows once per image, once per decoded
                // item, and once per question id in the section loops.
                total += imgLineLen * 2;
                total += ImageCount;
                // Read image data from file
                for (int i=0; i<ImageCount; i++)
                {
                    try
                    {
                        string imageGuidString = FileHelper.ReadLengthPrefixedText(filestream);

                        // The image is read and registered inside Dispatcher.Invoke, so the
                        // BitmapImage is created on the UI thread that later uses it; the worker
                        // waits until that read has consumed its bytes from the stream.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BitmapImage loadImage = FileHelper.ReadImage(filestream);

                            // Rounding tolerates small DPI differences: 95.6 rounds to 96 and
                            // keeps the image as read, while 72 replaces it with a clone made by
                            // ImageHelper.CloneBitmapImage.
                            if (Math.Round(loadImage.DpiX, 0) != 96)
                                loadImage = ImageHelper.CloneBitmapImage(loadImage);

                            ImageRegistry.Register(loadImage, new Guid(imageGuidString));
                        });

                        worker.ReportProgress(RichTextHelper.ComputePercent(total, count++));
                    }
                    catch (Exception imgStreamException)
                    {
                        // A failing image is logged and the loop goes on to the next entry, so one
                        // bad image does not abort the load.
                        RichTextHelper.LogException(imgStreamException);
                    }
                }
                
                // Read question items
                for (int i=0; i<imgLineLen; i++)
                {
                    string resultlist = FileHelper.ReadLengthPrefixedText(filestream);

                    // Each item is tried first as plain Base64 UTF-8 text; only when that throws
                    // is it decoded with the private key and then as Base64.
                    string uncompressedResults = "";
                    bool hadUncompressionException = false;
                    try
                    {
                        uncompressedResults = ImageUtility.DecodeUtf8Base64(resultlist);
                    }
                    catch (Exception)
                    {
                        hadUncompressionException = true;
                    }

                    if (hadUncompressionException)
                    {
                        // If the keyed decoding also fails, the item is dropped without reporting
                        // progress.
                        try
                        {
                            // decode the item with the private key first
                            string oldFormatDecodedString = TextUtilities.SubtractCharCodes(MainDataContainer.ApiKey.PrivateKey, resultlist);

                            uncompressedResults = ImageUtility.DecodeUtf8Base64(oldFormatDecodedString);
                        }
                        catch
                        {
                            // Continue to next item if nothing works
                            continue;
                        }
                    }

                    QuestionItem legacyResults = null;
                    try
                    {
                        legacyResults = JsonConvert.DeserializeObject<QuestionItem>(uncompressedResults);
                    }
                    catch (Exception)
                    {
                        // Nothing to add, proceed to next
                        continue;
                    }

                    // Only items that deserialize to a non-null QuestionItem are kept and counted;
                    // a null result is skipped silently.
                    if (legacyResults != null)
                    {
                        importStruct.Questions.Add(legacyResults);
                        worker.ReportProgress(RichTextHelper.ComputePercent(total, count++));
                    }
                }
            }

            // Runs after the using block has closed the stream, since the open stream holds the
            // file locked.
            File.Delete(FileTitle);

            // Restore Application Directory
            Directory.SetCurrentDirectory(FileExtension);

            // Import application defined data -- first assign basic structures for in-app use,
            // keeping the keys taken above
            KeyPair apiKey = MainDataContainer.ApiKey;
            // ToSummary builds a new container, which would lose the keys; they are saved just
            // above and put back on the next line.
            MainDataContainer = importStruct.ToSummary();
            MainDataContainer.ApiKey = apiKey;
            MainDataContainer.State = ExamState.Imported;
            // Sections must exist before the loops below, because every question looks up its
            // SectionLink in this list by ReferenceId.
            MainDataContainer.Sections = importStruct.BuildEntries();

            // imports holds one Exam3 per ExamSection and imports2 one QuestionBlock per TagGroup;
            // each question id of a record is looked up in imports first and otherwise treated as
            // a TagGroup id.
            imports = new List<Exam3>();
            imports2 = new List<QuestionBlock>();
            // Like every HtmlToFlowDocument call here, this runs on the UI thread because
            // FlowDocument objects are bound to the thread that creates them.
            Application.Current.Dispatcher.Invoke(() => {
                MainDataContainer.Document = FlowDocumentHelper.HtmlToFlowDocument(MainDataContainer.Description);
            });

            // First fill up the mapping lists
            foreach (ExamSection rs in importStruct.Options) imports.Add(rs.ToSource(MainDataContainer));
            foreach (TagGroup qm in importStruct.Resources) imports2.Add(qm.ToSource());

            // Implant the question data
            foreach(ExamRecord testInstance in importStruct.ExamInfos)
            {
                Exam testInstanceDef = testInstance.ToSummary();
                foreach (Guid QuestionID in testInstance.QuestionIds)
                {
                    // A match here means the id names an ExamSection, so the questions come from
                    // that section's ImageIds.
                    Exam3 questionWidget = imports.FirstOrDefault(x => x.Id == QuestionID);

                    if (questionWidget != null)
                    {
                        // Make text rendering nice
                        Application.Current.Dispatcher.Invoke(() => {
                            questionWidget.Document = FlowDocumentHelper.HtmlToFlowDocument(questionWidget.Title3);
                            foreach(DataClass.ContentNode answer in questionWidget.Sections)
                            {
                                answer.Document = FlowDocumentHelper.HtmlToFlowDocument(answer.Text);
                                foreach(DataClass.ContentNode subitem in answer.Children)
                                {
                                    subitem.Document = FlowDocumentHelper.HtmlToFlowDocument(subitem.Text);
                                }
                            }
                        });

                        // The section is looked up again by the same id to reach its ImageIds;
                        // questions whose item is missing are skipped, but progress is still
                        // reported for each id.
                        ExamSection sourceSection = importStruct.Options.FirstOrDefault(x => x.Id == QuestionID);
                        if (sourceSection != null)
                        {
                            foreach (Guid itemId in sourceSection.ImageIds)
                            {
                                QuestionItem item = importStruct.Questions.FirstOrDefault(x => x.Id == itemId);
                                if (item != null)
                                {
                                    Question2 question = item.ToSource();
                                    if (question != null)
                                    {
                                        // The link stays null when no built section has the item's
                                        // ReferenceId; fixSections skips questions with a null
                                        // link.
                                        question.SectionLink = MainDataContainer.Sections.FirstOrDefault(x => x.Id == item.ReferenceId);
                                        Application.Current.Dispatcher.Invoke(() => {
                                            question.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(item.Header);
                                            question.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(item.Footer);
                                            foreach (AnswerOption option in question.Answers) option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                                        });
                                        // Runs after the documents are built, outside the UI
                                        // thread, and before the question is added to its
                                        // container.
                                        question.ReadPlainText();
                                        question.Validate();
                                        questionWidget.Questions.Add(question);
                                    }
                                }
                                worker.ReportProgress(RichTextHelper.ComputePercent(total, count++));
                            }
                        }

                        testInstanceDef.Items.Add(questionWidget);
                    }
                    else
                    {
                        // No ExamSection matched, so the same id is expected to name a TagGroup,
                        // and its QuestionBlock from imports2 collects the questions.
                        TagGroup clearancePool = importStruct.Resources.FirstOrDefault(x => x.Id == QuestionID);
                        QuestionBlock rs = imports2.FirstOrDefault(x => x.Id == QuestionID);
                        foreach (Guid itemId in clearancePool.ItemIds)
                        {
                            QuestionItem item = importStruct.Questions.FirstOrDefault(x => x.Id == itemId);
                            if (item != null)
                            {
                                Question2 question = item.ToSource();
                                if (question != null)
                                {
                                    question.SectionLink = MainDataContainer.Sections.FirstOrDefault(x => x.Id == item.ReferenceId);
                                    Application.Current.Dispatcher.Invoke(() => {
                                        question.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(item.Header);
                                        question.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(item.Footer);
                                        foreach (AnswerOption option in question.Answers) option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                                    });
                                    question.ReadPlainText();
                                    question.Validate();
                                    rs.Questions.Add(question);
                                }
                            }
                            worker.ReportProgress(RichTextHelper.ComputePercent(total, count++));
                        }
                        testInstanceDef.Items.Add(rs);
                    }
                }
                // Should there be a custom question set, insert it to the list, too
                if(0 < testInstance.SectionIds.Count)
                {
                    // Questions listed directly on the record are gathered into a new block with a
                    // fresh Guid and the localized set title.
                    QuestionBlock defaultSection = new QuestionBlock(true) {
                        Id = Guid.NewGuid(), Title = Properties.Resources.Text_QuestionSet
                    };

                    foreach(Guid QuestionID in testInstance.SectionIds)
                    {
                        QuestionItem item = importStruct.FindQuestion(QuestionID);
                        if (item != null)
                        {
                            Question2 question = item.ToSource();
                            if (question != null)
                            {
                                question.SectionLink = MainDataContainer.GetSectionById(item.ReferenceId);
                                Application.Current.Dispatcher.Invoke(() => {
                                    question.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(item.Header);
                                    question.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(item.Footer);
                                    foreach (AnswerOption option in question.Answers) option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                                });
                                question.ReadPlainText();
                                question.Validate();
                                defaultSection.Questions.Add(question);
                            }
                        }
                        // Reported even when the item is missing, so every id in SectionIds
                        // advances the count.
                        worker.ReportProgress(RichTextHelper.ComputePercent(total, count++));
                    }

                    // An empty custom block is dropped, so a record whose SectionIds all fail to
                    // resolve gets no extra entry.
                    if (0 < defaultSection.Questions.Count) {
                        testInstanceDef.Items.Add(defaultSection);
                    }
                }

                // Each record becomes one Exam in the container, in file order, holding its
                // sections, blocks and optional custom set.
                MainDataContainer.Questions.Add(testInstanceDef);
            }

            // Finish procedure
            worker.ReportProgress((int)WorkerSignal.Finish);
        }

        /// <summary>
        /// Background process progress reporting on data unpacking
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Any value other than -100 and -200 is passed through as a plain percentage.
            if (-100 == e.ProgressPercentage) // Process Start
            {
                AppState.Instance.SetSource(TextUtilities.DecryptText("p1vVXPOiQLio+uRdNchduw=="), 0);
            }
            else if (-200 == e.ProgressPercentage) // Process Finish
            {
                AppState.Instance.SetSource(null, 0);
            }
            else AppState.Instance.SetSource(e.ProgressPercentage);
        }

        /// <summary>
        /// Task completed - pass back data to main
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error ends here, so neither the tree refresh nor the steps after it run for a
            // failed load.
            if (e.Error != null)
            {
                // A failed load keeps the user's current exam; only the progress display is cleared.
                RichTextHelper.LogException(e.Error);
                AppState.Instance.SetSource(null, 0);
                MessageBox.Show(Properties.Resources.Text_ErrorFileIsCorrupt, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Reached when the user declined in DoWork; a fresh default exam with an empty file
            // name replaces the selection.
            if (e.Cancelled)
            {
                // Restart from scratch
                AppState.Instance.SelectedExam = ExamFactory.CreateDefaultExam();
                AppState.Instance.SelectedExam.FileName = "";
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);

                // An empty public key triggers a reload of the saved exam data; the same check
                // follows a successful load.
                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamLoader.LoadSavedExam();
                }

                AppState.DisableTestMode();
            }
            else
            {
                // Proceed with unpacking
                Exam2 unpackedData = AppState.Instance.SelectedExam;
                AppState.Instance.SelectedExam = MainDataContainer; // MainDataContainer was updated within worker_DoWork()
                // The previous exam is reset only after the loaded container has become the
                // selected one.
                unpackedData.Reset();
                // Points of 100 or less are scaled by ten, e.g. 50 becomes 500, while 120 stays
                // unchanged.
                if (!(AppState.Instance.SelectedExam.MaxPoints > 100))
                    AppState.Instance.SelectedExam.MaxPoints *= 10;

                // FilePath is recorded, not FileTitle, because the file at FileTitle was deleted
                // in DoWork.
                AppState.Instance.SelectedExam.FileName = FilePath;
                AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);

                if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ExamLoader.LoadSavedExam();
                }

                AppState.DisableTestMode();
            }

            // refresh main window
            AppState.Instance.MainWindow.RefreshTree();

            // Final data restoration
            if (AppState.Instance.isDirty)
            {
                // Fix up missing sections
                fixSections();

                // The isDirty block runs after both the cancelled and the successful path: it
                // prunes sections, reloads saved data, turns auto save on and passes the current
                // file name to the importer.
                App app = (App)Application.Current;

                ExamLoader.LoadSavedExam();
                AppState.DisableTestMode();
                AppState.Instance.AutoSave = true;
                app.Importer.PassLicenseRefreshTarget(AppState.Instance.currentFileName);
            }

        }


        /// <summary>
        /// Fix up missing sections
        /// </summary>
        private void fixSections()
        {
            // remove sections that no question refers to
            for (int i = AppState.Instance.SelectedExam.Sections.Count - 1; 0 <= i; i--)
            {
                // Walks the list backwards so that Remove only shifts entries that have already
                // been checked.
                Section2 currentSection = AppState.Instance.SelectedExam.Sections[i];
                int occcurances = 0;
                foreach(Exam testInstance in AppState.Instance.SelectedExam.Questions)
                {
                    foreach(QuestionBlock subSection in testInstance.Items)
                    {
                        // Counts questions in every block of every exam whose SectionLink points
                        // at this section; a null link counts for none.
                        occcurances += subSection.Questions.Where(x => x.SectionLink != null && x.SectionLink.Id == currentSection.Id).Count();
                    }
                }
                // A section with no referring question is removed, e.g. one listed in the file but
                // used by no loaded question.
                if(occcurances == 0)
                {
                    AppState.Instance.SelectedExam.Sections.Remove(currentSection);
                }
            }

            // rename a single placeholder section
            if (1 == AppState.Instance.SelectedExam.Sections.Count && AppState.Instance.SelectedExam.Sections[0].Name == "(none)")
            {
                // Only a lone section still named "(none)" is renamed to the localized default
                // name; with two or more sections nothing changes.
                AppState.Instance.SelectedExam.Sections[0].Name = Properties.Resources.Text_DefaultSection;
            }

        }

    }
}
