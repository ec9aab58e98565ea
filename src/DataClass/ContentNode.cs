using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// A page or folder of a testlet (case study); folders hold child nodes.
    /// </summary>
    public class ContentNode
    {
        /// <summary>
        /// Stored in files as its integer value.
        /// </summary>
        public enum NodeKind { Page = 0, Folder = 1 }

        public string Title { get; set; } = "";

        /// <summary>
        /// HTML of the page as read from or written to a file.
        /// </summary>
        public string Text { get; set; } = "";

        public int Order { get; set; }

        public NodeKind Kind { get; set; } = NodeKind.Page;

        public ObservableCollection<ContentNode> Children { get; set; } = new ObservableCollection<ContentNode>();

        public ContentNode Parent { get; set; }

        public FlowDocument Document { get; set; }

        public ContentNode()
        {
            Application.Current.Dispatcher.Invoke(() => { Document = new FlowDocument(); });
        }

        /// <summary>
        /// Releases the document of this node and of every child, then empties the children.
        /// </summary>
        public void Reset()
        {
            foreach (var child in Children) child.Reset();
            Children.Clear();
            Document = null;
            Text = "";
        }
    }
}
