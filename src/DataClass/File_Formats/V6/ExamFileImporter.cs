/*
 * Reads an exam file on a background worker and turns it into an exam model, which replaces the
 * selected exam once the work completes. The worker skips a fixed header and then reads
 * length-prefixed Base64 JSON blocks in order: counts, info, scenarios, sections, each question
 * and each image. Bitmaps and flow documents are made on the UI thread, and image placeholders in
 * the text are rewritten to registry keys. It then builds one scenario model per test scenario and
 * wraps its questions in a testlet when case-study text is present. The field importedExam is the
 * hand-off between the worker and the completion handler, which also shows errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V6;

public class ExamFileImporter : ExamContext
{
    /// <summary>
    /// Sentinel values passed through ReportProgress; the progress handler checks for them before
    /// it treats a value as a percentage.
    /// </summary>
    private enum ProgressCode
    {
        Start = -100,
        Finish = -200
    }

    /// <summary>
    /// Overwritten by the worker from the file's info block and read by the completion handler only
    /// when the work ends without error.
    /// </summary>
    private Exam2 importedExam = new Exam2(true);

    public void StartImport()
    {
        var worker = new BackgroundWorker();
        worker.DoWork += ImportWorker_DoWork;
        worker.ProgressChanged += ImportWorker_ProgressChanged;
        worker.RunWorkerCompleted += ImportWorker_RunWorkerCompleted;
        // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is true, so
        // this must be set before the worker starts.
        worker.WorkerReportsProgress = worker.WorkerSupportsCancellation = true;
        worker.RunWorkerAsync(FileTitle);
    }

    private void ImportWorker_DoWork(object? sender, DoWorkEventArgs e)
    {
        var worker = sender as BackgroundWorker;
        var file = new ExamFileV6();
        var images = new List<ImageExhibit>();
        // Emptied before reading, so the keys issued during this import start from an empty
        // registry.
        ImageRegistry.clear();
        
        // Sent before any percentage so the status text appears while the header is still being
        // read.
        worker.ReportProgress((int)ProgressCode.Start);

        // Dispatcher.Invoke blocks the worker until the UI-thread delegate returns, so keys and
        // documents exist before the worker goes on.
        var app = (App)Application.Current;
        // Units of work: two per question (one when read, one in the scenario pass) plus one per
        // image; done counts finished units.
        var total = 0;
        var done = 0;
        
        using (var stream = new FileStream(FileTitle, FileMode.Open, FileAccess.Read))
        {
            // Reading starts at byte 321; everything before it is skipped.
            stream.Seek(321, SeekOrigin.Begin);

            // These reads must keep this order, because each one consumes the next length-prefixed
            // block of the stream.
            var questionCountText = FileHelper.ReadLengthPrefixedText(stream);
            var imageCountText = FileHelper.ReadLengthPrefixedText(stream);
            
            // The counts arrive as text; they decide how many question blocks and image blocks are
            // read below.
            var questionCount = ImageUtility.ParseIntOrZero(questionCountText);
            var imageCount = ImageUtility.ParseIntOrZero(imageCountText);

            var infoText = FileHelper.ReadLengthPrefixedText(stream);
            var scenariosText = FileHelper.ReadLengthPrefixedText(stream);
            var sectionsText = FileHelper.ReadLengthPrefixedText(stream);

            // Each block is UTF-8 JSON in Base64: it is decoded first, then deserialized.
            file.Info = JsonConvert.DeserializeObject<ExamInfo>(ImageUtility.DecodeUtf8Base64(infoText));
            file.ExamInfos = JsonConvert.DeserializeObject<List<TestScenario>>(ImageUtility.DecodeUtf8Base64(scenariosText));
            file.Sections = JsonConvert.DeserializeObject<List<QuestionGroup>>(ImageUtility.DecodeUtf8Base64(sectionsText));

            // Example: 3 questions and 2 images give total = 3*2 + 2 = 8.
            total += questionCount * 2;
            total += imageCount;

            for (var i = 0; i < questionCount; i++)
            {
                var questionJson = ImageUtility.DecodeUtf8Base64(FileHelper.ReadLengthPrefixedText(stream));
                var question = JsonConvert.DeserializeObject<Question2>(questionJson);
                // Runs before the exhibits and section are handled, so later steps see the decoded
                // case study.
                question.DecodeCaseStudy();
            
                // Each exhibit becomes a registered bitmap, and its key is appended to AnswerKeys
                // in exhibit order.
                foreach (var exhibit in question.Exhibits)
                {
                    app.Dispatcher.Invoke(() =>
                    {
                        var bitmap = ImageUtility.FromBase64Image(exhibit);
                        var key = ImageRegistry.Register(bitmap);
                        question.AnswerKeys.Add(key);
                    });
                }
            
                // The deserialized section only carries an Id, so it is swapped for the matching
                // object in file.Sections and both share one instance. With no match it keeps its
                // own copy. A null section takes the first file section, if there is one.
                if (question.Section is not null)
                {
                    var sectionId = question.Section.Id;
                    foreach (var section in file.Sections)
                    {
                        if (section.Id == sectionId) 
                        {
                            question.Section = section; 
                            break;
                        }
                    }
                }
                else if(file.Sections is not null && 
                        0 < file.Sections.Count)
                    question.Section = file.Sections.First();
                
                file.Questions.Add(question);
            
                // done++ passes the value before incrementing, so the first question reports
                // ComputePercent(total, 0).
                worker.ReportProgress(RichTextHelper.ComputePercent(total, done++));
            }
            
            // Image blocks follow all question blocks in the stream.
            for (var i = 0; i < imageCount; i++)
            {
                var imageText = FileHelper.ReadLengthPrefixedText(stream);
                var image = JsonConvert.DeserializeObject<ImageExhibit>(ImageUtility.DecodeUtf8Base64(imageText));
                app.Dispatcher.Invoke(() =>
                {
                    // ImageDump holds the Base64 image data; the key and the list entry are set
                    // inside the UI-thread call, and the worker waits for it.
                    var bitmap = ImageUtility.FromBase64Image(image.ImageDump);
                    image.Key = ImageRegistry.Register(bitmap);
                    images.Add(image);
                });
                worker.ReportProgress(RichTextHelper.ComputePercent(total, done++));
            }
        }
        
        // Sections are added in file order; later lookups find them through GetSectionById with
        // the section's Key.
        importedExam = file.Info.ToModel();
        
        foreach (var section in file.Sections)
            importedExam.Sections.Add(section.ToModel());
        
        // Any exception from here on is passed on to the completed handler as e.Error, which
        // keeps the current exam instead of the partly filled importedExam.
        try
        {
            // Placeholders name images by file name and are rewritten to carry the registry key,
            // e.g. "[@_a.png_@]" becomes "[@_img_K_@]" for the image whose key is K.
            foreach (var image in images)
                file.Info.Description =
                    file.Info.Description.Replace("[@_" + image.FileName + "_@]", "[@_img_" + image.Key + "_@]");

            // Converted only after the rewrite, so the flow document sees the key-based
            // placeholders.
            app.Dispatcher.Invoke(() =>
            {
                importedExam.Document = FlowDocumentHelper.HtmlToFlowDocument(
                    file.Info.Description);
            });

            // Yields one scenario model per test scenario, added to importedExam.Questions in file
            // order.
            foreach (var scenario in file.ExamInfos)
            {
                foreach (var image in images)
                    scenario.CaseStudy =
                        scenario.CaseStudy.Replace(
                            "[@_" + image.FileName + "_@]",
                            "[@_img_" + image.Key + "_@]");

                var scenarioModel = scenario.ToModel();
                scenarioModel.TestId = importedExam.Id;

                object? container = null;
                // A testlet is built when the scenario's case study still has text after HTML is
                // stripped and trimmed, or when any question whose ExamId equals the scenario Id
                // has plain case-study text. Otherwise questions go straight into the scenario
                // model.
                if (!string.IsNullOrEmpty(TextUtilities.StripHtml(scenario.CaseStudy).Trim()) || 
                    file.Questions.Where(x => x.ExamId == scenario.Id && !string.IsNullOrEmpty(x.PlainCaseStudy)).Count() != 0)
                {
                    // The title number is one past the scenario model's current item count.
                    var testlet = new Exam3(true)
                    {
                        Id = Guid.NewGuid(),
                        Title = "Testlet " + (scenarioModel.Items.Count+1).ToString(),
                        Title3 = scenario.CaseStudy,
                        Capacity = 20
                    };
                    foreach (var image in images)
                        testlet.Title3 = testlet.Title3.Replace(
                            "[@_" + image.FileName + "_@]",
                            "[@_img_" + image.Key + "_@]");
                    app.Dispatcher.Invoke(() =>
                    {
                        testlet.Document = FlowDocumentHelper.HtmlToFlowDocument(testlet.Title3);
                    });
                    
                    // Ids with no matching question are skipped. A question with plain case-study
                    // text becomes a page whose Order is the current page count, so pages are
                    // numbered 0, 1, 2, … in id order.
                    foreach (var questionId in scenario.QuestionIds)
                    {
                        var question = file.Questions.FirstOrDefault(x => x.Id == questionId);
                        if (question is null) continue;
                        foreach (var image in images)
                        {
                            question.CaseStudy =
                                question.CaseStudy.Replace(
                                    "[@_" + image.FileName + "_@]",
                                    "[@_img_" + image.Key + "_@]");
                        }

                        if (!string.IsNullOrEmpty(question.PlainCaseStudy))
                        {
                            var node = new ContentNode
                            {
                                Text = question.CaseStudy,
                                Order = testlet.Sections.Count,
                                Title = question.Name,
                                Kind = ContentNode.NodeKind.Page
                            };
                            app.Dispatcher.Invoke(() =>
                            {
                                node.Document = FlowDocumentHelper.HtmlToFlowDocument(question.CaseStudy);
                            });
                            testlet.Sections.Add(node);
                        }
                    }
                    container = testlet;
                }
                else
                {
                    container = scenarioModel;
                }
                
                // Second pass over the same ids. Progress moves on for each id, even when no
                // question matches it.
                foreach (var questionId in scenario.QuestionIds)
                {
                    var question = file.Questions.FirstOrDefault(x => x.Id == questionId);

                    if (question is not null)
                    {
                        // Text, explanation, case study and every answer are rewritten before
                        // ToModel, so the model gets the key-based placeholders.
                        foreach (var image in images)
                        {
                            question.Text = question.Text.Replace(
                                "[@_" + image.FileName + "_@]",
                                "[@_img_" + image.Key + "_@]");

                            question.Explanation = question.Explanation.Replace(
                                "[@_" + image.FileName + "_@]",
                                "[@_img_" + image.Key + "_@]");

                            question.CaseStudy = question.CaseStudy.Replace(
                                "[@_" + image.FileName + "_@]",
                                "[@_img_" + image.Key + "_@]");
                            foreach (var answer in question.Answers)
                            {
                                answer.AnswerText = answer.AnswerText.Replace(
                                    "[@_" + image.FileName + "_@]",
                                    "[@_img_" + image.Key + "_@]");
                            }
                        }

                        var model = question.ToModel();

                        // The model always links to the scenario model; when a testlet exists it
                        // also gets the testlet's Id.
                        model.ExamId = scenarioModel.Id;
                        model.AssignLabels();

                        if (container is Exam3)
                            model.TestletId = (container as Exam3)!.Id;
                        // A question left with no section after reading (the file has none)
                        // gets no section link.
                        var section = file.Sections.FirstOrDefault(x => x.Id == question.Section?.Id);
                        if (section is not null)
                            model.SectionLink = importedExam.GetSectionById(section.Key);
                        // The documents are built from the model's Prompt and Explanation on the
                        // UI thread, and ReadPlainText and Validate then run after they exist.
                        app.Dispatcher.Invoke(() =>
                        {
                            model.QuestionDocument = FlowDocumentHelper.HtmlToFlowDocument(model.Prompt);
                            model.ExplanationDocument = FlowDocumentHelper.HtmlToFlowDocument(model.Explanation);
                        });
                        model.ReadPlainText();
                        model.Validate();
                        
                        // The model goes into whichever container was chosen above.
                        if (container is Exam)
                        {
                            (container as Exam)!.Questions.Add(model);
                        }
                        else if (container is Exam3)
                        {
                            (container as Exam3)!.Questions.Add(model);
                        }
                    }

                    worker.ReportProgress(RichTextHelper.ComputePercent(total, done++));
                }
                
                // A testlet is attached to the scenario as an item before the scenario joins the
                // exam.
                if(container is Exam3)
                    scenarioModel.Items.Add((container as Exam3)!);
                importedExam.Questions.Add(scenarioModel);
            }
        }
        catch (Exception)
        {
            throw;
        }

        // Reached only when nothing above has thrown; on failure the completion handler clears the
        // status instead.
        worker.ReportProgress((int)ProgressCode.Finish);
    }

    /// <summary>
    /// Start shows the status text at zero, Finish clears the status, and any other value is passed
    /// on as a percentage.
    /// </summary>
    private void ImportWorker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
    {
        if ((int)ProgressCode.Start == e.ProgressPercentage)
            AppState.Instance.SetSource(TextUtilities.DecryptText("p1vVXPOiQLio+uRdNchduw=="), 0);
        else if((int)ProgressCode.Finish == e.ProgressPercentage)
            AppState.Instance.SetSource(null, 0);
        else 
            AppState.Instance.SetSource(e.ProgressPercentage);
    }

    private void ImportWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        // A failed import keeps the current exam: the error is shown and the progress status
        // cleared. Cancellation replaces the selection with a default exam that has an empty file
        // name.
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

            if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.Profile))
            {
                ExamLoader.LoadSavedExam();
            }
        }
        else
        {
            // The previous exam is captured and reset only after the imported exam has taken its
            // place.
            var previousExam = AppState.Instance.SelectedExam;
            AppState.Instance.SelectedExam = importedExam;
            previousExam.Reset();
            // A maximum at or below 100 is scaled by ten: 70 becomes 700, while 150 stays 150.
            if (!(AppState.Instance.SelectedExam.MaxPoints > 100)) 
                AppState.Instance.SelectedExam.MaxPoints *= 10;
            // FilePath is stored here, not the FileTitle that was read.
            AppState.Instance.SelectedExam.FileName = FilePath;
            AppState.Instance.ReplaceSelection(AppState.Instance.SelectedExam);

            // When the new exam's API key profile is empty, a saved exam is loaded through
            // ExamLoader.
            if (string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.Profile))
            {
                ExamLoader.LoadSavedExam();
            }
        }
        // Runs for all three outcomes, so the tree reflects whichever exam is now selected.
        AppState.Instance.MainWindow.RefreshTree();
    }
}
