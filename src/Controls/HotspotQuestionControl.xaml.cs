/*
 * Edits a hotspot-style question, where the answer is one rectangle drawn over a picture. When the
 * DataContext changes, the control sizes the preview row from shared AppState and clears the
 * canvas. If the context is a Question2, it then rebuilds a single ResizableArea from the JSON
 * rectangle stored in RightAnswers. Moving, resizing, resetting or nudging that area with the
 * arrow keys calls SaveMarkerLayout, which serializes the area back into RightAnswers. Image
 * context menus in the question and explanation editors carry the clicked Image in their Tag, and
 * the copy, save, scale, zoom and image-assignment handlers read it from there.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ExamCreator.Controls
{
    /// <summary>
    /// HotspotQuestionControl.xaml 的互動邏輯
    /// </summary>
    public partial class HotspotQuestionControl : UserControl
    {
        public HotspotQuestionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every DataContext change, even when the new context is not a question. The row
        /// sizing and canvas clearing come before the type check, so a non-question context still
        /// gets the shared row height and leaves an empty canvas.
        /// </summary>
        private void QuestionTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //--------------------
            // 設定題目及解答區域的表格

            RowDefinition r = LayoutGrid.RowDefinitions[1];

            // The second layout row takes AppState.PreviewWidth as a fixed pixel height.
            // DrawWindow_DragCompleted writes the same value back, so a height the user drags to
            // carries over to the next question shown.
            if (r != null)
                r.Height = new GridLength(AppState.Instance.PreviewWidth, GridUnitType.Pixel);

            //--------------------
            // 清除圖片

            CleaningAllPicture();

            // Only a Question2 gets a correct-answer area. Any other context stops here with
            // nothing on the canvas.
            if ((this.DataContext is Question2) == false)
                return;

            //--------------------
            // 載入正確答案範圍

            LoadingQuestionPicture();
        }

        /// <summary>
        /// 清除圖片
        /// </summary>
        private void CleaningAllPicture()
        {
            // Walks the children backwards so that RemoveAt(ix) never shifts an element that has
            // not been visited yet. For each ResizableArea, Resized and Moved are detached first,
            // so a removed area can no longer call SaveMarkerLayout.
            for (int ix = this.MarkerCanvas.Children.Count - 1; 0 <= ix; ix--)
            {
                UIElement ele = this.MarkerCanvas.Children[ix];

                ResizableArea cp = ele as ResizableArea;

                if (null != cp)
                {
                    cp.Resized -= new EventHandler(DrawingResized);
                    cp.Moved -= new EventHandler(DrawingMoved);

                    this.MarkerCanvas.Children.RemoveAt(ix);
                }
            }

            // Clear then removes any remaining children that are not ResizableArea; those had no
            // handlers to detach.
            this.MarkerCanvas.Children.Clear();
        }

        /// <summary>
        /// 複製圖片
        /// </summary>
        private void CopyImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;

            if (null == cm)
                return;

            Question2 q = this.DataContext as Question2;

            if (null != q)
            {
                // The menu's Tag text is parsed into an id and looked up in ImageRegistry. When no
                // image is found, the clipboard is left unchanged.
                Guid guid = ImageUtility.ParseGuidOrEmpty(cm.Tag.ToString());

                ImageItem pic = ImageRegistry.FindImage(guid);

                if (null != pic)
                    Clipboard.SetImage(pic.Thumbnail);
            }
        }

        /// <summary>
        /// 建立正確答案範圍
        /// </summary>
        private void LoadingQuestionPicture()
        {
            //--------------------
            // 清除圖片
            CleaningAllPicture();

            // CleaningAllPicture has just run, so this single new area is the canvas's only
            // ResizableArea.
            Question2 question = this.DataContext as Question2;

            if (question != null)
            {
                //--------------------
                // 建立範圍

                ResizableArea rect = new ResizableArea
                {
                    Role = ResizableArea.AreaRole.CorrectAnswer,
                    Width = 50,
                    Height = 50
                };

                // The delete button is collapsed, so the correct-answer area has no delete control
                // of its own.
                rect.deleteButton.Visibility = System.Windows.Visibility.Collapsed;

                this.MarkerCanvas.Children.Add(rect);

                // These subscriptions pair with the unsubscriptions in CleaningAllPicture. Moving
                // or resizing the area therefore saves it straight into the question.
                rect.Resized += new EventHandler(DrawingResized);
                rect.Moved += new EventHandler(DrawingMoved);

                // The default is a 50 by 50 area at (30, 30), the same layout the reset button
                // restores. It stays in place when no stored rectangle is found.
                Canvas.SetLeft(rect, 30);
                Canvas.SetTop(rect, 30);

                Rect rectTag = Rect.Empty;

                // Any exception while reading RightAnswers is swallowed, so unreadable text simply
                // leaves rectTag as Rect.Empty and keeps the default layout.
                try
                {
                    rectTag = JsonConvert.DeserializeObject<Rect>(question.RightAnswers);
                }
                catch {}

                // A stored rectangle overrides the defaults. For example, X 100, Y 40, width 80,
                // height 60 puts the area's left edge at 100 and its top at 40, sized 80 by 60.
                if (Rect.Empty != rectTag)
                {
                    Canvas.SetLeft(rect, rectTag.X);
                    Canvas.SetTop(rect, rectTag.Y);

                    rect.Width = rectTag.Width;
                    rect.Height = rectTag.Height;
                }
            }
        }

        /// <summary>
        /// 拖曳範圍後，將修正的資料寫入試題儲存範圍資訊中
        /// </summary>
        private void DrawingMoved(object sender, EventArgs e)
        {
            SaveMarkerLayout();
        }

        /// <summary>
        /// 改變範圍大小後，將修正的資料寫入試題儲存範圍資訊中
        /// </summary>
        private void DrawingResized(object sender, EventArgs e)
        {
            SaveMarkerLayout();
        }

        /// <summary>
        /// 將現在的範圍位置，記錄到試題中
        /// </summary>
        /// <returns></returns>
        public string SaveMarkerLayout()
        {
            // Returns the question's RightAnswers after saving, or an empty string when the
            // DataContext is not a Question2.
            Question2 question = this.DataContext as Question2;

            if (question != null)
            {
                // Only Image2 questions have RightAnswers rebuilt from the canvas. Other types
                // keep their existing value and are only validated.
                if (question.Type == QuestionKind.Image2)
                {
                    // RightAnswers is cleared first, so a canvas with no children stores an empty
                    // string.
                    question.RightAnswers = "";

                    question.ReadPlainText();

                    // Forces a layout pass so that ActualWidth and ActualHeight reflect sizes just
                    // set in code, such as keyboard nudges or the reset button, before they are
                    // read.
                    this.MarkerCanvas.UpdateLayout();

                    // Each child overwrites RightAnswers, so the stored value is the rectangle of
                    // the last area in the canvas.
                    foreach (ResizableArea pic in this.MarkerCanvas.Children)
                    {
                        // The position comes from the Canvas.Left and Canvas.Top attached values,
                        // and the size from the area's rendered size.
                        Rect rectTag = new Rect((double)pic.GetValue(Canvas.LeftProperty),
                            (double)pic.GetValue(Canvas.TopProperty),
                            pic.ActualWidth,
                            pic.ActualHeight);

                        question.RightAnswers = JsonConvert.SerializeObject(rectTag);
                    }
                }

                // Validate runs for every Question2, whatever its type.
                question.Validate();

                return question.RightAnswers;
            }
            else
                return "";
        }

        /// <summary>
        /// 從檔案選取圖檔
        /// </summary>
        private void PasteFromClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            // Despite the handler name, the bitmap comes from UiHelper.PickImageFromFile. When
            // that returns null, the question is left unchanged.
            Question2 question = this.DataContext as Question2;

            if (question != null)
            {
                BitmapImage bmp = UiHelper.PickImageFromFile();

                if (bmp != null)
                {
                    // The new bitmap is registered and becomes the question image. The area is
                    // then saved again so RightAnswers stays current for the new picture.
                    Guid PictureGuid = ImageRegistry.Register(bmp);

                    question.ImageId = PictureGuid;

                    SaveMarkerLayout();
                }
            }
        }

        /// <summary>
        /// 重設正確答案範圍
        /// </summary>
        private void CuttingCorrectAnswerButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes the first canvas child as the correct-answer area and puts it back to the 50
            // by 50 default at (30, 30), as in LoadingQuestionPicture.
            ResizableArea rect = this.MarkerCanvas.Children[0] as ResizableArea;

            if (null != rect)
            {
                Canvas.SetLeft(rect, 30);
                Canvas.SetTop(rect, 30);

                rect.Width = 50;
                rect.Height = 50;
            }

            // Saves even when the first child is not a ResizableArea, which rewrites RightAnswers
            // from the current canvas.
            SaveMarkerLayout();
        }

        /// <summary>
        /// 另存圖片
        /// </summary>
        private void SaveImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;

            // The Tag must hold the Image stored by rtbContextMenuQuestion_Opened. Without it, no
            // dialog is shown.
            if (null == cm || null == cm.Tag as Image)
                return;

            SaveFileDialog dialog = new SaveFileDialog
            {
                DefaultExt = Properties.Resources.Extension_Jpg,
                FileName = AppState.Instance.SelectedExam.BuildFileName(),
                Filter = Properties.Resources.DialogFilter_JpgPng
            };

            if (dialog.ShowDialog() == true)
            {
                // PNG is written when the chosen extension equals Extension_DotPng, ignoring case.
                // Every other extension, including none, is saved as JPEG.
                if (string.Equals(Path.GetExtension(dialog.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                    ImageHelper.SaveAsPng(cm.Tag as Image, dialog.FileName);
                else
                    ImageHelper.SaveAsJpeg(cm.Tag as Image, dialog.FileName);
            }
        }

        /// <summary>
        /// 依選單項目的比例縮放圖片
        /// </summary>
        private void ScaleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            // Scale items sit one level down: the clicked item's parent is a submenu item, whose
            // parent is the ContextMenu.
            if (null == mi || null == mi.Parent as MenuItem)
                return;

            ContextMenu cm = (mi.Parent as MenuItem).Parent as ContextMenu;

            if (null == cm || null == cm.Tag as Image)
                return;

            // The factor is parsed from the clicked item's Tag text and applied to both axes, so
            // the image keeps its aspect ratio.
            double scale = ImageUtility.ParseLocalizedDouble(mi.Tag as string);

            ImageHelper.ScaleImageControl(cm.Tag as Image, scale, scale);
        }

        private void CutSelfMenuItem_Click(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            // The Tag picks the target editor. "Question" and "Explanation" are the only tags
            // handled, and any other tag does nothing.
            if ((string)mi.Tag == "Question")
                QuestionEditor.Cut();

            if ((string)mi.Tag == "Explanation")
                ExplanationEditor.Cut();
        }

        private void CopySelfMenuItem_Click(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            // Same Tag routing as the cut handler, but copying.
            if ((string)mi.Tag == "Question")
                QuestionEditor.Copy();

            if ((string)mi.Tag == "Explanation")
                ExplanationEditor.Copy();
        }

        private void PasteSelfMenuItem_Click(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            // Same Tag routing as the cut handler, but pasting.
            if ((string)mi.Tag == "Question")
                QuestionEditor.Paste();

            if ((string)mi.Tag == "Explanation")
                ExplanationEditor.Paste();
        }

        private void rtbContextMenuQuestion_Opened(object sender, ContextMenuEventArgs e)
        {
            DocumentRichTextBox rtb = sender as DocumentRichTextBox;

            // Hit-tests the editor at the mouse position. The custom menu opens only when the
            // pointer is over an Image; otherwise the editor's normal context menu is left alone.
            System.Windows.Media.HitTestResult result = VisualTreeHelper.HitTest(rtb, System.Windows.Input.Mouse.GetPosition(rtb));

            if (null != result &&
                null != result.VisualHit as System.Windows.Controls.Image)
            {
                // The explanation editor gets the explanation menu resource, and any other sender
                // gets the question menu.
                ContextMenu cm = this.FindResource(rtb == ExplanationEditor ? "rtbContextMenuExplanation" : "rtbContextMenuQuestion") as ContextMenu;

                // The hit Image is stored in the menu's Tag, which is how every image menu handler
                // finds its target. Setting e.Handled stops the default menu from opening as well.
                cm.Tag = result.VisualHit;
                cm.IsOpen = true;

                e.Handled = true;
            }
        }

        private void LeftOperatorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;

            if (null == cm)
                return;

            if (null == cm.Tag as Image)
                return;

            Question2 q = this.DataContext as Question2;

            if (null != q)
            {
                Image img = cm.Tag as Image;

                // Adds the clicked image's source to the question's Dependencies, leaving the main
                // question image as it is.
                q.Dependencies.AddImage(img.Source as BitmapImage);
            }
        }

        private void RightOperatorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;

            if (null == cm)
                return;

            if (null == cm.Tag as Image)
                return;

            Question2 q = this.DataContext as Question2;

            if (null != q)
            {
                Image img = cm.Tag as Image;

                // Registers the clicked image and makes its id the question's main image.
                Guid guid = ImageRegistry.Register(img.Source as BitmapImage);

                q.ImageId = guid;

                // Pushes the bound value into ImagePreview right away, so the preview shows the
                // newly assigned image.
                ImagePreview.GetBindingExpression(Image.SourceProperty).UpdateTarget();
            }
        }

        private void rbQuestionPictureCanvas_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keyboard editing of the first canvas child. A plain arrow moves it 1 pixel and Ctrl
            // moves it 5. Shift resizes by 1 and Ctrl+Shift resizes by 5, with Left and Up
            // shrinking and Right and Down growing. Only the left Shift and Ctrl keys are checked.
            if (0 < MarkerCanvas.Children.Count)
            {
                ResizableArea QuestionPicturePicture = MarkerCanvas.Children[0] as ResizableArea;

                bool Operationing = false;

                if (System.Windows.Input.Key.Left == e.Key)
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        // Shrinking has floors that depend on the step size. For example, at width
                        // 14, Ctrl+Shift+Left leaves it at 14 because the width is not above 15,
                        // while Shift+Left takes it to 13. Growing has no upper limit.
                        if (15 < QuestionPicturePicture.Width)
                            QuestionPicturePicture.Width -= 5;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                    {
                        if (10 < QuestionPicturePicture.Width)
                            QuestionPicturePicture.Width -= 1;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        Canvas.SetLeft(QuestionPicturePicture, Canvas.GetLeft(QuestionPicturePicture) - 5);

                        Operationing = true;
                    }
                    else
                    {
                        Canvas.SetLeft(QuestionPicturePicture, Canvas.GetLeft(QuestionPicturePicture) - 1);

                        Operationing = true;
                    }
                }
                else
                    if (System.Windows.Input.Key.Right == e.Key)
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        QuestionPicturePicture.Width += 5;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                    {
                        QuestionPicturePicture.Width += 1;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        Canvas.SetLeft(QuestionPicturePicture, Canvas.GetLeft(QuestionPicturePicture) + 5);

                        Operationing = true;
                    }
                    else
                    {
                        Canvas.SetLeft(QuestionPicturePicture, Canvas.GetLeft(QuestionPicturePicture) + 1);

                        Operationing = true;
                    }
                }

                // The vertical keys follow the same pattern as the horizontal ones, with the same
                // 15 and 10 floors on height.
                if (System.Windows.Input.Key.Up == e.Key)
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        if (15 < QuestionPicturePicture.Height)
                            QuestionPicturePicture.Height -= 5;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                    {
                        if (10 < QuestionPicturePicture.Height)
                            QuestionPicturePicture.Height -= 1;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        Canvas.SetTop(QuestionPicturePicture, Canvas.GetTop(QuestionPicturePicture) - 5);

                        Operationing = true;
                    }
                    else
                    {
                        Canvas.SetTop(QuestionPicturePicture, Canvas.GetTop(QuestionPicturePicture) - 1);

                        Operationing = true;
                    }
                }
                else
                    if (System.Windows.Input.Key.Down == e.Key)
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        QuestionPicturePicture.Height += 5;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                    {
                        QuestionPicturePicture.Height += 1;

                        Operationing = true;
                    }
                    else
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                    {
                        Canvas.SetTop(QuestionPicturePicture, Canvas.GetTop(QuestionPicturePicture) + 5);

                        Operationing = true;
                    }
                    else
                    {
                        Canvas.SetTop(QuestionPicturePicture, Canvas.GetTop(QuestionPicturePicture) + 1);

                        Operationing = true;
                    }
                }

                // Saves only when an arrow key changed the area.
                if (Operationing)
                    SaveMarkerLayout();

                // Every key is marked handled once the canvas has a child, so non-arrow keys also
                // stop bubbling past this canvas.
                e.Handled = true;
            }
        }

        private void DrawWindow_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Stores the second row's height back into AppState.PreviewWidth, the value reapplied
            // on the next DataContext change.
            RowDefinition r = LayoutGrid.RowDefinitions[1];

            if (r != null)
                AppState.Instance.PreviewWidth = r.Height.Value;
        }

        private void ImageEnlarge_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (null == mi || null == mi.Parent as MenuItem)
                return;

            ContextMenu cm = (mi.Parent as MenuItem).Parent as ContextMenu;

            if (null == cm)
                return;

            if (null == cm.Tag as Image)
                return;

            // Opens a modal zoom window, owned by the main window, that shows the clicked image's
            // source.
            ImageZoomWindow dw = new ImageZoomWindow();
            dw.Owner = AppState.Instance.MainWindow;

            dw.SourceImage.Source = (cm.Tag as Image).Source;
            dw.ShowDialog();

            // Rescales only when the chosen zoom differs from 1, passing it as both the horizontal
            // and vertical factor.
            if (1 != dw.SelectedZoom)
                ImageHelper.ScaleImageControl(cm.Tag as Image, dw.SelectedZoom, dw.SelectedZoom);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // On unload, both editors are given new empty FlowDocuments, so the documents they
            // held are no longer attached to them.
            QuestionEditor.Document = new FlowDocument();
            ExplanationEditor.Document = new FlowDocument();
        }

        private void QuestionRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any reported text change in the question editor calls AppState.EnableTestMode.
            if (0 < e.Changes.Count)
            {
                AppState.EnableTestMode();
            }
        }

        private void ExplanationRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Behaves exactly like the question editor's handler, for the explanation editor.
            if (0 < e.Changes.Count)
            {
                AppState.EnableTestMode();
            }
        }
    }
}
