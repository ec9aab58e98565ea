/*
 * Edits the rule list of one import category, used as its DataContext, and saves through
 * ImportCategory.SaveRecords after every change, so the cache always follows the UI.
 */
using ExamCreator.ServiceClasses.Import;
using System.Windows;
using System.Windows.Controls;
using static ExamCreator.Controls.ImportEditor.ImportEditorPage;

namespace ExamCreator.Controls.ImportEditor
{
    public partial class ImportEditorView : UserControl
    {
        public ImportEditorView()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Checking and unchecking both save, since the bound rule has already changed.
        /// </summary>
        private void ch_replace_Checked(object sender, RoutedEventArgs e)
        {
            ImportCategory vm = DataContext as ImportCategory;
            vm.SaveRecords ();
        }

        private void ch_replace_Unchecked(object sender, RoutedEventArgs e)
        {
            ImportCategory vm = DataContext as ImportCategory;
            vm.SaveRecords ();
        }
        private void btn_addLevel_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ImportCategory vm = DataContext as ImportCategory;
            // A new row starts disabled and with empty text.
            vm.Records.Add (new ImportRule { IsEnabled = false, RuleText = "" });
            vm.SaveRecords ();
        }

        private void btn_removeLevel_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ImportCategory vm = DataContext as ImportCategory;
            // The button's Tag holds the rule for its row; that rule is removed.
            vm.Records.Remove (button.Tag as ImportRule);
            vm.SaveRecords ();
        }
    }
}
