/*
 * Shows a clickable path from the selected exam down to the current Question2 item, rebuilt each
 * time DataContext changes. Parents are found through FindParentOf on the selected exam. Each link
 * navigates the main window to its own DataContext, and the control collapses when DataContext is
 * not a Question2.
 */
using ExamCreator.DataClass;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ExamCreator.Controls
{
    /// <summary>
    /// BreadcrumbControl.xaml 的互動邏輯
    /// </summary>
    public partial class BreadcrumbControl : UserControl
    {
        public BreadcrumbControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Separators are grey text with a hand cursor but no click handler.
        /// </summary>
        private TextBlock CreateSeparator(string content)
        {
            return new TextBlock()
            {
                Text = content,
                Foreground = new SolidColorBrush(Color.FromRgb(125, 125, 125)),
                Cursor = Cursors.Hand
            };
        }

        /// <summary>
        /// The click handler reads the target from the clicked link's DataContext, so each link
        /// navigates to the object it was given.
        /// </summary>
        private LinkTextControl CreateLink(object data)
        {
            LinkTextControl control = new LinkTextControl()
            {
                DataContext = data
            };
            control.onClicked += (sender, e) =>
            {
                AppState.Instance.MainWindow.NavigateTo((sender as LinkTextControl).DataContext);
            };
            return control;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Question2 itemData = (DataContext as Question2);
            if (itemData != null)
            {
                // Every child is inserted at index 0, so the panel reads in reverse order: the
                // item name, added first, ends up rightmost.
                PathPanel.Children.Clear();
                PathPanel.Children.Insert(0, new TextBlock()
                {
                    Text = itemData.Name
                });
                PathPanel.Children.Insert(0, CreateSeparator(" / "));

                // Result waits synchronously for the lookup. A QuestionBlock parent adds one link,
                // then the search moves one level higher.
                object ancestors = AppState.Instance.SelectedExam.FindParentOf(itemData).Result;
                if (ancestors is QuestionBlock)
                {
                    PathPanel.Children.Insert(0, CreateLink(ancestors));
                    PathPanel.Children.Insert(0, CreateSeparator(" / "));

                    ancestors = AppState.Instance.SelectedExam.FindParentOf(ancestors).Result;
                }
                if (ancestors is Exam)
                {
                    PathPanel.Children.Insert(0, CreateLink(ancestors));
                    PathPanel.Children.Insert(0, CreateSeparator(" / "));
                }

                // The selected exam is always placed leftmost as the root link.
                LinkTextControl pTemp = new LinkTextControl()
                {
                    DataContext = AppState.Instance.SelectedExam
                };
                pTemp.onClicked += (clickedSender, ea) =>
                {
                    AppState.Instance.MainWindow.NavigateTo((clickedSender as LinkTextControl).DataContext);
                };
                PathPanel.Children.Insert(0, pTemp);
                Visibility = Visibility.Visible;
            }
            else
            {
                // Any other DataContext, including null, hides the control without clearing the
                // old path.
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
