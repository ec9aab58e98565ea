/*
 * Presents one node of an exam tree in the UI, with bindable name, icon, colours, selection and
 * expansion state plus a list of child nodes. Every setter goes through setProperty from the
 * ObservableObject base, so a bound view sees changes. The domain object in Tag is kept in step
 * with the displayed name. Dispose walks the whole subtree and drops every reference it holds.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using ExamCreator.ServiceClasses;
using Material.Icons;

namespace ExamCreator.Controls
{
    public class ExamControl : ObservableObject, System.IDisposable
    {
        public MainWindow OwnerWindow { get; set; }
        public bool isEditing { get; set; } = false;
        private string _nameItem;
        public string NameItem
        {
            get { return _nameItem; }
            set
            {
                // After raising the change, the new name is copied into the Tag object's own title
                // or name, chosen by its type; if Tag is null or of another type, only the node's
                // text changes.
                setProperty (ref _nameItem, value);
                if (Tag is DataClass.Exam ex) ex.Title = value;
                else if (Tag is DataClass.Question2 que) que.Name = value;
                else if (Tag is DataClass.Exam3 sec) sec.Title = value;
                else if (Tag is DataClass.QuestionBlock block) block.Title = value;
            }
        }
        public MaterialIconKind _icon = (MaterialIconKind)240;
        public MaterialIconKind Icon
        {
            get => _icon;
            set => setProperty (ref _icon, value);
        }
        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The equality check skips setProperty when the value is the same, so setting the
                // same state again does nothing.
                if (value != _isSelected)
                {
                    setProperty (ref _isSelected, value);
                }
            }
        }
        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value != _isExpanded)
                {
                    setProperty (ref _isExpanded, value);
                }
            }
        }

        private bool _isEditable = true;
        public bool isEditable
        {
            get => _isEditable;
            set => setProperty (ref _isEditable, value);
        }


        private SolidColorBrush _foreground = new SolidColorBrush (Colors.Black);
        public SolidColorBrush Foreground
        {
            get => _foreground;
            set => setProperty (ref _foreground, value);
        }

        private SolidColorBrush _iconForeground = new SolidColorBrush (Colors.Magenta);
        public SolidColorBrush IconForeground
        {
            get => _iconForeground;
            set => setProperty (ref _iconForeground, value);
        }

        public ContextMenu ItemContextMenu2 { get; set; }
        /// <summary>
        /// Holds the domain object this node stands for; the NameItem setter reads its type to
        /// decide which field to update.
        /// </summary>
        public object Tag = null;
        public ObservableCollection<ExamControl> TreeViewChildrenItems { get; set; }

        public ExamControl()
        {
            TreeViewChildrenItems = new ObservableCollection<ExamControl> ();
        }

        /// <summary>
        /// Clears this node's references, then recurses into each child before emptying the child
        /// list, so disposing a root releases the whole tree.
        /// </summary>
        public void Dispose()
        {
            OwnerWindow = null;
            ItemContextMenu2 = null;
            Tag = null;
            Foreground = null;
            IconForeground = null;
            foreach (ExamControl item in TreeViewChildrenItems)
            {
                item.Dispose ();
            }
            TreeViewChildrenItems.Clear ();
        }
    }
}
