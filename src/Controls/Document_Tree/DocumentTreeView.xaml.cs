/*
 * Shows the exam held by AppState.Instance as a tree and lets the user reorganize it by drag and
 * drop and delete nodes with the Delete key. A left press records the start point and, unless the
 * node is an Exam or Exam2, keeps its data in draggedItem. MouseMove then starts a drag once the
 * pointer passes the system drag distance, packing the data under "dndQuestion" for a Question2 or
 * "dndQSet" for anything else. Drop reads that format back, finds the target node by walking up
 * the visual tree, and moves the item into the target's container. Each successful move or
 * deletion then calls AppState.EnableTestMode, and on load every generated level is expanded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ExamCreator.DataClass;
using System.Windows.Controls;
using ExamCreator.ServiceClasses;
using ExamCreator.Properties;

namespace ExamCreator.Controls.Document_Tree
{
    /// <summary>
    /// Interaction logic for DocumentTreeView.xaml
    /// </summary>
    public partial class DocumentTreeView : UserControl
    {
		/// <summary>
		/// Where the last left press happened, relative to the window root because GetPosition gets
		/// null; MouseMove measures the drag distance from this point.
		/// </summary>
		Point dragStartPoint;
		
		
		/// <summary>
		/// Data of the last pressed draggable node, or null when none was pressed; null stops
		/// MouseMove from starting a drag.
		/// </summary>
		private object draggedItem = null;
		
		
		public DocumentTreeView()
        {
            InitializeComponent();
            // The singleton AppState becomes the binding source, so the tree's bindings resolve
            // against it.
            DataContext = AppState.Instance;
        }
		
		private void QuestionTree_Drop(object sender, DragEventArgs e)
        {
            // Cleared before any branch runs, so a later mouse move can't start a second drag with
            // the item that was just dropped.
            draggedItem = null;

            // The format picks the branch: MouseMove writes "dndQuestion" only for a Question2,
            // and every other draggable item goes as "dndQSet".
            if (e.Data.GetDataPresent("dndQuestion"))
            {
                object data = e.Data.GetData("dndQuestion");

                Question2 dragedNode = data as Question2;

                if (dragedNode != null)
                {
                    // OriginalSource is the element under the pointer, such as a text element
                    // inside the item template; walking up reaches the TreeViewItem whose
                    // DataContext is the bound node.
                    var treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                    if (treeViewItem != null)
                    {
                        QuestionBlock nodeDropTarget = treeViewItem.DataContext as QuestionBlock;

                        if (nodeDropTarget != null)
                        {
                            /* Вопрос перетаскивается на набор вопросов: */
                            object sourceParent = AppState.Instance.SelectedExam.FindParentOfItem(dragedNode).Result;
                            // Dropping on the set that already holds the question does nothing.
                            // MoveItem keeps the question in one container at a time, whether a
                            // set or the exam that holds it directly.
                            if (sourceParent != nodeDropTarget && sourceParent != null)
                            {
                                AppState.Instance.SelectedExam.MoveItem(dragedNode, sourceParent, nodeDropTarget);
                                AppState.EnableTestMode();
                            }
                        }
                        else
                        {
                            // Dropping on a question means dropping into whatever holds that
                            // question.
                            Question2 questionTarget = treeViewItem.DataContext as Question2;

                            if (questionTarget != null)
                            {
                                /* Вопрос перетаскивается на другой вопрос: */
                                object sourceParent = AppState.Instance.SelectedExam.FindParentOfItem(dragedNode).Result;
                                object targetParent = AppState.Instance.SelectedExam.FindParentOfItem(questionTarget).Result;

                                // Example: a question in set A dropped on a question in set B
                                // gives parents A and B, so it moves to B; dropped on a sibling in
                                // A, the parents match and nothing changes. A null parent on
                                // either side also leaves the tree as it is.
                                if (sourceParent != targetParent && sourceParent != null && targetParent != null)
                                {
                                    AppState.Instance.SelectedExam.MoveItem(dragedNode, sourceParent, targetParent);
                                    AppState.EnableTestMode();
                                }
                            }
                        }
                    }
                }
            }
            else if (e.Data.GetDataPresent("dndQSet"))
            {
                object data = e.Data.GetData("dndQSet");

                QuestionBlock dragedNode = data as QuestionBlock;

                if (dragedNode != null)
                {
                    var treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                    if (treeViewItem != null)
                    {
                        // A set can be dropped on an Exam, or on another set, in which case it
                        // joins that set's exam.
                        Exam nodeDropTarget = treeViewItem.DataContext as Exam;

                        if (nodeDropTarget != null)
                        {
                            /* Набор вопросов перетаскивается на экзамен: */
                            object sourceExam = AppState.Instance.SelectedExam.FindParentOf(dragedNode).Result;
                            // The pattern also rejects a set whose holder is not an Exam or was
                            // not found, so the Remove below only runs on an Exam.
                            if (sourceExam != nodeDropTarget && sourceExam is Exam exam)
                            {
                                // The set leaves its old exam before it is added to the target's
                                // Items, so it is never in both at once.
                                exam.Items.Remove(dragedNode);
                                nodeDropTarget.Items.Add(dragedNode);
                                AppState.EnableTestMode();
                            }
                        }
                        else
                        {
                            QuestionBlock nodeDropTb = treeViewItem.DataContext as QuestionBlock;
                            if (nodeDropTb != null)
                            {
                                /* Набор вопросов перетаскивается на другой набор вопросов: */
                                object sourceExam = AppState.Instance.SelectedExam.FindParentOf(dragedNode).Result;
                                object targetExam = AppState.Instance.SelectedExam.FindParentOf(nodeDropTb).Result;

                                // Example: set S in exam E1 dropped on a set in E2 moves S into
                                // E2's Items; dropped on another set in E1, both exams match and
                                // nothing happens.
                                if (sourceExam != targetExam && sourceExam is Exam exam && targetExam is Exam examTarget)
                                {
                                    exam.Items.Remove(dragedNode);
                                    examTarget.Items.Add(dragedNode);
                                    AppState.EnableTestMode();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void QuestionTree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Store the mouse position
            dragStartPoint = e.GetPosition(null);

            // A press outside any node finds no TreeViewItem and leaves draggedItem as it was.
            TreeViewItem treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);
            if(treeViewItem != null)
            {
                // Exam2 and Exam nodes can't be dragged, so a press on them clears draggedItem.
                if (treeViewItem.DataContext is Exam2)
                {
                    draggedItem = null;
                }
                else if (treeViewItem.DataContext is Exam)
                {
                    draggedItem = null;
                }
                else
                {
                    /* Необходимо выбирать тестлеты и вопросы: */
                    draggedItem = treeViewItem.DataContext;
                }
            }
        }

        private void QuestionTree_MouseMove(object sender, MouseEventArgs e)
        {
            // Without a draggable press there is nothing to drag.
            if (draggedItem == null) return;

            Point mousePosition = e.GetPosition(null);

            // Example: a press at (100,50) and the pointer at (103,58) give diff (-3,-8); if both
            // minimum distances were 4, the vertical 8 exceeds it and a drag starts.
            Vector diff = dragStartPoint - mousePosition;

            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // This is the node under the pointer now, which may differ from the pressed one;
                // if it is an exam node, the drag is dropped and draggedItem cleared.
                TreeViewItem treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                if (treeViewItem != null)
                {
                    if (treeViewItem.DataContext is Exam2)
                    {
                        draggedItem = null;
                        return;
                    }
                    else if (treeViewItem.DataContext is Exam)
                    {
                        draggedItem = null;
                        return;
                    }
                    else
                    {
                        string dataFormat;
                        // Anything that is not a Question2 is sent as "dndQSet", and Drop accepts
                        // it only if it is a QuestionBlock.
                        if (draggedItem is Question2)
                            dataFormat = "dndQuestion";
                        else
                            dataFormat = "dndQSet";
                        
                        DataObject df = new DataObject(dataFormat, draggedItem);                      

                        // DoDragDrop returns only after the drop or cancel, and Move is the only
                        // effect offered.
                        DragDrop.DoDragDrop(treeViewItem, df, DragDropEffects.Move);
                    }
                }
            }
        }
		/// <summary>
		/// Returns current itself if it is already a T, otherwise the nearest visual ancestor of
		/// type T, or null once the root's parent is reached.
		/// </summary>
		private static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }

        #region Развернуть всё
        /// <summary>
        /// Opens every level of the tree whose item containers exist at call time.
        /// </summary>
        public void ExpandAll()
        {
            ExpandItems(questionTree);
        }

        /// <summary>
        /// ContainerFromItem gives null for items whose container has not been generated yet; such
        /// items and their children are skipped.
        /// </summary>
        private void ExpandItems(ItemsControl itemsControl)
        {
            foreach (var item in itemsControl.Items)
            {
                var treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsExpanded = true;
                    // Recurses only into nodes that have children, expanding depth first.
                    if (treeViewItem.Items.Count > 0)
                    {
                        ExpandItems(treeViewItem);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The tree follows AppState.Instance.SelectedExams through its binding; this rebuilds the
        /// item containers of the shown exam.
        /// </summary>
        public void RefreshTree()
        {
            questionTree.Items.Refresh();
        }
        
        private void QuestionTree_Loaded(object sender, RoutedEventArgs e)
        {
            // Expands from the TreeView that raised the event rather than from the questionTree
            // field.
            TreeView treeView = sender as TreeView;

            if (treeView != null)
            {
                ExpandItems(treeView);
            }
        }

        private void QuestionTree_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Delete key acts; with no selection nothing happens.
            if (e.Key == Key.Delete)
            {
                TreeView treeView = sender as TreeView;

                if (treeView != null)
                {
                    if (treeView.SelectedItem == null)
                    {
                        return;
                    }

                    object selectedItem = treeView.SelectedItem;

                    // The type tests run in the order Exam, Exam3, QuestionBlock, Question2, and
                    // the first match decides. Answering No to any prompt leaves the tree
                    // untouched.
                    Exam exam = selectedItem as Exam;

                    if (exam != null)
                    {
                        /* Выбранный элемент в дереве проекта - экзамен - удаляем этот экзамен: */
                        if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Text_QuestionDeleteExam, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            // ExamFactory removes the exam from AppState.Instance.SelectedExam,
                            // the object that holds the exams.
                            ExamFactory.RemoveExam(AppState.Instance.SelectedExam, exam);
                            AppState.EnableTestMode();
                        }
                    }
                    else
                    {
                        Exam3 testlet = selectedItem as Exam3;

                        if (testlet != null)
                        {
                            /* Выбранный элемент в дереве проекта - тестлет - удаляем этот тестлет: */
                            if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Text_QuestionDeleteTestlet, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question))
                            {
                                // A testlet's holder is found with FindParentOf; if it isn't an
                                // Exam, nothing is removed even after a Yes.
                                object parent = AppState.Instance.SelectedExam.FindParentOf(testlet).Result;
                                Exam parentExam = parent as Exam;

                                if (parentExam != null)
                                {
                                    ExamFactory.RemoveTextBlock(parentExam, testlet);
                                    AppState.EnableTestMode();
                                }
                            }
                        }
                        else
                        {
                            QuestionBlock questionSet = selectedItem as QuestionBlock;

                            if (questionSet != null)
                            {
                                /* Выбранный элемент в дереве проекта - набор вопросов - удаляем этот набор вопросов: */
                                if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Text_QuestionDeleteQuestionSet, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                {
                                    // Same rule as for testlets: the set is removed only when its
                                    // holder is an Exam.
                                    object parent = AppState.Instance.SelectedExam.FindParentOf(questionSet).Result;
                                    Exam parentExam = parent as Exam;

                                    if (parentExam != null)
                                    {
                                        ExamFactory.RemoveQuestionSet(parentExam, questionSet);
                                        AppState.EnableTestMode();
                                    }
                                }
                            }
                            else
                            {
                                Question2 question = selectedItem as Question2;

                                if (question != null)
                                {
                                    if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Text_QuestionDeleteQuestion, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                    {
                                        // A question's parent comes from FindParentOfItem and is
                                        // a QuestionBlock, or the Exam that holds it directly.
                                        // Testlets and sets use FindParentOf instead and must sit
                                        // in an Exam.
                                        object parent = AppState.Instance.SelectedExam.FindParentOfItem(question).Result;
                                        QuestionBlock parentSet = parent as QuestionBlock;

                                        if (parentSet != null)
                                        {
                                            ExamFactory.RemoveQuestion(parentSet, question);
                                            AppState.EnableTestMode();
                                        }
                                        else if (parent is Exam parentExam)
                                        {
                                            // A question held directly by an exam is taken out of
                                            // its Questions list here rather than through
                                            // ExamFactory.
                                            parentExam.Questions.Remove(question);
                                            AppState.EnableTestMode();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
