/*
 * Lists the questions of the exam or question block set as the page's DataContext, and lets the
 * user delete, reorder, renumber, move and sort them through a context menu, double-click and
 * column headers. Each DataContext change makes the nested QuestionsViewModel rebuild its
 * ExamEntry collection, and the inner RootGrid binds to that view model. Edits go straight to the
 * model's Questions collections, found through Instance.SelectedExam.FindParentOf. Afterwards
 * LoadQuestions rebuilds the list from the model. Sorting works only on the ICollectionView over
 * that list, tracked by the two fields at the end of the class.
 */
using ExamCreator.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ExamCreator.DataClass;
using ExamCreator.Properties;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using ExamCreator.ServiceClasses;
using static ExamCreator.DataClass.AppState;
using static ExamCreator.DataClass.Exam;
using static ExamCreator.DataClass.Question2;
using static ExamCreator.DataClass.QuestionBlock;
using ExamCreator.DataClass;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Logica di interazione per QuestionsPage.xaml
    /// </summary>
    public partial class QuestionsPage : UserControl
    {
        /// <summary>
        /// Created once per page and reused. Each load replaces its Questions collection rather
        /// than the view model itself.
        /// </summary>
        private QuestionsViewModel ViewModel { get; set; } = new QuestionsViewModel();
        public QuestionsPage()
        {
            InitializeComponent();
            // Only RootGrid gets the view model, so the page's own DataContext stays the Exam or
            // QuestionBlock that OnDataContextChanged and the menu handlers read.
            RootGrid.DataContext = ViewModel;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each new context, including null, rebuilds the list from scratch.
            ViewModel.LoadQuestions(DataContext);
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Also returns when nothing is selected, so the confirmation is never shown for an
            // empty selection.
            if (DataContext == null || QuestionList.SelectedItems.Count == 0)
                return;

            // The dialog defaults to No. Any answer other than Yes leaves the model untouched.
            if (MessageBoxResult.Yes != MessageBox.Show(Properties.Resources.Text_QuestionDeleteQuestions, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
            {
                return;
            }
            // SelectedItems is copied first and then cleared, because removing entries from the
            // bound collection would change it during the loop.
            List<ExamEntry> items = new List<ExamEntry>();
            foreach (object item in QuestionList.SelectedItems)
            {
                items.Add(item as ExamEntry);
            }
            QuestionList.SelectedItems.Clear();

            foreach (var item in items)
            {
                // The question is removed from the model and its entry from the view model. There
                // is no reload, so the other entries and the current sort stay as they are.
                Instance.RemoveFromParent(item.Source);
                ViewModel.Questions.Remove(item);
            }
        }

        private void QuestionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens only the single SelectedItem, even when several rows are selected.
            if (QuestionList.SelectedItem is ExamEntry item)
            {
                Instance.MainWindow.NavigateTo(item.Source);
            }

        }

        /// <summary>
        /// Depth-first search that returns the first element in pre-order whose Name matches, or
        /// null if none does. ApplyTemplate is called before the children are counted so that
        /// templated parts such as cell TextBlocks exist to be searched.
        /// </summary>
        public static Visual GetvisualChildByName(Visual element, string name)
        {
            if (element == null)
                return null;
            else if ((element is FrameworkElement) && (element as FrameworkElement).Name == name)
                return element;
            Visual childElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                childElement = GetvisualChildByName(visual, name);
                if (childElement != null)
                    break;
            }
            return childElement;

        }

        private void MoveDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;
            List<ExamEntry> items = new List<ExamEntry>();
            foreach (ExamEntry item in QuestionList.SelectedItems)
            {
                items.Add(item);
            }
            // Processing from the bottom of each block lets an item move before its selected
            // neighbour is processed, so adjacent selected items keep their order.
            items = items.OrderByDescending(x => x.Parent?.Questions.IndexOf(x.Source)).ToList();
            foreach (ExamEntry item in items)
            {
                Question2 question = item.Source;
                // The parent is looked up in the model and not taken from the entry. Only
                // questions whose parent is a QuestionBlock can move.
                object o = Instance.SelectedExam.FindParentOf(question).Result;

                if (o is QuestionBlock list)
                {
                    int index = list.Questions.IndexOf(question);
                    // The last question in a block, one not found in it (index -1) and one whose
                    // lower neighbour is selected and stayed stay where they are.
                    if (0 <= index && index < list.Questions.Count - 1 && !items.Exists(x => x.Source == list.Questions[index + 1]))
                    {
                        list.Questions.Remove(question);
                        list.Questions.Insert(index + 1, question);

                        // Called once for every question actually moved.
                        AppState.EnableTestMode();
                    }
                }
            }
            items.Clear();
            // Rebuilding creates new ExamEntry objects, so the previous selection is not kept.
            ViewModel.LoadQuestions(DataContext);

        }

        private void MoveToBottomMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;
            List<ExamEntry> items = new List<ExamEntry>();
            foreach (ExamEntry item in QuestionList.SelectedItems)
            {
                items.Add(item);
            }
            // Each item is appended, so processing from the top of each block keeps their order.
            items = items.OrderBy(x => x.Parent?.Questions.IndexOf(x.Source)).ToList();
            foreach (ExamEntry item in items)
            {
                Question2 question = item.Source;
                object o = Instance.SelectedExam.FindParentOf(question).Result;

                if (o is QuestionBlock list)
                {
                    list.Questions.Remove(question);
                    list.Questions.Add(question);
                    AppState.EnableTestMode();
                }
            }
            items.Clear();
            ViewModel.LoadQuestions(DataContext);

        }

        private void MoveUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;
            List<ExamEntry> items = new List<ExamEntry>();
            foreach (ExamEntry item in QuestionList.SelectedItems)
            {
                items.Add(item);
            }
            // Processing from the top of each block lets an item move before its selected
            // neighbour is processed, so adjacent selected items keep their order.
            items = items.OrderBy(x => x.Parent?.Questions.IndexOf(x.Source)).ToList();
            foreach (ExamEntry item in items)
            {
                Question2 question = item.Source;
                object o = Instance.SelectedExam.FindParentOf(question).Result;

                if (o is QuestionBlock list)
                {
                    int index = list.Questions.IndexOf(question);
                    // The first question in a block, and one whose upper neighbour is selected and
                    // stayed, stay where they are.
                    if (0 < index && index < list.Questions.Count && !items.Exists(x => x.Source == list.Questions[index - 1]))
                    {
                        list.Questions.Remove(question);
                        list.Questions.Insert(index - 1, question);
                        AppState.EnableTestMode();
                    }
                }
            }
            items.Clear();
            ViewModel.LoadQuestions(DataContext);

        }

        private void MoveToTopMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;
            List<ExamEntry> items = new List<ExamEntry>();
            foreach (ExamEntry item in QuestionList.SelectedItems)
            {
                items.Add(item);
            }
            // Each item goes to index 0, so processing from the bottom of each block leaves the
            // first of the selection on top.
            items = items.OrderByDescending(x => x.Parent?.Questions.IndexOf(x.Source)).ToList();
            foreach (ExamEntry item in items)
            {
                Question2 question = item.Source;
                object o = Instance.SelectedExam.FindParentOf(question).Result;

                if (o is QuestionBlock list)
                {
                    list.Questions.Remove(question);
                    list.Questions.Insert(0, question);
                    AppState.EnableTestMode();
                }
            }
            items.Clear();
            ViewModel.LoadQuestions(DataContext);
        }

        private void QuestionList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (DataContext == null)
                return;

            // All seven entries follow one rule: they are enabled only when at least one row is
            // selected.
            if (0 < QuestionList.SelectedItems.Count)
            {
                MoveToTopMenuItem.IsEnabled = true;
                MoveUpMenuItem.IsEnabled = true;
                MoveDownMenuItem.IsEnabled = true;
                MoveToBottomMenuItem.IsEnabled = true;
                RenumberMenuItem.IsEnabled = true;
                DeleteMenuItem.IsEnabled = true;
                MoveToMenuItem.IsEnabled = true;
            }
            else
            {
                MoveToTopMenuItem.IsEnabled = false;
                MoveUpMenuItem.IsEnabled = false;
                MoveDownMenuItem.IsEnabled = false;
                MoveToBottomMenuItem.IsEnabled = false;
                RenumberMenuItem.IsEnabled = false;
                DeleteMenuItem.IsEnabled = false;
                MoveToMenuItem.IsEnabled = false;
            }
            // The "move to" submenu is rebuilt on every opening, so it is cleared first; otherwise
            // its entries would pile up.
            MoveToMenuItem.Items.Clear();

            if (0 < QuestionList.SelectedItems.Count)
            {
                // Only exams that have blocks get a submenu. Each of its items carries its
                // QuestionBlock in Tag for MoveToBlock_Click.
                foreach (Exam contesto in Instance.SelectedExam.Questions)
                {
                    if (0 < contesto.Items.Count)
                    {

                        MenuItem menuContesto = new MenuItem() { Header = contesto.Title, Tag = contesto };
                        foreach (QuestionBlock domanda in contesto.Items)
                        {
                            MenuItem menu = new MenuItem() { Header = domanda.Title, Tag = domanda };
                            menu.Click += MoveToBlock_Click;

                            menuContesto.Items.Add(menu);
                        }
                        MoveToMenuItem.Items.Add(menuContesto);
                    }
                }
            }

        }


        private void RenumberMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // Collects the distinct parents of the selected questions, so each exam or block
                // is renumbered only once.
                List<object> content = new List<object>();
                foreach (ExamEntry item in QuestionList.SelectedItems)
                {
                    object o = Instance.SelectedExam.FindParentOf(item.Source).Result;

                    if (content.Contains(o) == false)
                        content.Add(o);
                }

                foreach (object o in content)
                {
                    // Every question in each collected parent is renamed, selected or not,
                    // counting from 1 per parent. Example: selecting one question of a
                    // three-question block renames all three to "Question 1" through "Question 3".
                    int index = 1;
                    if (o is Exam contesto)
                        foreach (Question2 item in contesto.Questions)
                        {
                            item.Name = "Question " + index++.ToString();
                        }
                    else
                    {
                        if (o is QuestionBlock list)
                            foreach (Question2 item in list.Questions)
                            {
                                item.Name = "Question " + index++.ToString();
                            }
                    }
                }

                ViewModel.LoadQuestions(DataContext);
            }
        }

        private void MoveToBlock_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;
            // The target block comes from the Tag that QuestionList_ContextMenuOpening set on the
            // submenu item.
            object o = (sender as MenuItem).Tag;
            if (o is QuestionBlock list)
            {
                List<ExamEntry> items = new List<ExamEntry>();
                foreach (ExamEntry item in QuestionList.SelectedItems)
                {
                    items.Add(item);
                }
                foreach (ExamEntry item in items)
                {
                    Question2 question = item.Source;
                    object q = Instance.SelectedExam.FindParentOf(question).Result;

                    // Questions whose current parent is not a block are left out. Moved questions
                    // are appended in selection order, and choosing their own block sends them to
                    // its end.
                    if (q is QuestionBlock oldList)
                    {
                        oldList.Questions.Remove(question);
                        list.Questions.Add(question);
                        AppState.EnableTestMode();
                    }
                }
                items.Clear();
                ViewModel.LoadQuestions(DataContext);
            }
        }

        private void GridViewSort_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);
            if (column != null)
            {
                if (!(column.Role == GridViewColumnHeaderRole.Padding))
                {
                    ListSortDirection sortDirection;
                    // A new header starts ascending, and each further click on the same header
                    // flips the direction. Example: Name, Name, Title gives ascending, descending,
                    // ascending.
                    if (lastHeaderClicked != column)
                    {
                        sortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (lastDirection == ListSortDirection.Ascending)
                            sortDirection = ListSortDirection.Descending;
                        else
                            sortDirection = ListSortDirection.Ascending;
                    }
                    // The first generated row container is the template used to find the column's
                    // TextBlock. If it or the TextBlock is missing, the click does nothing.
                    ListViewItem item = QuestionList.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                    // The header Tag must equal the x:Name of the TextBlock in that column's cell
                    // template; the binding path found there, such as "Source.Name" or
                    // "Parent.Title", becomes the sort property.
                    TextBlock tb = GetvisualChildByName(item, column.Tag.ToString()) as TextBlock;
                    if (tb != null)
                    {
                        BindingExpression be = tb.GetBindingExpression(TextBlock.TextProperty);
                        if (be != null)
                        {
                            Binding bindingExpression = be.ParentBinding;
                            if (bindingExpression != null)
                            {
                                string sortBy = bindingExpression?.Path.Path ?? column.Column.Header as string;
                                Sort(sortBy, sortDirection);
                                // The sort state is stored only after a sort is applied, so clicks
                                // that found no binding don't change the next direction.
                                lastDirection = sortDirection;
                                lastHeaderClicked = column;
                            }
                        }
                    }
                }
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            if (!string.IsNullOrEmpty(sortBy))
            {
                // Sorts the default view over the current Questions collection. Because
                // LoadQuestions replaces that collection, a sort does not survive a reload.
                ICollectionView dataView = CollectionViewSource.GetDefaultView(QuestionList.ItemsSource);

                dataView.SortDescriptions.Clear();

                // For this path the old sort is cleared and none is added, so the view goes back
                // to the collection's own order.
                if ("dataQuestion.questionName" != sortBy)
                {
                    SortDescription sd = new SortDescription(sortBy, direction);
                    dataView.SortDescriptions.Add(sd);
                }

                dataView.Refresh();
            }
        }

        private void QuestionList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Reuses the menu handler, which does its own checks for context, selection and
                // confirmation.
                DeleteMenuItem_Click(QuestionList, null);
            }

        }

        public class QuestionsViewModel : ObservableObject
        {
            /// <summary>
            /// Replaced through setProperty on each load instead of being edited, except on a null
            /// context, when it is cleared in place.
            /// </summary>
            public ObservableCollection<ExamEntry> Questions
            {
                get => _questions;
                set
                {
                    setProperty(ref _questions, value); ;
                }
            }

            public void LoadQuestions(object context)
            {
                if (context == null)
                {
                    Questions.Clear();
                }
                else
                {
                    List<ExamEntry> items = new List<ExamEntry>();
                    // An exam with blocks lists the questions of every block in order, each tagged
                    // with its block as Parent. An exam without blocks lists its own Questions
                    // with no parent.
                    if (context is Exam contesto)
                    {
                        if (0 < contesto.Items.Count)
                        {
                            foreach (QuestionBlock item in contesto.Items)
                            {
                                AddEntries(items, item.Questions, item);
                            }
                        }
                        else
                            AddEntries(items, contesto.Questions);

                        Questions = new ObservableCollection<ExamEntry>(items);
                    }
                    else if (context is QuestionBlock list)
                    {
                        AddEntries(items, list.Questions, list);
                    }
                    // A context that is neither an Exam nor a QuestionBlock leaves items empty, so
                    // the list is shown empty.
                    Questions = new ObservableCollection<ExamEntry>(items);
                }
            }

            /// <summary>
            /// The group becomes the entry's Parent. The move handlers read it only to order the
            /// selection.
            /// </summary>
            private void AddEntries(List<ExamEntry> items, ObservableCollection<Question2> domande, QuestionBlock gruppo = null)
            {
                foreach (Question2 item in domande)
                {
                    items.Add(new ExamEntry(item, gruppo));
                }
            }

            ObservableCollection<ExamEntry> _questions = new ObservableCollection<ExamEntry>();

        }


        /// <summary>
        /// Holds the sort state between header clicks. GridViewSort_Click uses it to decide whether
        /// to toggle or to reset to ascending.
        /// </summary>
        private System.Windows.Controls.GridViewColumnHeader lastHeaderClicked = null;
        private ListSortDirection lastDirection = ListSortDirection.Ascending;
    }
}
