/*
 * Runs a modal import that converts a source file to RTF on a background worker, then closes
 * itself with a dialog result. When the window loads, ImportMethod chooses either the HTML parser
 * or the PDF text parser. The worker creates that parser, routes its progress events into the
 * bound view model, waits for the conversion and hands back the string. The completion handler
 * stores that string in rtfResult and sets DialogResult to true, or to false if the conversion
 * threw. Cancel sets the active parser's IsCancelled flag. Callers must set SourceFile and
 * ImportMethod before the window loads, because Window_Loaded reads them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Controls;
using ExamCreator.ServiceClasses;
using ExamCreator.ServiceClasses.PDF_Parsers;
using ExamCreator.Windows;
using HtmlAgilityPack;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Size = System.Windows.Size;


namespace ExamCreator.Windows
{
    /// <summary>
    /// Interaktionslogik für DocumentImportWindow.xaml
    /// </summary>
    public partial class DocumentImportWindow : Window
    {
        /// <summary>
        /// Holds the state that the window's bindings read. rtfResult is a plain field, not a
        /// notifying property, and holds the converted text once the dialog has closed with true.
        /// </summary>
        public class ImportViewModel : ObservableObject
        {
            private String sourceFile = "";
            public String SourceFile { get { return sourceFile; } set { setProperty(ref sourceFile, value); } }

            private int progressValue = 0;
            public int Progress { get { return progressValue; } set { setProperty(ref progressValue, value); } }

            private bool _isCancelEnabled = true;
            public bool IsCancelEnabled { get { return _isCancelEnabled; } set { setProperty(ref _isCancelEnabled, value); } }

            private string _cancelButtonText = Properties.Resources.ButtonCancel;
            public string CancelButtonText { get { return _cancelButtonText; } set { setProperty(ref _cancelButtonText, value); } }

            public String rtfResult = "";
        }

        public ImportViewModel ViewModel { get; set; } = new ImportViewModel();

        public enum ImportMethods
        {
            HTML, XPS
        }

        /// <summary>
        /// Read once in Window_Loaded. Any value other than HTML takes the PDF path, so XPS uses
        /// PdfTextParser.
        /// </summary>
        public ImportMethods ImportMethod = ImportMethods.HTML;

        public DocumentImportWindow()
        {
            InitializeComponent();

            this.DataContext = ViewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Progress = 0;

            if (ImportMethod == ImportMethods.HTML)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork_Html;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted_Html;
                worker.RunWorkerAsync();
            }
            else
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork_Pdf;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted_Pdf;
                worker.RunWorkerAsync();
            }
        }

        private PdfTextParser pdfParser = null;

        private void worker_DoWork_Pdf(object sender, DoWorkEventArgs e)
        {
            try
            {
                pdfParser = new PdfTextParser();
                pdfParser.OnProgressChanged += Parser_ProgressChanged;
                // Waiting on .Result does not freeze the UI, because DoWork runs on a worker
                // thread. A faulted task throws an AggregateException here, and the catch below
                // turns it into a null result.
                var result = pdfParser.ConvertPdfToRtfAsync(ViewModel.SourceFile).Result;
                pdfParser.OnProgressChanged -= Parser_ProgressChanged;

                e.Result = result;
            }
            catch
            {
                // Any exception becomes null, and the completion handler maps null to DialogResult
                // false.
                e.Result = null;
            }
        }

        private void worker_RunWorkerCompleted_Pdf(object sender, RunWorkerCompletedEventArgs e)
        {
            // Setting DialogResult closes the modal window. A non-null result that is not a string
            // still counts as success, but the as cast stores null in rtfResult.
            if (e.Result != null)
            {
                ViewModel.rtfResult = e.Result as String;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }
        private HtmlParser htmlParser = null;

        private void worker_DoWork_Html(object sender, DoWorkEventArgs e)
        {
            try
            {
                htmlParser = new HtmlParser();
                htmlParser.OnProgressChanged += Parser_ProgressChanged;
                var result = htmlParser.ConvertAsync(ViewModel.SourceFile).Result;
                htmlParser.OnProgressChanged -= Parser_ProgressChanged;

                e.Result = result;
            }
            catch
            {
                e.Result = null;
            }
        }

        private void worker_RunWorkerCompleted_Html(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                ViewModel.rtfResult = e.Result as String;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Both parsers use this handler. It runs on whatever thread the parser raises the event on
        /// and writes straight to the bound Progress.
        /// </summary>
        private void Parser_ProgressChanged(object sender, int e)
        {
            ViewModel.Progress = e;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Each window creates only one parser, so at most one of these is non-null. If Cancel
            // is pressed before DoWork assigns the parser, no flag is set, but the button is still
            // disabled.
            if (htmlParser != null) htmlParser.IsCancelled = true;
            else if (pdfParser != null) pdfParser.IsCancelled = true;

            ViewModel.IsCancelEnabled = false;
            ViewModel.CancelButtonText = Properties.Resources.Button_Canceling;
        }
    }
}
