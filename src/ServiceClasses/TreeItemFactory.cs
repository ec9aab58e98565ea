/*
 * Builds the ExamControl tree nodes for the four kinds of exam data: exam, testlet, question set
 * and question. Each factory method copies the title or name into the node, stores the data object
 * in Tag so handlers can get back to the model, starts the node expanded, and takes its icon from
 * RichTextHelper. Each node also gets a context menu and an icon brush looked up in the given
 * resource dictionary by a fixed key. A missing entry, or one of the wrong type, leaves that
 * property null because of the "as" casts.
 */
using Material.Icons;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using HtmlAgilityPack;

using ExamCreator.DataClass;

namespace ExamCreator.ServiceClasses
{
    public class TreeItemFactory
    {
        public static Controls.ExamControl CreateTestletItem(Exam3 category, ResourceDictionary resources)
        {
            Controls.ExamControl items =new Controls.ExamControl
            {
                NameItem = category.Title,
                Tag = category,
                IsExpanded = true,
                Icon = RichTextHelper.GetIconKind(category),
                ItemContextMenu2 = resources["resourceContextMenu_Testlet"] as ContextMenu,
                IconForeground = resources["colorIconQSet"] as SolidColorBrush
            };
            return items;
        }
        internal static Controls.ExamControl CreateQuestionSetItem(QuestionBlock qset, ResourceDictionary resources)
        {
            Controls.ExamControl items = new Controls.ExamControl
            {
                NameItem = qset.Title,
                Tag = qset,
                IsExpanded = true,
                Icon = RichTextHelper.GetIconKind(qset),
                ItemContextMenu2 = resources["resourceContextMenu_QuestionSet"] as ContextMenu,
                IconForeground = resources["colorIconQSet"] as SolidColorBrush
            };
            return items;
        }
        internal static Controls.ExamControl CreateQuestionItem(Question2 question, ResourceDictionary resources)
        {
            Controls.ExamControl items = new Controls.ExamControl
            {
                NameItem =question.Name,
                Tag = question,
                IsExpanded = true,
                Icon = RichTextHelper.GetIconKind(question),
                ItemContextMenu2 = resources["resourceContextMenu_Question"] as ContextMenu,
                IconForeground = resources["colorIconQuestion"] as SolidColorBrush,
            };
            return items;
        }
        internal static Controls.ExamControl CreateExamItem(Exam exam, ResourceDictionary resources)
        {
            Controls.ExamControl items = new Controls.ExamControl
            {
                NameItem = exam.Title,
                Tag = exam,
                Icon = RichTextHelper.GetIconKind(exam),
                IsExpanded = true,
                ItemContextMenu2 = resources["resourceContectMenu_Exam"] as ContextMenu,
                IconForeground = resources["colorIconExam"] as SolidColorBrush,
            };
            return items;
        }
    }
}
