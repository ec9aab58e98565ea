/*
 * Shows the child nodes of a ContentNode as a stack of item controls and switches their detail
 * areas between collapsed and visible. The panel rebuilds its list whenever its data context
 * changes, and each child ContentNode gets a new CaseStudyPartItem. CollapseDetails passes down to
 * every item, but ExpandDetails changes only the panel's own border.
 */
using ExamCreator.DataClass;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.Controls.Case_Study_Parts
{
    /// <summary>
    /// Interaction logic for CaseStudyPartsPanel.xaml
    /// </summary>
    public partial class CaseStudyPartsPanel : UserControl
    {
        public CaseStudyPartsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Its signature matches DependencyPropertyChangedEventHandler, so it can handle the
        /// DataContext change and rebuild the list for the new context.
        /// </summary>
        private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The panel is cleared before the type check, so a null or non-ContentNode context
            // leaves it empty instead of showing the previous node's children.
            ChildrenPanel.Children.Clear();

            ContentNode currentParent = this.DataContext as ContentNode;

            if (null == currentParent) return;

            foreach (ContentNode childStyle in currentParent.Children)
            {
                CaseStudyPartItem childControl = new CaseStudyPartItem();
                childControl.DataContext = childStyle;
                // New items always start collapsed, whatever state the panel's own details are in.
                childControl.CollapseDetails();
                ChildrenPanel.Children.Add(childControl);
            }
        }

        internal void CollapseDetails()
        {
            DetailBorder.Visibility = Visibility.Collapsed;

            // The foreach casts each child to CaseStudyPartItem, so any other element type in
            // ChildrenPanel would throw InvalidCastException here.
            foreach (CaseStudyPartItem childControl in ChildrenPanel.Children)
                childControl.CollapseDetails();
        }

        internal void ExpandDetails()
        {
            // Child items are left alone, so they keep their collapsed or expanded state.
            DetailBorder.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Interaction logic for CaseStudyPartItem.xaml
    /// </summary>
    public partial class CaseStudyPartItem : UserControl
    {
        public CaseStudyPartItem()
        {
            InitializeComponent();
        }

        internal void CollapseDetails()
        {
            DetailBorder.Visibility = Visibility.Collapsed;
        }

        internal void ExpandDetails()
        {
            DetailBorder.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Interaction logic for CaseStudyPartPlaceholder.xaml
    /// </summary>
    public partial class CaseStudyPartPlaceholder : UserControl
    {
        public CaseStudyPartPlaceholder()
        {
            InitializeComponent();
        }
    }
}
