/*
 * Code-behind for an exam node in the document tree: a right-click selects the tree item under the
 * pointer, and the add command creates a new numbered entry, then calls AppState.EnableTestMode.
 */
using System.Windows;
using System.Windows.Controls;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;

namespace ExamCreator.Controls.Document_Tree;

public partial class ExamNodeView
{
    public ExamNodeView()
    {
        InitializeComponent();
    }

    private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        var treeViewItem = RichTextHelper.FindTreeItem(e.OriginalSource as DependencyObject);
        if (treeViewItem != null) treeViewItem.IsSelected = true;
    }

    private void AddExam_Click(object sender, RoutedEventArgs e)
    {
        // The number is the current count plus one, so with 2 entries the new name is Text_Exam
        // followed by " 3".
        var neuname = Properties.Resources.Text_Exam + " " + (AppState.Instance.SelectedExam.Questions.Count + 1);
        ExamFactory.AddExam(AppState.Instance.SelectedExam, neuname);
        AppState.EnableTestMode();
    }
} // class ExamNodeView
