/*
 * Process-wide singleton that holds the editor's shared UI state: the selected exam and item, the
 * busy, license and test-mode flags, the search filter and the save state. Bindable properties go
 * through setProperty from ObservableObject, so bound views see each change, and every
 * SelectedItem assignment also raises ContentChanged. Setting SelectedExam replaces SelectedExams
 * with a new collection that holds only that exam. The license is checked on a background task,
 * which deactivates it and refreshes IsLicensed only when the check reports false.
 */
using ExamCreator.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using ExamCreator.ServiceClasses;
using ExamCreator.Controls;
using System.Security.Cryptography;

namespace ExamCreator.DataClass
{
    public class AppState : ObservableObject
    {
        /// <summary>
        /// Raised with null event args after every SelectedItem assignment, including the transient
        /// null assignments made by RefreshSelection and ReplaceSelection.
        /// </summary>
        public event EventHandler ContentChanged;
        public MainWindow MainWindow { get; set; }

        private static AppState _instance;

        public KeyPair Profile { get; set; }

        public Exam2 SelectedExam
        {
            get { return _selectedExam; }
            // Each assignment swaps in a new collection rather than clearing the old one, so views
            // bound to SelectedExams receive a replacement; a null exam leaves the new collection
            // empty.
            set
            {
                this.setProperty<Exam2>(ref _selectedExam, value, "SelectedExam");
                SelectedExams = new ObservableCollection<Exam2> { };
                if (SelectedExam != null)
                {
                    SelectedExams.Add(value);
                }
            }
        }

        private Exam2 _selectedExam = null;
        public ObservableCollection<Exam2> SelectedExams
        {
            get { return _selectedExams; }
            set => this.setProperty<ObservableCollection<Exam2>>(ref _selectedExams, value, "SelectedExams");
        }

        private ObservableCollection<Exam2> _selectedExams = new ObservableCollection<Exam2> { };
        private object _selectedItem = null;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                this.setProperty<object>(ref _selectedItem, value, "SelectedItem");
                ContentChanged?.Invoke(this, null);
            }
        }

        public double PreviewWidth { get; set; } = 300;
        /// <summary>
        /// Decrypted through TextUtilities.DecryptText when the object is constructed, which for
        /// the shared instance happens on the first read of Instance.
        /// </summary>
        public string ProtectedValue = TextUtilities.DecryptText("M7Gg/FVTEfxkCZlqbjGlmfTNCjxf6gIO4K22GWIbktg=");

        /// <summary>
        /// Created lazily on the first read; every later read, and GetInstance, returns that same
        /// object.
        /// </summary>
        public static AppState Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppState();
                }
                return _instance;
            }
        }

        public static AppState GetInstance()
        {
            return Instance;
        }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                this.setProperty<bool>(ref _isBusy, value, "IsBusy");
            }
        }
        public string StatusText = "";
        public string SearchText = "";

        private bool _isLicensed = false;
        public bool IsLicensed
        {
            get { return _isLicensed; }
            set => this.setProperty<bool>(ref _isLicensed, value, "IsLicensed");
        }

        private ExamControl _activeControl = null;
        public ExamControl ActiveControl
        {
            get { return _activeControl; }
            set => this.setProperty<ExamControl>(ref _activeControl, value, "ActiveControl");
        }

        public bool ShowHints = false;
        public bool AutoSave = false;
        private bool _isTestMode = false;
        public bool IsTestMode
        {
            get { return _isTestMode; }
            set => this.setProperty<bool>(ref _isTestMode, value, "IsTestMode");
        }

        /// <summary>
        /// Despite its name it returns void at once; the check runs on a thread-pool task that
        /// blocks on CheckStatusAsync().Result, and only a false result deactivates the license and
        /// refreshes IsLicensed. Any exception, including one wrapped by Result, is swallowed and
        /// the license state is left as it was.
        /// </summary>
        public void VerifyLicenseAsync()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    if (LicenseManager.GetInstance().CheckStatusAsync().Result == false)
                    {
                        LicenseManager.GetInstance().Deactivate();
                        AppState.Instance.RefreshLicenseStatus();
                    }
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Copies LicenseManager's activation flag into the bindable IsLicensed, so bound views
        /// update, and returns the new value.
        /// </summary>
        public bool RefreshLicenseStatus()
        {
            IsLicensed = LicenseManager.GetInstance().IsActivated;
            return IsLicensed;
        }

        /// <summary>
        /// Blocks on FindParentOfItem's task, then removes the item from the parent's Questions
        /// when that parent is an Exam or a QuestionBlock; any other parent leaves the item in
        /// place. SelectedExam must be non-null.
        /// </summary>
        internal void RemoveFromParent(
            Question2 item)
        {
            var parent = AppState.Instance.SelectedExam.FindParentOfItem(item).Result;
            if (parent is Exam exam)
            {
                exam.Questions.Remove(item);
            }
            else if (parent is QuestionBlock block)
            {
                block.Questions.Remove(item);
            }
        }

        /// <summary>
        /// Both overloads write into the shared Filter; the level-only form leaves the existing
        /// keyword, and therefore HasKeyword, unchanged.
        /// </summary>
        public void SetSource(string keyword, int level)
        {
            Filter.Keyword = keyword;
            Filter.Level = level;
        }
        public void SetSource(int level)
        {
            Filter.Level = level;
        }

        public SearchFilter Filter { get; set; } = new SearchFilter();

        internal static void EnableTestMode()
        {
            Instance.IsTestMode = true;
        }
        internal static void DisableTestMode()
        {
            Instance.IsTestMode = false;
        }

        /// <summary>
        /// Goes through null and back, so each step assigns a different value and bound views
        /// re-read the same selection; ContentChanged fires twice.
        /// </summary>
        internal void RefreshSelection()
        {
            var x = SelectedItem;
            SelectedItem = null;
            SelectedItem = x;
        }
        /// <summary>
        /// Reselecting the current object first clears it to null, so listeners react as they would
        /// to a new selection; a different object is assigned directly and raises one
        /// ContentChanged.
        /// </summary>
        internal void ReplaceSelection(object selection)
        {
            if (SelectedItem == selection)
            {
                //清空
                SelectedItem = null;
            }
            SelectedItem = selection;
        }

        /// <summary>
        /// The unsaved-change flag and the current file name are plain fields, so changing them
        /// raises no change notification.
        /// </summary>
        internal bool isDirty = false;
        internal string currentFileName = "";
    }
}
