/*
 * Builds child views for an Exam held as DataContext and tears them down again when the context
 * changes. Each time the context changes, the old children are unbound and removed before new ones
 * are built. Exam3 items become PassageControl views and QuestionBlock items become
 * QuestionListControl views. After those, each question becomes a QuestionItemControl, so loose
 * questions always come after the items.
 */
using ExamCreator.DataClass;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.Controls.Import_Parts
{
    public partial class ImportPartsPanel : UserControl
    {
        public ImportPartsPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Unbinding runs first, even when the new context is not an Exam, so the panel is left
        /// empty.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            unbind ();
            Exam vm = DataContext as Exam;
            if (vm == null) return;
            LoadItems ();
        }
        private void unbind()
        {
            UnbindItems ();
            ItemsPanel.Children.Clear ();
        }
        public void LoadItems()
        {
            Exam vm = DataContext as Exam;
            if (vm == null) return;

            // Items of other types get no view and are skipped.
            foreach (object item in vm.Items)
            {
                if (item is Exam3)
                {
                    PassageControl im = new PassageControl ( );
                    im.DataContext = item;
                    ItemsPanel.Children.Add (im);
                }
                else if (item is QuestionBlock)
                {
                    QuestionListControl im = new QuestionListControl ( );
                    im.DataContext = item;
                    ItemsPanel.Children.Add (im);
                }
            }
            foreach (Question2 question in vm.Questions)
            {
                QuestionItemControl im = new QuestionItemControl ( );
                im.DataContext = question;
                ItemsPanel.Children.Add (im);
            }
        }
        /// <summary>
        /// Each child's DataContext is cleared before its own unbind runs; children of other types
        /// are left as they are.
        /// </summary>
        public void UnbindItems()
        {
            foreach (object item in ItemsPanel.Children)
            {
                if (item is PassageControl)
                {
                    (item as PassageControl).DataContext = null;
                    (item as PassageControl).unbind ();
                }
                else if (item is QuestionListControl)
                {
                    (item as QuestionListControl).DataContext = null;
                    (item as QuestionListControl).unbind ();
                }
                else if (item is QuestionItemControl)
                {
                    (item as QuestionItemControl).DataContext = null;
                    (item as QuestionItemControl).Unbind ();
                }
            }
        }
    }
}
