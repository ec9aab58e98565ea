/*
 * Opens an exam file on a background worker. The file is copied into the app's temp directory
 * under a generated name, its four-byte header is checked and then overwritten with a ZIP
 * signature, and the copy is unzipped. The opening text of the first extracted file picks which
 * format loader to create. Progress and the Start/Finish markers go to the app state's source
 * indicator through ProgressChanged. The completed handler then runs the chosen loader, shows an
 * error, falls back to a default exam on cancellation, or warns about an old version when no
 * loader was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace ExamCreator
{
    /// <summary>
    /// Background worker
    /// </summary>
    public class ExamFileImporter
    {
        DataClass.ImportData importData = new DataClass.ImportData();
        /// <summary>
        /// These negative values lie outside the 1, 2 and 7 steps that OnDoWork reports, so
        /// OnProgressChanged can tell them apart from real progress.
        /// </summary>
        private enum ProgressMarker
        {
            Start = -100,
            Finish = -200,
        }

        public ExamFileImporter() { }
        /// <summary>
        /// Inicializa el proceso al abrir un archivo
        /// </summary>
        /// <param name="fileName"></param>
        public void OpenFile(string fileName)
        {
            // A new worker is created for each call. ProgressChanged and RunWorkerCompleted are
            // raised through the synchronization context that is current when RunWorkerAsync runs.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += OnDoWork;
            bw.ProgressChanged += OnProgressChanged;
            bw.RunWorkerCompleted += OnRunWorkerCompleted;
            bw.WorkerReportsProgress = bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync(fileName);
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed import keeps the current exam: the error is shown (an out-of-memory error
            // was shown by OnDoWork) and the progress status cleared. A cancelled import falls
            // back to a new default exam with no file name and switches test mode off.
            if (e.Error != null)
            {
                if (!(e.Error is OutOfMemoryException))
                    System.Windows.MessageBox.Show(e.Error.Message, ExamCreator.Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                DataClass.AppState.Instance.SetSource(null, 0);
            }
            else if (e.Cancelled)
            {
                DataClass.AppState.Instance.SelectedExam = ServiceClasses.ExamFactory.CreateDefaultExam();
                DataClass.AppState.Instance.SelectedExam.FileName = "";
                DataClass.AppState.Instance.ReplaceSelection(DataClass.AppState.Instance.SelectedExam);

                // A saved exam is loaded only when the fresh default exam has an empty profile on
                // its API key.
                if (string.IsNullOrEmpty(DataClass.AppState.Instance.SelectedExam.ApiKey.Profile))
                {
                    ServiceClasses.ExamLoader.LoadSavedExam();
                }

                DataClass.AppState.DisableTestMode();

            }
            else
            {
                // A null result means no known version marker was found, or the header check
                // stopped the worker early, so the old-version warning is shown.
                if (e.Result != null)
                {
                    (e.Result as DataClass.File_Formats.ExamContext).Window = DataClass.AppState.Instance.MainWindow;

                    // These type checks are separate ifs, not else-ifs. Each of the five loader
                    // classes that OnDoWork can create has its own check, which starts that loader
                    // after the main window has been attached.
                    if (e.Result is DataClass.File_Formats.V11.ExamFileLoader)
                        (e.Result as DataClass.File_Formats.V11.ExamFileLoader).StartLoad();

                    if (e.Result is DataClass.File_Formats.V10.ExamFileImporter)
                        (e.Result as DataClass.File_Formats.V10.ExamFileImporter).StartImport();

                    if (e.Result is DataClass.File_Formats.V8.ExamImporter)
                        (e.Result as DataClass.File_Formats.V8.ExamImporter).StartImport();

                    if (e.Result is DataClass.File_Formats.V7.ExamFileImporter)
                        (e.Result as DataClass.File_Formats.V7.ExamFileImporter).StartImport();

                    if (e.Result is DataClass.File_Formats.V6.ExamFileImporter)
                        (e.Result as DataClass.File_Formats.V6.ExamFileImporter).StartImport();

                }
                else
                {
                    ServiceClasses.UiHelper.ShowOldVersionWarning();
                }


            }

        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Start sets the indicator to a fixed status text with value 0, and Finish clears it.
            // Any other value, such as 1, 2 or 7 from OnDoWork, is shown as the current progress.
            if ((int)ProgressMarker.Start == e.ProgressPercentage)
            {
                DataClass.AppState.Instance.SetSource(ServiceClasses.TextUtilities.DecryptText("p1vVXPOiQLio+uRdNchduw=="), 0);
            }
            else if ((int)ProgressMarker.Finish == e.ProgressPercentage)
            {
                DataClass.AppState.Instance.SetSource(null, 0);//Proceso terminado...
            }
            else
                DataClass.AppState.Instance.SetSource(e.ProgressPercentage);//Progreso actual...
        }

        /// <summary>
        /// Runs on the worker thread. Any exception is logged and passed on to the completed
        /// handler. An out-of-memory error also gets a message and the Finish marker here.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                //inicializar todo
                String pStrUnpackagedFile = e.Argument as string;

                // Reported first, so the status text shows while the file is being prepared.
                worker.ReportProgress((int)ProgressMarker.Start);//inicia
                if (!File.Exists(pStrUnpackagedFile))
                    worker.CancelAsync();

                worker.ReportProgress(1);

                //Inicializacion de variables locales a esta funcion:
                String lStrAplicationStartPath = Directory.GetCurrentDirectory();
                // The temp copy's name combines the temp directory, fixed text pieces, a number
                // from the current time and the upper-case MD5 hex of the source file name, so it
                // varies with both time and source name. The start directory captured just above
                // is later passed to the loaders as FileExtension.
                String lStrPackagedFile = ServiceClasses.AppPaths.TempDirectory + ServiceClasses.TextUtilities.DecryptText(@"Ev9GQhFAURR1q/h6r9ekDA==") + ServiceClasses.ImageUtility.DateToLong(System.DateTime.Now).ToString() + ServiceClasses.TextUtilities.DecryptText(@"BHe4MJrPrexqhYq8xzts2A==") + ServiceClasses.ImageUtility.ComputeMd5Hex(System.IO.Path.GetFileName(pStrUnpackagedFile)).ToUpper() + ServiceClasses.TextUtilities.DecryptText(@"XcX/rYBrF9vwTfkGoYCzFw==");

                #region Copiar el archivo
                // File.Copy without overwrite throws if the target exists, which is why any
                // leftover copy is deleted first. A failed delete or copy is swallowed here.
                try
                {
                    System.IO.File.Delete(lStrPackagedFile);
                    System.IO.File.Copy(pStrUnpackagedFile, lStrPackagedFile);
                }
                catch (Exception) { }

                #endregion

                // Changes the process-wide current directory, and it stays there after this method
                // returns. The unzip below extracts into this directory, and the extracted file is
                // opened by the name that UnzipFile returns.
                Directory.SetCurrentDirectory(ServiceClasses.AppPaths.TempDirectory);//Mover el directorio a temp del programa

                worker.ReportProgress(2);

                FileInfo lFileInfo = new FileInfo(lStrPackagedFile);

                // Clears read-only on the copy so its first bytes can be overwritten and the copy
                // deleted later.
                lFileInfo.Attributes &= ~FileAttributes.ReadOnly;

                #region confirmar el encabezado del archivo
                // Only the first four bytes are read, and their UTF-8 text is compared against
                // four known header strings.
                byte[] lBytesStartArray = ServiceClasses.FileHelper.ReadFileBytes(lStrPackagedFile, 0, 4);

                String lStrHexString = ServiceClasses.ImageUtility.BytesToUtf8(lBytesStartArray);

                // A header matching none of the four strings goes straight on to unzipping. A
                // match is accepted only if its first byte is 0x51, or if it is 0x45 followed by
                // three digits that evaluate to 1 or 2.
                if (!((String.Equals(ServiceClasses.TextUtilities.DecryptText(@"0J04Ynfwcb3snIzSRzXrAw=="), lStrHexString) ||
                    String.Equals(ServiceClasses.TextUtilities.DecryptText(@"f8hnyHfJLuQWTx7kPgPN1w=="), lStrHexString) ||
                    String.Equals(ServiceClasses.TextUtilities.DecryptText(@"is0IC9WAFq4nWwdH4sqXgw=="), lStrHexString)) ||
                        String.Equals(ServiceClasses.TextUtilities.DecryptText(@"HRQIg/3sEqb/WSiw3CqW4g=="), lStrHexString)))
                {
                    if (0x51 != lBytesStartArray[0] && 0x45 != lBytesStartArray[0])
                    {
                        worker.ReportProgress((int)ProgressMarker.Finish);
                        return;
                    }
                    else if (0x45 == lBytesStartArray[0])
                    {
                        // Reads bytes 1 to 3 as ASCII decimal digits. For example, 0x30 0x30 0x32
                        // gives 0*100 + 0*10 + 2 = 2, which passes, while 0x30 0x31 0x30 gives 10,
                        // which stops the import.
                        int lIntNumDelivery = (100 * (lBytesStartArray[1] - 0x30)) + (10 * (lBytesStartArray[2] - 0x30)) + (lBytesStartArray[3] - 0x30);
                        if (1 != lIntNumDelivery && 2 != lIntNumDelivery)
                        {
                            worker.ReportProgress((int)ProgressMarker.Finish);
                            return;
                        }
                    }
                }
                #endregion

                // Overwrites the four header bytes with the ZIP local file header signature, so
                // the copy can be unzipped as an ordinary archive.
                ServiceClasses.FileHelper.WriteFileBytesAt(lStrPackagedFile, 0, new byte[] { 0x50, 0x4B, 0x03, 0x04 });//reemplazar el inicio con header de zip

                // Removes any file named after the temp copy plus a fixed suffix before unzipping.
                ServiceClasses.FileSystemHelper.DeleteFile(lStrPackagedFile + ServiceClasses.TextUtilities.DecryptText(@"DMw+y7hHs4udZK5+0y38KQ=="));
                String lStrExerciseFileName = string.Empty;
                try
                {
                    // An unzip failure, or an empty list (First throws on it), shows the
                    // corrupt-file message and sets Cancel, so the completed handler falls back to
                    // a default exam.
                    List<String> lListOfFiles = ServiceClasses.ZipHelper.UnzipFile(lStrPackagedFile, Directory.GetCurrentDirectory());//Descomprimir el archivo
                    lStrExerciseFileName = lListOfFiles.First();
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show(ExamCreator.Properties.Resources.Text_ErrorFileIsCorrupt, ExamCreator.Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                    return;
                }

                // The temp copy is deleted only after a successful unzip; when the unzip fails,
                // the copy stays in the temp directory.
                System.IO.File.Delete(lStrPackagedFile);
                worker.ReportProgress(7);

                using (FileStream fs = new FileStream(lStrExerciseFileName, FileMode.Open, FileAccess.Read))
                {
                    // The extracted file is locked only while ReadText(fs, 12) reads its opening
                    // text, and that text alone decides the format.
                    fs.Lock(0, fs.Length);
                    String linesFeed = ServiceClasses.FileHelper.ReadText(fs, 12);
                    fs.Unlock(0, fs.Length);
                    // Markers are checked in the order V6, V7, V8, V10, V11, and the first one
                    // found wins. If none is found, Result stays null. Each loader gets the
                    // extracted file name, the original path and the start directory.
                    if (-1 != linesFeed.IndexOf(ServiceClasses.TextUtilities.DecryptText(@"jD/TjhWNI2qtbss65JzCHQ==")))
                    {
                        var _newVersion = new DataClass.File_Formats.V6.ExamFileImporter() { FileTitle = lStrExerciseFileName, FilePath = pStrUnpackagedFile, FileExtension = lStrAplicationStartPath };
                        e.Result = _newVersion;
                    }
                    else if (-1 != linesFeed.IndexOf(ServiceClasses.TextUtilities.DecryptText(@"gFE6It0yBvPxyq1gVoWgZg==")))
                    {
                        var _newVersion = new DataClass.File_Formats.V7.ExamFileImporter() { FileTitle = lStrExerciseFileName, FilePath = pStrUnpackagedFile, FileExtension = lStrAplicationStartPath };
                        e.Result = _newVersion;
                    }
                    else if (-1 != linesFeed.IndexOf(ServiceClasses.TextUtilities.DecryptText(@"u5hSzXNhsYMDXFz76iTbsw==")))
                    {
                        var _newVersion = new DataClass.File_Formats.V8.ExamImporter() { FileTitle = lStrExerciseFileName, FilePath = pStrUnpackagedFile, FileExtension = lStrAplicationStartPath };
                        e.Result = _newVersion;
                    }
                    else if (-1 != linesFeed.IndexOf(ServiceClasses.TextUtilities.DecryptText(@"1OFSqYalZItHcM/J/DiKXQ==")))
                    {
                        var _newVersion = new DataClass.File_Formats.V10.ExamFileImporter() { FileTitle = lStrExerciseFileName, FilePath = pStrUnpackagedFile, FileExtension = lStrAplicationStartPath };
                        e.Result = _newVersion;
                    }
                    else if (-1 != linesFeed.IndexOf(ServiceClasses.TextUtilities.DecryptText(@"FCuzH6/i8OIEdm8ywfTS1A==")))
                    {
                        var _newVersion = new DataClass.File_Formats.V11.ExamFileLoader() { FileTitle = lStrExerciseFileName, FilePath = pStrUnpackagedFile, FileExtension = lStrAplicationStartPath };
                        e.Result = _newVersion;
                    }
                }

            }
            catch (Exception ex)
            {
                ServiceClasses.RichTextHelper.LogException(ex);
                // The out-of-memory message is shown here and Finish clears the status, because
                // the completed handler skips its own message box for this case.
                if (ex is OutOfMemoryException)
                {
                    System.Windows.MessageBox.Show(ExamCreator.Properties.Resources.Message_NoMemory, ExamCreator.Properties.Resources.AppName, MessageBoxButton.OK);
                    var bw = sender as BackgroundWorker;
                    bw.ReportProgress((int)ProgressMarker.Finish);
                }
                // Rethrowing makes the exception the completed handler's e.Error, after it has
                // been logged.
                throw;
            }
        }

        /// <summary>
        /// Agrega el ejercicio
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveFile(string fileName)
        {
            // Always exports through the V11 exporter, whatever format the exam was opened from.
            DataClass.File_Formats.V11.ExamFileExporter _newVersion = new DataClass.File_Formats.V11.ExamFileExporter();
            _newVersion.StartExport(fileName);//agregar el archivo
        }

        /// <summary>
        /// Saves the exam just opened from the command line under the new file name it was given;
        /// as with the Save button, nothing is written without a licence.
        /// </summary>
        public void PassLicenseRefreshTarget(string fileName)
        {
            // When the licence check fails, the chained assignment sets both AutoSave and isDirty
            // to false, so the exam is no longer marked as having unsaved changes.
            if (DataClass.AppState.Instance.RefreshLicenseStatus())
                SaveFile(fileName);
            else
                DataClass.AppState.Instance.AutoSave = DataClass.AppState.Instance.isDirty = false;
        }
    }
}
