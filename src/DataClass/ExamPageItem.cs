/*
 * Plain data holder for one page: flow content, a caption, a page number, an Exam2 reference and a
 * progress bar; it has no behavior.
 */
using System.Windows.Documents;
using ExamCreator.Controls;

namespace ExamCreator.DataClass
{
    public class ExamPageItem
    {
        public FlowDocument Content { get; set; }
        public string Caption { get; set; }
        public Exam2 Question { get; set; }
        public int PageNumber { get; set; }
        public System.Windows.Controls.ProgressBar ProgressIndicator { get; set; }

    }
}
