/*
 * Backs the import rule editor with eight fixed categories, each keyed by a string and holding an
 * editable copy of its rules taken from ImportCache. The page binds the category set as its
 * DataContext. Edits stay in a category's Records collection until SaveRecords writes them back
 * through the cache under the same key.
 */
using ExamCreator.ServiceClasses;
using ExamCreator.ServiceClasses.Import;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.Controls.ImportEditor
{
    public partial class ImportEditorPage : UserControl
    {
        public ImportCategories CategoryList { get; set; } = new ImportCategories ();

        public ImportEditorPage()
        {
            InitializeComponent ();
            // The whole category set is the page's binding source.
            DataContext = CategoryList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public class ImportCategory : ObservableObject
        {
            private string _displayName = "";
            public string DisplayName
            {
                get => _displayName;
                set => setProperty (ref _displayName, value);
            }
            public string Key = "";
            private ObservableCollection<ImportRule> _records = new ObservableCollection<ImportRule> ();
            public ObservableCollection<ImportRule> Records
            {
                get => _records;
                set => setProperty (ref _records, value);
            }

            /// <summary>
            /// SaveRule receives only the key, so the new rules reach it through the list
            /// GetRecords returns. That list is cleared and refilled in place from Records, keeping
            /// the UI order.
            /// </summary>
            public void SaveRecords()
            {
                List<ImportRule> temp = ImportCache.Instance.GetRecords (this.Key);
                temp.Clear ();
                foreach (ImportRule item in Records)
                    temp.Add (item);
                ImportCache.Instance.SaveRule (this.Key);
            }
        }

        public class ImportCategories : ObservableObject
        {
            private ObservableCollection<ImportCategory> _categories = new ObservableCollection<ImportCategory> ();
            public ObservableCollection<ImportCategory> Categories
            {
                get => _categories;
                set => setProperty (ref _categories, value);
            }

            /// <summary>
            /// The order of these calls sets the order the categories appear in.
            /// </summary>
            public ImportCategories()
            {
                Categories.Add (CreateCategory ("exams", "Exams"));
                Categories.Add (CreateCategory ("testlets", "Testlets"));
                Categories.Add (CreateCategory ("qset", "Question Set"));
                Categories.Add (CreateCategory ("questions", "Questions"));
                Categories.Add (CreateCategory ("answers", "Answers"));
                Categories.Add (CreateCategory ("sections", "Sections"));
                Categories.Add (CreateCategory ("correct-answers", "Correct Answer"));
                Categories.Add (CreateCategory ("explanations", "Explanations"));
            }

            /// <summary>
            /// Records starts as a new collection copied from the cached list, so adding or
            /// removing rows in the UI does not touch the cached list until SaveRecords runs.
            /// </summary>
            private static ImportCategory CreateCategory(string key, string displayName)
            {
                return new ImportCategory
                {
                    Key = key,
                    DisplayName = displayName,
                    Records = new ObservableCollection<ImportRule> (ImportCache.Instance.GetRecords (key))
                };
            }
        }
    }
}
