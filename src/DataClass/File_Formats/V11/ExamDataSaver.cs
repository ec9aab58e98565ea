/*
 * Saves the exam being edited to the chosen path on a BackgroundWorker, so the UI stays
 * responsive. HandleSave copies the shared DataContext view model into an ExamData snapshot and
 * hashes the texts and answers on the UI dispatcher. It streams image records into two temporary
 * files, then writes a header, key lines, counts and Base64 JSON sections into a staging file.
 * That file is zipped, its first four bytes are rewritten, and it is moved over the target.
 * Progress travels as percentages or negative SaveProgress codes to ProgressChanged, and
 * SaveCompleted either refreshes the file list or shows the error.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using ExamCreator.Animations;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.UserControler;
using ExamCreator.ViewModels;
using Ionic.Zip;
using Material.Icons;
using Material.Icons.WPF;
using Microsoft.Win32;
using Newtonsoft.Json;
using SketchmanStudio;


namespace ExamCreator.DataClass.File_Formats.V11 {
    public class ExamDataSaver {
        /// <summary>
        /// The values are negative so they cannot be confused with the 0–100 percentages sent
        /// through the same ReportProgress channel.
        /// </summary>
        private enum SaveProgress { Start = -100, Finish = -200, ChangeStep = -300, UnknownError = -400, NoMemory = -500 }
        /// <summary>
        /// Returns at once; the path reaches HandleSave as e.Argument, and when called from the UI
        /// thread the progress and completion handlers run back on that thread.
        /// </summary>
        public void CreateExam(string path) {
            BackgroundWorker switchMap = new BackgroundWorker();
            switchMap.DoWork += HandleSave;
            switchMap.ProgressChanged += ProgressChanged;
            switchMap.RunWorkerCompleted += SaveCompleted;
            switchMap.WorkerReportsProgress = switchMap.WorkerSupportsCancellation = true;
            switchMap.RunWorkerAsync(path);
        }
        private void HandleSave(object sender, DoWorkEventArgs e) {
            BackgroundWorker worker = sender as BackgroundWorker;
            App app = (App)App.Current;
            // Stays true for the whole save; it is cleared at the end of the try block, in its
            // catch, and in SaveCompleted's error branch.
            app.IsProblem = true;

            string path = e.Argument as string;
            string name = Path.GetFileName(path);
            worker.ReportProgress((int)SaveProgress.Start);

            // The license check runs when there is no key, the key string is empty, or the key
            // equals the protected placeholder that is also written as both key lines when no key
            // exists.
            if (!(DataContext.Instance.ExamFileViewModel.UsbKey != null && !string.IsNullOrEmpty(DataContext.Instance.ExamFileViewModel.UsbKey.Key))
                || StringProtector.__ds("SsMBUtidCHI=") == DataContext.Instance.ExamFileViewModel.UsbKey.Key)
            {
                ServiceClasses.LicenseService.CheckUsbKey();
            }

            // Read after the check above; a null key makes every image record unencrypted and
            // writes the placeholder lines instead of key lines.
            UsbKey usb_key = DataContext.Instance.ExamFileViewModel.UsbKey;
            ExamData exam = new ExamData();
            exam.Version = new ExamFileHeaderVersion(DataContext.Instance.ExamFileViewModel);
            // Flattens each group: composites and numerics go to exam-wide lists and only their
            // Ids go into the group, while every image lands in exam.Images tagged with its
            // owners. Composite images get (group, composite, Empty), numeric images (group,
            // Empty, numeric) and group images (group, Empty, Empty). Objects of other types in
            // the collection are skipped.
            foreach (GroupAnswerComponents group in DataContext.Instance.ExamFileViewModel.ExamGroups) {
                Group export_group = new Group(group);
                foreach (object obj in @group.AnswerComponentsCollection) {
                    if (obj is QuestionDataComposit) {
                        QuestionDataComposit data = obj as QuestionDataComposit;
                        DataComposit comp = new DataComposit(data, exam.Options);
                        foreach (QuestionDataSubCaseViewModel subData in data.SubCases) {
                            SubCase s = new SubCase(subData);
                            comp.SubCases.Add(s);
                        }
                        foreach (QuestionData question in data.Images) {
                            ImageQuestion img = new ImageQuestion(question, export_group.Id, comp.Id, Guid.Empty);
                            comp.ImageIds.Add(img.Id);
                            exam.Images.Add(img);
                        }
                        exam.DataComposit.Add(comp);
                        export_group.AnswerComponents.Add(comp.Id);
                    } else if (obj is NumericDataViewModel) {
                        NumericDataViewModel numeric = obj as NumericDataViewModel;
                        NumericData data = new NumericData(numeric);
                        foreach (QuestionData question in numeric.Images) {
                            ImageQuestion img = new ImageQuestion(question, export_group.Id, Guid.Empty, data.Id);
                            data.ImageIds.Add(img.Id);
                            exam.Images.Add(img);
                        }
                        exam.Numeric.Add(data);
                        export_group.AnswerComponents.Add(data.Id);
                    }
                }
                foreach (QuestionData question in group.Images) {
                    ImageQuestion img = new ImageQuestion(question, export_group.Id, Guid.Empty, Guid.Empty);
                    export_group.ImageIds.Add(img.Id);
                    exam.Images.Add(img);
                }
                exam.ExamGroups.Add(export_group);
            }
            foreach (CommentQuestionViewModel comment in DataContext.Instance.ExamFileViewModel.Comments) {
                exam.Comments.Add(new CommentQuestion(comment));
            }
            worker.ReportProgress(1);
            object hashpass = new object();
            // Dispatcher.Invoke blocks this worker until the lambda finishes on the UI thread; the
            // lambda ignores the passed argument and writes its result into the captured local,
            // which is then read with ToString.
            App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                hashpass = app.SecurityProvider.ComputeHash(DataContext.Instance.ExamFileViewModel.EncryptPassword);
            }), hashpass);
            exam.Version.PassEncr = hashpass.ToString();
            worker.ReportProgress(2);
            // Only the two image loops below advance progress, so composite and numeric counts
            // make the bar stop short of full; 95 is reported afterwards either way.
            int sum = FileService.ImageFileModel.Count + exam.Images.Count + exam.DataComposit.Count + exam.Numeric.Count;
            // Random GUID names keep concurrent saves apart; the final delete calls rebuild the
            // full paths from an environment variable plus a separator.
            string fileName1 = Guid.NewGuid().ToString() + ".tmp";
            string fileName2 = Guid.NewGuid().ToString() + ".tmp";
            FileStream tmpImages = SketchmanStudio.FileUtility.Create(fileName1);
            FileStream tmpExamImages = SketchmanStudio.FileUtility.Create(fileName2);
            // TrueData is cast back to the view model so each composite, sub-case and nested
            // sub-item gets the hash of its source text, one dispatcher call per hash.
            foreach (DataComposit comp in exam.DataComposit) {
                QuestionDataComposit tc = comp.TrueData as QuestionDataComposit;
                object res1 = new object();
                App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                    res1 = app.SecurityProvider.ComputeHash(tc.QuestionText);
                }), res1);
                comp.QuestionHash = res1.ToString();
                foreach (SubCase subData in comp.SubCases) {
                    QuestionDataSubCaseViewModel dataSubCase = subData.TrueData as QuestionDataSubCaseViewModel;
                    object res2 = new object();
                    App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                        res2 = app.SecurityProvider.ComputeHash(dataSubCase.TextContent);
                    }), res2);
                    subData.Hash = res2.ToString();
                    foreach (SubCase d1 in subData.SubItems) {
                        QuestionDataSubCaseViewModel dataSubCase_ = d1.TrueData as QuestionDataSubCaseViewModel;
                        object res3 = new object();
                        App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                            res3 = app.SecurityProvider.ComputeHash(dataSubCase_.TextContent);
                        }), res3);
                        d1.Hash = res3.ToString();
                    }
                }
            }
            int progress = 0;
            int num = 0;
            // Both tests reduce to Count >= 15, so step is 9 for 15 or more images and 4
            // otherwise.
            int step = (!(exam.Images.Count >= 10 && exam.Images.Count >= 15) ? 4 : 9);
            foreach (ImageQuestion img in exam.Images) {
                QuestionData v = img.TrueData as QuestionData;
                object res4 = new object();
                App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                    res4 = app.SecurityProvider.ComputeHash(v.Answer);
                }), res4);
                img.AnswerHash = res4.ToString();
                object res5 = new object();
                App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                    res5 = app.SecurityProvider.ComputeHash(v.SpliteAnswer);
                }), res5);
                img.SpliteAnswerHesh = res5.ToString();
                // A right-answer hash is added only for single- and multiple-answer questions;
                // variants of other categories keep no hash.
                foreach (AnswerVariant variant in img.Variants) {
                    AnswerVariantViewModel variantData = variant.TrueData as AnswerVariantViewModel;
                    if (v.QuestionCategories == QuestionCategories.MultAnswer || v.QuestionCategories == QuestionCategories.SingAnswer) {
                        object res6 = new object();
                        App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                            res6 = app.SecurityProvider.ComputeHash(variantData.RightAnswers);
                        }), res6);
                        variant.RightAnswerHash = res6.ToString();
                    }
                }
                string json = "";
                // num is compared before it is incremented, so image index i is encrypted only
                // when i > step: with step 4, indexes 0–4 stay plain and 5 onward are encrypted.
                // Without a key, every record takes the plain branch.
                if (usb_key != null && step < num++) {
                    v.IsExample = true;
                    json = StringUtility.Base64Encode(JsonConvert.SerializeObject(img));
                    // The Base64 JSON is encrypted with the key's UniqueId and marked IsExample on
                    // its source question before writing.
                    json = EncryptionService.Encrypt(usb_key.UniqueId, json);
                } else {
                    json = StringUtility.Base64Encode(JsonConvert.SerializeObject(img));
                }
                // One line per image, in exam.Images order; these lines end up last in the exam
                // file.
                FileUtility.WriteLine(tmpImages, json);
                worker.ReportProgress(ServiceClasses.ProgressBarStatusConverter.ToPercent(sum, progress++));
            }
            int cout_ExamImages = 0;
            foreach (ImageFile image in FileService.ImageFileModel) {
                // Only images that pass CheckNotNullImageBase64 are written and counted, and that
                // count goes into the header so the entries can be located. Each entry is the
                // Base64 text followed by its extension, written on the UI thread.
                if (exam.CheckNotNullImageBase64(image)) {
                    App.Current.Dispatcher.Invoke(new Action<object>((object res) => {
                        FileUtility.WriteLine(tmpExamImages, image.Base64String.ToString());
                        FileUtility.Write(tmpExamImages, image.ImageExtension);
                    }), hashpass);
                    cout_ExamImages++;
                }
                worker.ReportProgress(ServiceClasses.ProgressBarStatusConverter.ToPercent(sum, progress++));
            }
            worker.ReportProgress(95);
            try {
                // Rewinds both temp streams so the copies below start from their first byte rather
                // than from the end just written.
                tmpImages.Seek(0L, SeekOrigin.Begin);
                tmpExamImages.Seek(0L, SeekOrigin.Begin);
                string json1 = StringUtility.Base64Encode(JsonConvert.SerializeObject(exam.Version));
                string json2 = StringUtility.Base64Encode(JsonConvert.SerializeObject(exam.ExamGroups));
                string json3 = StringUtility.Base64Encode(JsonConvert.SerializeObject(exam.DataComposit));
                string json4 = StringUtility.Base64Encode(JsonConvert.SerializeObject(exam.Numeric));
                string json5 = StringUtility.Base64Encode(JsonConvert.SerializeObject(exam.Comments));
                // The staging base path combines protected pieces, a fresh GUID and the target
                // name without its extension. The JSON file uses this base plus a suffix, and the
                // zip uses the bare base.
                string savePath = StringProtector.__ds("ywKTCNXInTk=") + Guid.NewGuid().ToString() + StringProtector.__ds("NfhfCoKw9ak=") + StringUtility.RemoveExtension(name) + StringProtector.__ds("CtCm1eCAI0M=");
                FileStream ExamWriter = SketchmanStudio.FileUtility.Create(savePath + StringProtector.__ds("wQXke1+B0HY="));
                // The header ends with a random value from RandomNumber(945, FourDigits), so two
                // saves of the same exam differ here.
                FileUtility.WriteHeader(ExamWriter, StringProtector.__ds("ber2CLbEoF73fWjH20tlAw==")
                    + EncryptionService.RandomNumber(945, EncryptionService.RandomMode.FourDigits));
                // Two lines are always written here: the raw key and the key encrypted with its
                // UniqueId, or the placeholder twice, so later line positions do not shift.
                if (usb_key!=null) {
                    FileUtility.WriteLine(ExamWriter, (usb_key).Key);
                    FileUtility.WriteLine(ExamWriter, EncryptionService.Encrypt((usb_key).UniqueId, (usb_key).Key));
                }
                else {
                    FileUtility.WriteLine(ExamWriter, StringProtector.__ds("SsMBUtidCHI="));
                    FileUtility.WriteLine(ExamWriter, StringProtector.__ds("SsMBUtidCHI="));
                }
                // Line order is image count, stored-image count, version, groups, comments,
                // composites, numerics, then stored images and question images; comments come
                // before composites, unlike the json numbering.
                FileUtility.WriteLine(ExamWriter, exam.Images.Count.ToString());
                FileUtility.WriteLine(ExamWriter, cout_ExamImages.ToString());
                FileUtility.WriteLine(ExamWriter, json1);
                FileUtility.WriteLine(ExamWriter, json2);
                FileUtility.WriteLine(ExamWriter, json5);
                FileUtility.WriteLine(ExamWriter, json3);
                FileUtility.WriteLine(ExamWriter, json4);
                FileUtility.Copy(tmpExamImages, ExamWriter);
                FileUtility.Copy(tmpImages, ExamWriter);
                ExamWriter.Unlock(0L, 1048576L);
                ExamWriter.Close();
                worker.ReportProgress(98);
                // Changing the current directory lets AddFile take the bare file name, so the
                // archive entry carries no folder path; the old directory is restored after the
                // move.
                string curDirectory = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(Environment.GetEnvironmentVariable(StringProtector.__ds("2jPVan0K5BE=")));
                ZipFile ZipFile = new ZipFile();
                ZipFile.AddFile(System.IO.Path.GetFileName(savePath + StringProtector.__ds("wQXke1+B0HY=")));
                ZipFile.Save(savePath);
                worker.ReportProgress(99);
                File.Delete(savePath + StringProtector.__ds("wQXke1+B0HY="));
                // OpenWrite starts at position 0 without truncating, so only the first four bytes
                // of the finished archive are replaced.
                byte[] header = SketchmanStudio.StringUtility.GetBytes(StringProtector.__ds("Y9Zhr+8Evao="));
                var fStreamLogin = File.OpenWrite(savePath);
                fStreamLogin.Lock(0L, fStreamLogin.Length);
                fStreamLogin.Write(header, 0, 4);
                fStreamLogin.Unlock(0L, fStreamLogin.Length);
                fStreamLogin.Close();
                fStreamLogin.Dispose();
                // A failed delete is ignored here, but File.Move then throws because the target
                // still exists, and that error reaches SaveCompleted through the catch below.
                try {
                    if (File.Exists(path)) File.Delete(path);
                } catch (Exception) {
                }
                File.Move(savePath, path);
                Directory.SetCurrentDirectory(curDirectory);
                // Each temp file is truncated to one byte and closed before it is deleted by its
                // rebuilt path.
                tmpImages.SetLength(1L);
                tmpImages.Close();
                tmpExamImages.SetLength(1L);
                tmpExamImages.Close();
                File.Delete(Environment.GetEnvironmentVariable(StringProtector.__ds("2jPVan0K5BE=")) + StringProtector.__ds("xFu33CvvGjA=") + fileName1);
                File.Delete(Environment.GetEnvironmentVariable(StringProtector.__ds("2jPVan0K5BE=")) + StringProtector.__ds("xFu33CvvGjA=") + fileName2);
                app.IsProblem = false;
                worker.ReportProgress((int)SaveProgress.Finish);
            } catch (Exception) {
                app.IsProblem = false;
                worker.ReportProgress((int)SaveProgress.Finish);
                tmpImages.Close();
                tmpExamImages.Close();
                File.Delete(Environment.GetEnvironmentVariable(StringProtector.__ds("2jPVan0K5BE=")) + StringProtector.__ds("xFu33CvvGjA=") + fileName1);
                File.Delete(Environment.GetEnvironmentVariable(StringProtector.__ds("2jPVan0K5BE=")) + StringProtector.__ds("xFu33CvvGjA=") + fileName2);
                throw;
            }
        }


        /// <summary>
        /// Negative codes only show or hide the progress panel. Any other value sets the bar width
        /// as that percentage of the border's width: a 400-pixel border at 95 gives 380.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e) {
            if ((int)SaveProgress.Start == e.ProgressPercentage) {
                DataContext.Instance.ParamsDirectory.tbProgressStatus.Visibility = Visibility.Visible;
                // A new save shows the panel, sets its label and resets the bar to zero width.
                DataContext.Instance.ParamsDirectory.textboxBlok.Content = StringProtector.__ds("yu0pZ4DYg+w=");
                DataContext.Instance.ParamsDirectory.ProgressIndicator.Width = 0;
            } else if ((int)SaveProgress.UnknownError == e.ProgressPercentage) {
                DataContext.Instance.ParamsDirectory.tbProgressStatus.Visibility = Visibility.Hidden;
            } else if ((int)SaveProgress.NoMemory == e.ProgressPercentage) {
                DataContext.Instance.ParamsDirectory.tbProgressStatus.Visibility = Visibility.Hidden;
            } else if ((int)SaveProgress.Finish == e.ProgressPercentage) {
                DataContext.Instance.ParamsDirectory.tbProgressStatus.Visibility = Visibility.Hidden;
            } else
                DataContext.Instance.ParamsDirectory.ProgressIndicator.Width = DataContext.Instance.ParamsDirectory.Border.ActualWidth * e.ProgressPercentage / 100;
        }

        private void SaveCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Cancelled) { return; }
            App app = (App)App.Current;
            // A failed save is shown, and the file list and image hash stay untouched.
            if (e.Error != null) {
                app.IsProblem = false;
                DataContext.Instance.ParamsDirectory.tbProgressStatus.Visibility = Visibility.Hidden;
                System.Windows.MessageBox.Show(e.Error.Message);
                return;
            }
            // Multiplies by ten only while the value is at most 100: 10 becomes 100, 100 becomes
            // 1000, and 1000 stays unchanged.
            if (DataContext.Instance.ExamFileViewModel.Files_Count <= 100) DataContext.Instance.ExamFileViewModel.Files_Count *= 10;
            // The list is cleared before Fillinfiles refills it and SetNumFile renumbers it; the
            // image hash is refreshed only on success, and the directory window closes when
            // DirectoryParameters is set.
            DataContext.Instance.ParamsDirectory.filesListData.listBoxFiles.Items.Clear();
            DataContext.Instance.ParamsDirectory.Fillinfiles();
            DataContext.Instance.ParamsDirectory.SetNumFile();
            app.SetImageHash();
            if (app.DirectoryParameters)
                DataContext.Instance.ParamsDirectory.Close();
        }

    }
}
