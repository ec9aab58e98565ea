/*
 * Builds a single exam file from the selected exam on a background worker and writes it to the
 * chosen path. StartExport wires three BackgroundWorker handlers: DoWork flattens the exam into an
 * ExamFile, converts every FlowDocument to HTML on the UI thread, and streams questions and images
 * into two temporary files. It then writes a header plus those streams into one output file, zips
 * it, patches its first bytes and moves it over the target path. ProgressChanged turns the
 * reported values into AppState progress calls, and RunWorkerCompleted reports errors or applies
 * the post-export state changes.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using Newtonsoft.Json;
using ExamCreator.ServiceClasses;
namespace ExamCreator.DataClass.File_Formats.V11
{
    public class ExamFileExporter
    {
        /// <summary>
        /// Sentinel progress values lie outside 0–100, so ExportWorker_ProgressChanged can tell
        /// them apart from real percentages.
        /// </summary>
        enum ProgressSignal : int
        {
            Start = -100,
            Finish = -200
        }

        /// <summary>
        /// Returns at once; the export runs on a worker thread and the outcome arrives only through
        /// ExportWorker_RunWorkerCompleted.
        /// </summary>
        public void StartExport(string path)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ExportWorker_DoWork;
            worker.ProgressChanged += ExportWorker_ProgressChanged;
            worker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;
            // The chained assignment sets both flags to true; without WorkerReportsProgress, every
            // ReportProgress call in DoWork would throw.
            worker.WorkerReportsProgress = worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(path);
        }

        private void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // ShowHints stays true for the whole export and is reset to false on success, in the
            // catch block and in the error branch of the completion handler.
            AppState.Instance.ShowHints = true;
            string path = e.Argument as string;
            string fileName = System.IO.Path.GetFileName(path);
            worker.ReportProgress((int)ProgressSignal.Start);
            // Reloads the saved exam when it has no key pair, its public key is empty, or the key
            // equals a decrypted constant. This must run before the key pair is read on the next
            // line, because the reload can replace the selected exam's data.
            if (!(AppState.Instance.SelectedExam.ApiKey != null && !System.String.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PublicKey)) || TextUtilities.DecryptText("57Vp6TTyYWGVmmB8QTDgPH==") == AppState.Instance.SelectedExam.ApiKey.PublicKey) ExamLoader.LoadSavedExam();
            // A null key pair means no question is encrypted and constant placeholders are written
            // in place of the keys.
            KeyPair keyPair = AppState.Instance.SelectedExam.ApiKey;
            ExamFile examFile = new ExamFile();
            examFile.Info = new ExamInfo(AppState.Instance.SelectedExam);
            // Each exam becomes one ExamRecord. Category items become sections in Options,
            // question blocks become tag groups in Resources, and all questions land flat in
            // examFile.Questions. Each question carries the ids of its record, section and group,
            // with Guid.Empty where it has none.
            foreach (Exam exam in AppState.Instance.SelectedExam.Questions)
            {
                ExamRecord record = new ExamRecord(exam);
                foreach (object item in exam.Items)
                {
                    // Items of any type other than Exam3 or QuestionBlock are skipped without
                    // error.
                    if (item is Exam3)
                    {
                        Exam3 category = item as Exam3;
                        ExamSection section = new ExamSection(category, examFile.Groups);
                        foreach (ExamCreator.DataClass.ContentNode sourceNode in category.Sections)
                        {
                            ContentNode node = new ContentNode(sourceNode);
                            section.Questions.Add(node);
                        }
                        foreach (Question2 question in category.Questions)
                        {
                            QuestionItem questionItem = new QuestionItem(question, record.Id, section.Id, System.Guid.Empty);
                            section.ImageIds.Add(questionItem.Id);
                            examFile.Questions.Add(questionItem);
                        }
                        examFile.Options.Add(section);
                        // record.QuestionIds holds section and tag-group ids in the order the
                        // items appear, not question ids.
                        record.QuestionIds.Add(section.Id);
                    }
                    else if (item is QuestionBlock)
                    {
                        QuestionBlock block = item as QuestionBlock;
                        TagGroup tagGroup = new TagGroup(block);
                        foreach (Question2 question in block.Questions)
                        {
                            QuestionItem questionItem = new QuestionItem(question, record.Id, System.Guid.Empty, tagGroup.Id);
                            tagGroup.ItemIds.Add(questionItem.Id);
                            examFile.Questions.Add(questionItem);
                        }
                        examFile.Resources.Add(tagGroup);
                        record.QuestionIds.Add(tagGroup.Id);
                    }
                }
                // Loose questions belong to neither a section nor a group, so both ids are
                // Guid.Empty, and their ids go into record.SectionIds.
                foreach (Question2 question in exam.Questions)
                {
                    QuestionItem questionItem = new QuestionItem(question, record.Id, System.Guid.Empty, System.Guid.Empty);
                    record.SectionIds.Add(questionItem.Id);
                    examFile.Questions.Add(questionItem);
                }
                examFile.ExamInfos.Add(record);
            }
            foreach (Section2 entry in AppState.Instance.SelectedExam.Sections)
            {
                examFile.Records.Add(new NamedReference(entry));
            }
            worker.ReportProgress(1);
            // FlowDocuments belong to the UI thread, so each HTML conversion is marshalled through
            // Dispatcher.Invoke, which blocks the worker until it finishes.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    examFile.Info.Instructions = FlowDocumentHelper.FlowDocumentToHtml(AppState.Instance.SelectedExam.Document);
                }
            );
            worker.ReportProgress(2);
            // Progress later advances once per question and once per registry image, while total
            // also adds the section and tag-group counts.
            var total = ImageRegistry.Images.Count + examFile.Questions.Count + examFile.Options.Count + examFile.Resources.Count;
            // Questions and images are buffered in separate temp files. This lets the header,
            // which needs both counts, be written first and the two streams appended afterward.
            string questionsTempName = System.Guid.NewGuid().ToString() + ".tmp";
            string imagesTempName = System.Guid.NewGuid().ToString() + ".tmp";
            FileStream fs1 = FileHelper.OpenLockedFile(questionsTempName);
            FileStream fs2 = FileHelper.OpenLockedFile(imagesTempName);
            foreach (ExamSection section in examFile.Options)
            {
                {
                    Exam3 sourceCategory = section.Source as Exam3;
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            section.Description = FlowDocumentHelper.FlowDocumentToHtml(sourceCategory.Document);
                        }
                    );
                }
                foreach (ContentNode node in section.Questions)
                {
                    {
                        ExamCreator.DataClass.ContentNode sourceNode = node.Source as ExamCreator.DataClass.ContentNode;
                        System.Windows.Application.Current.Dispatcher.Invoke(
                            () =>
                            {
                                node.Body = FlowDocumentHelper.FlowDocumentToHtml(sourceNode.Document);
                            }
                        );
                    }
                    foreach (ContentNode childNode in node.Children)
                    {
                        {
                            ExamCreator.DataClass.ContentNode dataSubCase = childNode.Source as ExamCreator.DataClass.ContentNode;
                            System.Windows.Application.Current.Dispatcher.Invoke(
                                () =>
                                {
                                    childNode.Body = FlowDocumentHelper.FlowDocumentToHtml(dataSubCase.Document);
                                }
                            );
                        }
                    }
                }
            }
            // progress counts processed items for ComputePercent; questionIndex decides which
            // questions are written unencrypted.
            int progress = 0;
            int questionIndex = 0;
            // The count is 9 when there are at least 15 questions and 4 otherwise; for example, 20
            // questions gives 9 and 12 questions gives 4.
            int plainQuestionCount = (examFile.Questions.Count >= 10 && examFile.Questions.Count >= 15) ? 9 : 4;
            foreach (QuestionItem questionItem in examFile.Questions)
            {
                {
                    Question2 sourceQuestion = questionItem.Source as Question2;
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            questionItem.Header = FlowDocumentHelper.FlowDocumentToHtml(sourceQuestion.QuestionDocument);
                            questionItem.Footer = FlowDocumentHelper.FlowDocumentToHtml(sourceQuestion.ExplanationDocument);
                        }
                    );
                    foreach (Answer2 answer in questionItem.Answers)
                    {
                        {
                            AnswerOption sourceAnswer = answer.Source as AnswerOption;
                            // Answer HTML is produced only for Paragraph2 and Heading questions;
                            // answers of other kinds are left as they are.
                            if (sourceQuestion.Type == QuestionKind.Paragraph2 || sourceQuestion.Type == QuestionKind.Heading)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(
                                    () =>
                                    {
                                        answer.Text = FlowDocumentHelper.FlowDocumentToHtml(sourceAnswer.Document);
                                    }
                                );
                            }
                        }
                    }
                    string text = "";
                    // The post-increment compares the old index. With a limit of 4, indexes 0–4
                    // stay plain, so the sixth question onward is encrypted. The index advances
                    // only when a key pair exists.
                    if (keyPair != null && questionIndex++ > plainQuestionCount)
                    {
                        sourceQuestion.IsEncrypted = true;
                        // Encrypted questions go JSON, then Base64, then AddCharCodes with the
                        // private key; the source question is flagged IsEncrypted to match.
                        text = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(questionItem));
                        text = TextUtilities.AddCharCodes(keyPair.PrivateKey, text);
                    }
                    else
                    {
                        text = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(questionItem));
                    }
                    // Records are appended to the questions temp file in examFile.Questions order.
                    FileHelper.WriteLengthPrefixedText(fs1, text);
                }
                worker.ReportProgress(RichTextHelper.ComputePercent(total, progress++));
            }
            int imageCount = 0;
            foreach (ImageItem image in ImageRegistry.Images)
            {
                // Only images referenced by the exam file are written, each as an id followed by
                // its thumbnail; imageCount becomes the header's image count.
                if (examFile.ContainsImage(image))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            FileHelper.WriteLengthPrefixedText(fs2, image.Id.ToString());
                            FileHelper.WriteLengthPrefixedImage(fs2, image.Thumbnail);
                        }
                    );
                    imageCount++;
                }
                worker.ReportProgress(RichTextHelper.ComputePercent(total, progress++));
            }
            worker.ReportProgress(95);
            try
            {
                // Both temp streams are rewound so CopyStream reads them from the start.
                fs1.Seek(0, SeekOrigin.Begin);
                fs2.Seek(0, SeekOrigin.Begin);
                string text = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(examFile.Info));
                string text2 = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(examFile.ExamInfos));
                string text3 = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(examFile.Options));
                string text4 = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(examFile.Resources));
                string text5 = ImageUtility.EncodeUtf8Base64(JsonConvert.SerializeObject(examFile.Records));
                // The temp name combines decrypted fixed parts, a new GUID and the MD5 hex of the
                // target file name, so exports to different names get different temp files.
                string tempName = TextUtilities.DecryptText("yOJJdBJhky5WJLGDZcjeiA==") + System.Guid.NewGuid().ToString() + TextUtilities.DecryptText("6GAo8wqZOMtlBQaA2MpoUQ==") + ImageUtility.ComputeMd5Hex(fileName) + TextUtilities.DecryptText("Ck/MM51XlQJjdCM3FQoIsw==");
                FileStream output = FileHelper.OpenLockedFile(tempName + TextUtilities.DecryptText("DMw+y7hHs4udZK5+0y38KQ=="));
                // The file opens with a decrypted marker followed by 945 random digits, letters
                // and special characters.
                FileHelper.WriteText(output, TextUtilities.DecryptText("FCuzH6/i8OIEdm8ywfTS1A==") + TextUtilities.GenerateRandomString(945, TextUtilities.RandomGeneratorTypes.DigitsLetterSpecChars));
                // Key slots hold the public key and the public key encoded with the private key,
                // or the same decrypted placeholder twice when there is no key pair.
                if (keyPair != null)
                {
                    FileHelper.WriteLengthPrefixedText(output, keyPair.PublicKey);
                    FileHelper.WriteLengthPrefixedText(output, TextUtilities.AddCharCodes(keyPair.PrivateKey, keyPair.PublicKey));
                }
                else
                {
                    FileHelper.WriteLengthPrefixedText(output, TextUtilities.DecryptText("57Vp6TTyYWGVmmB8QTDgPH=="));
                    FileHelper.WriteLengthPrefixedText(output, TextUtilities.DecryptText("57Vp6TTyYWGVmmB8QTDgPH=="));
                }
                FileHelper.WriteLengthPrefixedText(output, examFile.Questions.Count.ToString());
                FileHelper.WriteLengthPrefixedText(output, imageCount.ToString());
                FileHelper.WriteLengthPrefixedText(output, text);
                FileHelper.WriteLengthPrefixedText(output, text2);
                // Header order is question count, image count, info, exam records, named
                // references, sections, tag groups. The named references (text5) come before text3
                // and text4, and a reader must follow this order.
                FileHelper.WriteLengthPrefixedText(output, text5);
                FileHelper.WriteLengthPrefixedText(output, text3);
                FileHelper.WriteLengthPrefixedText(output, text4);
                // Images are appended before questions, the reverse of the order in which they
                // were produced.
                FileHelper.CopyStream(fs2, output);
                FileHelper.CopyStream(fs1, output);
                output.Unlock(0, 1048576);
                output.Close();
                worker.ReportProgress(98);
                // Relative temp names resolve against the temp directory from here until the
                // previous directory is restored after the final move.
                string currentDirectory = System.IO.Directory.GetCurrentDirectory();
                System.IO.Directory.SetCurrentDirectory(AppPaths.TempDirectory);
                FileSystemHelper.TryMoveFile(tempName, tempName + TextUtilities.DecryptText("DMw+y7hHs4udZK5+0y38KQ=="));
                // The uncompressed file is zipped into tempName and then deleted, leaving only the
                // archive.
                ZipHelper.ZipFile(tempName + TextUtilities.DecryptText("DMw+y7hHs4udZK5+0y38KQ=="), tempName);
                worker.ReportProgress(99);
                System.IO.File.Delete(tempName + TextUtilities.DecryptText("DMw+y7hHs4udZK5+0y38KQ=="));
                // File.OpenWrite does not truncate, so only the first four bytes of the archive
                // are replaced by bytes of a decrypted string; the rest is unchanged.
                byte[] bytesArray = ImageUtility.GetUtf8Bytes(TextUtilities.DecryptText("is0IC9WAFq4nWwdH4sqXgw=="));
                FileStream fs = System.IO.File.OpenWrite(tempName);
                fs.Lock(0, fs.Length);
                fs.Write(bytesArray, 0, 4);
                fs.Unlock(0, fs.Length);
                fs.Close();
                fs.Dispose();
                // A failed delete of an existing target is ignored; File.Move then throws because
                // the destination still exists, and the catch block handles it.
                try
                {
                    if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                }
                catch (System.Exception) { }
                System.IO.File.Move(tempName, path);
                System.IO.Directory.SetCurrentDirectory(currentDirectory);
                // Each temp stream is cut to one byte before it is closed and its file is deleted.
                fs1.SetLength(1);
                fs1.Close();
                fs2.SetLength(1);
                fs2.Close();
                System.IO.File.Delete(AppPaths.GetTempFilePath(questionsTempName));
                System.IO.File.Delete(AppPaths.GetTempFilePath(imagesTempName));
                AppState.Instance.ShowHints = false;
                worker.ReportProgress((int)ProgressSignal.Finish);
            }
            catch (System.Exception)
            {
                // Cleans up and signals Finish, then rethrows so the worker passes the exception
                // to RunWorkerCompleted as e.Error.
                AppState.Instance.ShowHints = false;
                worker.ReportProgress((int)ProgressSignal.Finish);
                fs1.Close();
                fs2.Close();
                System.IO.File.Delete(AppPaths.GetTempFilePath(questionsTempName));
                System.IO.File.Delete(AppPaths.GetTempFilePath(imagesTempName));
                throw;
            }
        }

        /// <summary>
        /// The sentinels start and clear the progress display, and any other value is passed on as
        /// a percentage.
        /// </summary>
        private void ExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if ((int)ProgressSignal.Start == e.ProgressPercentage) AppState.Instance.SetSource(TextUtilities.DecryptText("RqZ+3tGZJlS7RKZNC8+UhA=="), 0);
            else if ((int)ProgressSignal.Finish == e.ProgressPercentage) AppState.Instance.SetSource(null, 0);
            else AppState.Instance.SetSource(e.ProgressPercentage);
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so showing the MessageBox
        /// and closing the window happen on that thread.
        /// </summary>
        private void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation is never requested in this code, so this branch does nothing.
            if (e.Cancelled) { }
            else if (e.Error != null)
            {
                RichTextHelper.LogException(e.Error);
                AppState.Instance.ShowHints = false;
                AppState.Instance.SetSource(null, 0);
                MessageBox.Show(e.Error.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // On success, MaxPoints is multiplied by 10 unless it already exceeds 100; for
                // example, 50 becomes 500, and 200 stays 200.
                if (!(AppState.Instance.SelectedExam.MaxPoints > 100)) AppState.Instance.SelectedExam.MaxPoints = AppState.Instance.SelectedExam.MaxPoints * 10;
                AppState.DisableTestMode();
                // With AutoSave on, a successful export ends by closing the main window.
                if (AppState.Instance.AutoSave) AppState.Instance.MainWindow.Close();
            }
        }
    }
}
