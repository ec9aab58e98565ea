/*
 * Handles the context menu of a tree that shows an exam's structure, and adds an attached property
 * that keeps a TreeView's selection in step with a bindable value. A right-click first selects the
 * tree item under the pointer. Each add handler reads the DataContext as Exam3, asks ExamFactory
 * to add a question of a fixed QuestionKind and then calls AppState.EnableTestMode; if the context
 * is not an Exam3, nothing happens. Other handlers import questions from the clipboard, or delete
 * the Exam3 from its parent exam after asking the user to confirm. Setting the attached value
 * searches the generated containers for the matching item, and selection changes made in the
 * TreeView are written back to that value.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace ExamCreator.Controls.Document_Tree
{
    /// <summary>
    /// Interaction logic for DocumentTreeControl.xaml
    /// </summary>
    public partial class DocumentTreeControl : UserControl
    {
        public DocumentTreeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selecting the item before the menu opens means the selection, and anything bound to it,
        /// shows the item that was right-clicked; when FindTreeItem finds no item, the selection is
        /// left unchanged.
        /// </summary>
        private void UserControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            TreeViewItem item = RichTextHelper.FindTreeItem(obj);

            if (null != item)
            {
                item.IsSelected = true;
            }
        }

        private void MenuItem_Opened(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Adds a Heading-kind question; the add handlers below follow the same steps, each with a
        /// different QuestionKind.
        /// </summary>
        private void MenuItem_Actual_Question_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                ExamFactory.AddQuestion(selectedObject, QuestionKind.Heading);

                // This is reached only when the data context is an Exam3, so a handler that does
                // nothing also skips this call.
                AppState.EnableTestMode();
            }
        }

        private void MenuItem_Form_Data_Source_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                ExamFactory.AddQuestion(selectedObject, QuestionKind.Paragraph2);

                AppState.EnableTestMode();
            }
        }

        private void MenuItem_Form_Source_Data_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                ExamFactory.AddQuestion(selectedObject, QuestionKind.Table2);

                AppState.EnableTestMode();
            }
        }

        private void MenuItem_ClosedAnswer_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                ExamFactory.AddQuestion(selectedObject, QuestionKind.Image2);

                AppState.EnableTestMode();
            }
        }

        private void MenuItem_ReviewQuestion_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                ExamFactory.AddQuestion(selectedObject, QuestionKind.Note);

                AppState.EnableTestMode();
            }
        }

        private void MenuItem_ControlQuestion_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                ExamFactory.AddQuestion(selectedObject, QuestionKind.Footer);

                AppState.EnableTestMode();
            }
        }

        private void MenuItem_Import_Questions_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                try
                {
                    // A null or empty result counts as nothing to import. If an Add throws partway
                    // through, the questions already added stay, and the exception is logged
                    // instead of being passed on.
                    List<Question2> importedQuestions = RichTextHelper.PasteItemsFromClipboard(selectedObject);

                    if ((null != importedQuestions) && (0 < importedQuestions.Count))
                    {
                        foreach (Question2 question in importedQuestions)
                        {
                            selectedObject.Questions.Add(question);

                            AppState.EnableTestMode();
                        }
                    }
                }
                catch (Exception exception)
                {
                    RichTextHelper.LogException(exception);
                }
            }
        }

        private void MenuItem_Delete_Testlet_Click(object sender, RoutedEventArgs e)
        {
            Exam3 selectedObject = this.DataContext as Exam3;

            if (null != selectedObject)
            {
                // No is the default button, so pressing Enter cancels the deletion.
                if (MessageBoxResult.Yes == MessageBox.Show(ExamCreator.Properties.Resources.Text_QuestionDeleteTestlet, ExamCreator.Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    // The parent Exam is looked up inside AppState's selected exam; if no parent
                    // is found, nothing is removed.
                    Exam testletParent = AppState.Instance.SelectedExam.FindQuestionOf(selectedObject).Result;

                    if (null != testletParent)
                    {
                        ExamFactory.RemoveTextBlock(testletParent, selectedObject);

                        AppState.EnableTestMode();
                    }
                }
            }
        }
    }

    public static class TreeViewSelectionBehavior
    {
        /// <summary>
        /// Attached property with a null default; every change runs OnSelectedItemChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(TreeViewSelectionBehavior),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemChanged)));

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TreeView treeViewItem = sender as TreeView;

            if (null == treeViewItem) return;

            // The handler is static, so removing it and then adding it keeps exactly one
            // subscription per TreeView, however many times the value changes.
            treeViewItem.SelectedItemChanged -= TreeView_SelectedItemChanged;
            treeViewItem.SelectedItemChanged += TreeView_SelectedItemChanged;

            // A null value does not clear the current selection in the tree.
            if (null != e.NewValue)
            {
                SelectItem(treeViewItem, e.NewValue);
            }
        }

        static void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Writing the TreeView's new selection back starts OnSelectedItemChanged again, which
            // calls SelectItem for an item that is already selected.
            SetSelectedItem(sender as DependencyObject, e.NewValue);
        }

        /// <summary>
        /// Depth-first search that matches containers by DataContext. For example, if the item is
        /// the second child of the first top-level item, it goes TreeView, then container 0, then
        /// container 1 under it, and that container's IsSelected is set. A match on the root
        /// TreeView itself sets nothing, because the cast to TreeViewItem gives null.
        /// </summary>
        private static void SelectItem(ItemsControl container, object item)
        {
            if (null == container) return;

            if (container.DataContext == item)
            {
                (container as TreeViewItem)?.SetValue(TreeViewItem.IsSelectedProperty, true);
            }
            else
            {
                // The templates are applied so that child containers can be generated.
                // ContainerFromIndex returns null for items that have no container yet, and
                // SelectItem returns at once for null, so those branches are not searched.
                container.ApplyTemplate();
                var itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                itemsPresenter?.ApplyTemplate();

                for (var i = 0; i < container.Items.Count; i++)
                {
                    TreeViewItem subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                    SelectItem(subContainer, item);
                }
            }
        }
    }
}
