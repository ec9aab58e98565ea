/*
 * Runs an exam import in a progress window and mirrors the importer's progress on screen. When the
 * window loads, it subscribes to the importer's progress and completion events and then starts
 * parsing the given document into the given exam. It unsubscribes when the window unloads. Each
 * progress report fills the bar and four labels from a ScoreSummary, and the completion report
 * closes the window.
 */
using System;
using System.Windows;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System.Windows.Controls;
using ExamCreator.Properties;
using ExamCreator.ServiceClasses.Import;
using System.Windows.Documents;

namespace ExamCreator.Windows {
    /// <summary>
    /// Interaction logic for ImportProgressWindow2.xaml
    /// </summary>
    public partial class ImportProgressWindow2 : Window
    {
        /// <summary>
        /// There is one importer per window, and the load and unload handlers attach and detach the
        /// same instance.
        /// </summary>
        ExamImporter importer = new ExamImporter();
        
        public ImportProgressWindow2(Exam2 Exam, FlowDocument Document) {
            this.InitializeComponent();

            this.Exam = Exam;
            this.Document = Document;
        }

        public Exam2 Exam { get; set; }
        
        public FlowDocument Document { get; set; }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached before StartImport so that any events raised during
            // parsing reach this window.
            importer.OnImportProgressChnaged += ExamImporter_OnImportProgressChnaged;
            importer.OnImportProgressCompleted += ExamImporter_OnImportProgressCompleted;
            StartImport();
        }
        
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            importer.OnImportProgressChnaged -= ExamImporter_OnImportProgressChnaged;
            importer.OnImportProgressCompleted -= ExamImporter_OnImportProgressCompleted;
        }

        private void StartImport() {
            try {
                importer.parseFlowDocument(
                    this.Exam,
                    this.Document,
                    this.ImportProgressBar);
            } catch (Exception ex) {
                // A failed import is logged and then reported in a message box captioned with the
                // application name.
                RichTextHelper.LogException(ex);
                MessageBox.Show(ex.Message, ExamCreator.Properties.Resources.AppName);
            }
        }

        private void ExamImporter_OnImportProgressCompleted(object sender, ScoreSummary e) {
            this.Close();
        }

        private void ExamImporter_OnImportProgressChnaged(object sender, ScoreSummary e) {
            ScoreSummary h = e;
            this.ImportProgressBar.Value = h.TimeSpent;

            // A negative TimeSpent, such as -1, switches the bar to indeterminate mode, while zero
            // or more shows the value as given.
            if (0 > h.TimeSpent)
                this.ImportProgressBar.IsIndeterminate = true;
            else
                this.ImportProgressBar.IsIndeterminate = false;

            // The labels show TotalQuestions, CorrectCount, WrongCount and FlaggedCount in that
            // order.
            this.ProcessedLabel.Content = h.TotalQuestions.ToString();
            this.SkippedLabel.Content = h.CorrectCount.ToString();
            this.FailedLabel.Content = h.WrongCount.ToString();
            this.CurrentItemLabel.Content = h.FlaggedCount.ToString();
        }
    }
}
