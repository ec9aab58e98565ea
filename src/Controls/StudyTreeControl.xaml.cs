/*
 * Shows the sections of the Exam3 held in DataContext as a stack of controls, one per top-level
 * node, and rebuilds that stack whenever the context changes or a node is added or removed. Page
 * nodes become CaseStudyPartItem controls and folder nodes become CaseStudyPartsPanel controls,
 * and each is wired to the shared delete and edit handlers, as are a folder's child items. The
 * edit handler collapses the top-level entries, then expands the clicked one and binds the
 * matching editor to its node: empty_CaseStudy for pages, empty_File for folders. Adding a node
 * rebuilds the stack and then selects the node through ExpandNode by simulating an edit click.
 * Right-clicking an image in a DocumentRichTextBox opens a shared context menu whose Tag holds
 * that image, and its items zoom, scale or save it.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for StudyTreeControl.xaml
    /// </summary>
    public partial class StudyTreeControl : UserControl
    {
        public StudyTreeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The item must sit in a submenu of the image context menu, so the menu is found two
        /// Parent steps up; any other placement ends the handler silently. After the modal
        /// ImageZoomWindow closes, a SelectedZoom other than 1 is passed as both the horizontal and
        /// vertical factor, so 2 gives factor 2 on each axis, while 1 leaves the image untouched.
        /// </summary>
        private void ZoomImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null || (sender as MenuItem).Parent as MenuItem == null)
            {
                return;
            }

            ContextMenu contextMenu = ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;

            if(contextMenu == null || (contextMenu.Tag as Image) == null)
            {
                return;
            }

            ImageZoomWindow fixDialog = new ImageZoomWindow();
            fixDialog.Owner = AppState.Instance.MainWindow as Window;
            fixDialog.SourceImage.Source = (contextMenu.Tag as Image).Source;

            fixDialog.ShowDialog();

            if(fixDialog.SelectedZoom != 1)
            {
                ImageHelper.ScaleImageControl(contextMenu.Tag as Image, fixDialog.SelectedZoom, fixDialog.SelectedZoom);
            }
        }

        /// <summary>
        /// The controls and both editors are cleared before the type check, so a null or non-Exam3
        /// context leaves an empty view rather than entries from the previous exam.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ItemsPanel.Children.Clear();
            empty_CaseStudy.DataContext = null;
            empty_File.DataContext = null;
            empty_CaseStudy.Visibility = Visibility.Collapsed;
            empty_File.Visibility = Visibility.Collapsed;

            Exam3 question = DataContext as Exam3;
            if (question == null)
            {
                return;
            }

            LoadItems();
        }

        /// <summary>
        /// Each call discards every existing control, so all expansion is lost and callers that
        /// need a selection re-expand through ExpandNode afterwards. A null Sections list shows
        /// nothing, and nodes of any kind other than Page or Folder get no control.
        /// </summary>
        private void LoadItems()
        {
            ItemsPanel.Children.Clear();
            Exam3 data = DataContext as Exam3;

            if (data == null)
            {
                return;
            }
            if (data.Sections != null)
            {
                foreach (ContentNode node in data.Sections)
                {
                    if (node.Kind == ContentNode.NodeKind.Page)
                    {
                        Case_Study_Parts.CaseStudyPartItem lead_sp = new Case_Study_Parts.CaseStudyPartItem();
                        lead_sp.DataContext = node;
                       
                        // The primary button deletes and the secondary button edits; the handlers
                        // are attached to newly created controls, so rebuilding never stacks
                        // duplicate subscriptions.
                        lead_sp.PrimaryButton.Click += deleteButton_Click;
                        lead_sp.SecondaryButton.Click += editButton_Click;
                        lead_sp.CollapseDetails();
                        ItemsPanel.Children.Add(lead_sp);
                    }
                    else
                        if (node.Kind == ContentNode.NodeKind.Folder)
                    {
                        Case_Study_Parts.CaseStudyPartsPanel lead_sp = new Case_Study_Parts.CaseStudyPartsPanel();
                        lead_sp.DataContext = node;
                  
                        lead_sp.PrimaryButton.Click += deleteButton_Click;
                        lead_sp.SecondaryButton.Click += editButton_Click;
                        lead_sp.CollapseDetails();
                        ItemsPanel.Children.Add(lead_sp);
                        // Whatever child items the panel holds at this point get the same
                        // handlers, so deleting or editing a page inside a folder goes through
                        // this control too.
                        foreach (Case_Study_Parts.CaseStudyPartItem child in lead_sp.ChildrenPanel.Children)
                        {
                            child.PrimaryButton.Click += deleteButton_Click;
                            child.SecondaryButton.Click += editButton_Click;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The node to delete comes from the button's Tag. The editors are unbound first so they do
        /// not keep showing a removed node. A node without Parent is removed from the exam's
        /// Sections and a nested one from its parent's Children; either way the stack is rebuilt.
        /// The Order values of the remaining nodes are left as they are.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button deleteButton = sender as Button;

            if (deleteButton == null)
            {
                return;
            }

            Exam3 question = DataContext as Exam3;

            if (question == null)
            {
                return;
            }

            ContentNode lead_DataContext = deleteButton.Tag as ContentNode;

            if(lead_DataContext == null)
            {
                return;
            }

            empty_CaseStudy.DataContext = null;
            empty_File.DataContext = null;
            empty_CaseStudy.Visibility = Visibility.Collapsed;
            empty_File.Visibility = Visibility.Collapsed;
            if (lead_DataContext.Parent == null)
            {
                question.Sections.Remove(lead_DataContext);
                LoadItems();
            }
            else
            {
                lead_DataContext.Parent.Children.Remove(lead_DataContext);
                LoadItems();
            }

        }

        /// <summary>
        /// Works as a toggle: clicking an entry that is already expanded only collapses everything,
        /// while clicking a collapsed one collapses everything and then expands it. The button's
        /// Tag must hold the item or panel control itself, not its node; a Tag of any other type
        /// does nothing.
        /// </summary>
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            Exam3 question = DataContext as Exam3;

            if(question == null)
            {
                return;
            }

            Button sp = sender as Button;

            if(sp == null)
            {
                return;
            }

            Case_Study_Parts.CaseStudyPartItem pageSp = sp.Tag as Case_Study_Parts.CaseStudyPartItem;


            if (pageSp != null)
            {
                if (pageSp.DetailBorder.Visibility == Visibility.Visible)
                {
                    CollapseAll();
                }
                else
                {
                    CollapseAll();
                    pageSp.ExpandDetails();
                    ContentNode lead_DataContext = pageSp.DataContext as ContentNode;

                    if (lead_DataContext == null)
                    {
                        return;
                    }
                    empty_CaseStudy.DataContext = null;
                    empty_CaseStudy.DataContext = lead_DataContext;
                    empty_CaseStudy.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Case_Study_Parts.CaseStudyPartsPanel fileSp = sp.Tag as Case_Study_Parts.CaseStudyPartsPanel;

                if (fileSp != null)
                {
                    if (fileSp.DetailBorder.Visibility == Visibility.Visible)
                    {
                        CollapseAll();
                    }
                    else
                    {
                        CollapseAll();
                        fileSp.ExpandDetails();
                        ContentNode lead_DataContext = fileSp.DataContext as ContentNode;

                        if (lead_DataContext == null)
                        {
                            return;
                        }
                        empty_File.DataContext = null;
                        empty_File.DataContext = lead_DataContext;
                        empty_File.Visibility = Visibility.Visible;
                    }
                }
            }

        }

        /// <summary>
        /// Only the top-level entries in ItemsPanel are visited, so items nested inside a folder
        /// panel are not collapsed here. Both editors are hidden and unbound as well.
        /// </summary>
        private void CollapseAll()
        {
            foreach (System.Windows.UIElement element in ItemsPanel.Children)
            {
                if (element is Case_Study_Parts.CaseStudyPartItem)
                { ((Case_Study_Parts.CaseStudyPartItem)element).CollapseDetails(); }
                if (element is Case_Study_Parts.CaseStudyPartsPanel)
                { ((Case_Study_Parts.CaseStudyPartsPanel)element).CollapseDetails(); }
            }

            empty_CaseStudy.DataContext = null;
            empty_File.DataContext = null;
            empty_CaseStudy.Visibility = Visibility.Collapsed;
            empty_File.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The target folder is the first top-level folder whose detail border is visible, which is
        /// the one last expanded through the edit handler; with no folder expanded, the page goes
        /// to the top level.
        /// </summary>
        private void AddPageButton_Click(object sender, RoutedEventArgs e)
        {
            Exam3 data = DataContext as Exam3;

            if (data == null)
            {
                return;
            }

            ContentNode parent = null;

            foreach (System.Windows.UIElement element in ItemsPanel.Children)
            {
                if (element is Case_Study_Parts.CaseStudyPartsPanel && ((Case_Study_Parts.CaseStudyPartsPanel)element).DetailBorder.Visibility == Visibility.Visible)
                {
                    parent = ((Case_Study_Parts.CaseStudyPartsPanel)element).DataContext as ContentNode;
                    break;
                }
            }

            // Order comes from the top-level count even when the page goes into a folder; with 3
            // sections the page gets Order 3.
            ContentNode child = new ContentNode()
            {
                Kind = ContentNode.NodeKind.Page,
                Title = "New Page",
                Order = data.Sections.Count,
                Text = ""
            };

            if (parent == null)
            {
                data.Sections.Add(child);
                LoadItems();
                // The rebuild collapsed everything, so the new top-level page is expanded again to
                // select it.
                ExpandNode(child);
                return;
            }
            else
            {
                child.Parent = parent;
                parent.Children.Add(child);
                LoadItems();
                // ExpandNode only searches top-level controls, so the folder is expanded rather
                // than the nested page, which it could not find.
                ExpandNode(parent);
                return;
            }
        }
        /// <summary>
        /// Finds the top-level control whose DataContext is this exact node object and raises Click
        /// on its secondary button, which runs editButton_Click with that button as sender. Called
        /// right after LoadItems, the entry starts collapsed, so the toggle expands it. Only the
        /// first match is used, and a node with no top-level control does nothing.
        /// </summary>
        private void ExpandNode(ContentNode node)
        {
            Exam3 question = DataContext as Exam3;
            if (question == null)
            {
                return;
            }

            foreach (System.Windows.UIElement element in ItemsPanel.Children)
            {
                if (element is Case_Study_Parts.CaseStudyPartsPanel && ((Case_Study_Parts.CaseStudyPartsPanel)element).DataContext == node)
                {
                    ((Case_Study_Parts.CaseStudyPartsPanel)element).SecondaryButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return;
                }
                if (element is Case_Study_Parts.CaseStudyPartItem && ((Case_Study_Parts.CaseStudyPartItem)element).DataContext == node)
                {
                    ((Case_Study_Parts.CaseStudyPartItem)element).SecondaryButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return;
                }
            }
        }

        /// <summary>
        /// The new folder starts with one page whose Parent is the folder. Both get Order from the
        /// count taken before the folder is added, so with 2 sections both get Order 2. The folder
        /// is then selected through ExpandNode.
        /// </summary>
        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Exam3 data = DataContext as Exam3;

            if (data == null)
            {
                return;
            }

            ContentNode child = new ContentNode()
            {
                Kind = ContentNode.NodeKind.Folder,
                Title = "New Folder",
                Order = data.Sections.Count,
                Text = ""
            };

            child.Children.Add(new ContentNode
            {
                Kind = ContentNode.NodeKind.Page,
                Title = "New Page",
                Order = data.Sections.Count,
                Text = "",
                Parent = child
            });

            data.Sections.Add(child);
            LoadItems();
            ExpandNode(child);
        }

        /// <summary>
        /// Hit-tests the point under the mouse. Only when that hits an Image does the shared
        /// rtbContextMenu open with the image in its Tag, the spot the image menu items read it
        /// from; marking the event handled keeps the box's own menu from opening. Over text, the
        /// default menu opens. FindResource throws if the key cannot be resolved.
        /// </summary>
        private void studyContentRichTextBox_PreviewContextMenu(object sender, ContextMenuEventArgs e)
        {
            DocumentRichTextBox rtb = sender as DocumentRichTextBox;
            HitTestResult hitTestRes = VisualTreeHelper.HitTest(rtb, Mouse.GetPosition(rtb));

            if (hitTestRes != null && hitTestRes.VisualHit is Image)
            {
                var contextMenu = this.FindResource("rtbContextMenu") as ContextMenu;
                contextMenu.Tag = hitTestRes.VisualHit;
                contextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void CutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null)
            {
                return;
            }

            // Acts on Editor whichever box opened the menu; the cut, copy and paste items do the
            // same.
            Editor.Cut();
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null)
            {
                return;
            }

            Editor.Copy();
        }

        private void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null)
            {
                return;
            }

            Editor.Paste();
        }

        /// <summary>
        /// Same as the other context-menu handler, but for the editor box; both share one menu
        /// resource, so its Tag holds whichever image was last right-clicked.
        /// </summary>
        private void editorRichTextBox_PreviewContextMenu(System.Object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            DocumentRichTextBox rtb = sender as DocumentRichTextBox;
            HitTestResult hitTestRes = VisualTreeHelper.HitTest(rtb, Mouse.GetPosition(rtb));

            if (hitTestRes != null && hitTestRes.VisualHit is Image)
            {
                var contextMenu = this.FindResource("rtbContextMenu") as ContextMenu;
                contextMenu.Tag = hitTestRes.VisualHit;
                contextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike zoom and scale, this item sits directly in the context menu, so the menu is a
        /// single Parent step up. The suggested file name comes from the selected exam. ShowDialog
        /// returns false on cancel, and then nothing is written.
        /// </summary>
        private void SaveImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null)
            {
                return;
            }

            ContextMenu contextMenu = item.Parent as ContextMenu;

            if (contextMenu == null || (contextMenu.Tag as Image) == null)
            {
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog()
            {
                DefaultExt = Properties.Resources.Extension_Jpg,
                FileName = AppState.Instance.SelectedExam.BuildFileName(),
                Filter = Properties.Resources.DialogFilter_JpgPng
            };

            if (sfd.ShowDialog().Value)
            {
                // The PNG extension, in any case, is written as PNG. Any other extension is written
                // as JPEG.
                if(string.Equals(System.IO.Path.GetExtension(sfd.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))   
                ImageHelper.SaveAsPng(contextMenu.Tag as Image, sfd.FileName);
                else
                ImageHelper.SaveAsJpeg(contextMenu.Tag as Image, sfd.FileName);
            }
        }

        /// <summary>
        /// Must sit in a submenu like the zoom item. The factor is the item's Tag string read by
        /// ImageUtility.ParseLocalizedDouble and applied to both axes; a Tag of "2" gives factor 2
        /// for width and height.
        /// </summary>
        private void ScaleImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if(item == null || (sender as MenuItem).Parent as MenuItem == null)
            {
                return;
            }

            ContextMenu contextMenu = ((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu;

            if(contextMenu == null || (contextMenu.Tag as Image) == null)
            {
                return;
            }

            double scale = ImageUtility.ParseLocalizedDouble(item.Tag as string);

            ImageHelper.ScaleImageControl(contextMenu.Tag as Image, scale, scale);
        }
    }
}
