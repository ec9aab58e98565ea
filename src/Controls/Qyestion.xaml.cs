/*
 * Edits one question: two rich text editors, one for the question and one for the explanation, and
 * a canvas where the user adds, selects, moves, aligns and resizes rectangular areas that mark
 * correct or incorrect answers. Most area edits end in SaveAnswers, which writes each area's
 * bounds and its correct/incorrect flag as JSON into the question's RightAnswers. When the
 * DataContext changes, the canvas is rebuilt from that JSON. The mouse band, the keyboard nudges
 * and the alignment and size buttons all work on one shared selection list, whose first entry is
 * the reference area. Right-clicking an image inside either editor opens a context menu that
 * carries that Image in its Tag, and the copy, save, scale, zoom, set and remove handlers read it
 * from there.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ExamCreator.Controls
{
    public partial class ImageAnswerEditor : UserControl
    {
        /// <summary>
        /// Selected areas, in the order they were selected. Entry 0 is the reference: alignment,
        /// size matching and stacking copy its position or size, and
        /// ClearCheckBoxSelectironFromElements shows it as HeadSelected. Mouse-down clears it
        /// unless Shift is held, and DeleteAnswerObjectsFromCanvas, l_usrTextEditor_Deleted and
        /// btnDeleteSelectedElements_Click remove entries from it.
        /// </summary>
        List<ResizableArea> l_collSelectedTextAnswer = new List<ResizableArea>();
        /// <summary>
        /// Canvas point where the left button went down. MouseMove measures the band from it, and
        /// MouseLeftButtonDown also places the band there.
        /// </summary>
        Point l_pStartPointForRectangle;
        /// <summary>
        /// True from a left-button press on the canvas host until MouseLeftButtonUp runs, either
        /// directly or through MouseLeave. While it is true, MouseMove resizes the band and
        /// button-up selects by band; when it is false, button-up selects by the pointer position.
        /// </summary>
        bool l_bStartCapture = false;

        public ImageAnswerEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes every ResizableArea child from the canvas and empties the selection. Children of
        /// any other type stay on the canvas.
        /// </summary>
        private void DeleteAnswerObjectsFromCanvas()
        {
            l_collSelectedTextAnswer.Clear();
            // The loop runs from the end so that RemoveAt does not shift the indexes of children
            // the loop has not yet visited.
            for (int iIndex = AnswerCanvas.Children.Count - 1; iIndex >= 0; iIndex--)
            {
                Object l_oObject = AnswerCanvas.Children[iIndex];
                ResizableArea l_oTextAnswer = l_oObject as ResizableArea;
                if (l_oTextAnswer != null)
                {
                    // Unhooks the same three handlers that the add and load paths attach. A
                    // removed area therefore cannot trigger SaveAnswers for whatever question is
                    // bound next.
                    l_oTextAnswer.Deleted -= l_usrTextEditor_Deleted;
                    l_oTextAnswer.Resized -= mResized;
                    l_oTextAnswer.Moved -= mResized;
                    AnswerCanvas.Children.RemoveAt(iIndex);
                }
            }
        }

        /// <summary>
        /// Runs when a different question is bound. It restores the saved height of the preview
        /// row, clears the old areas and then builds the areas for the new question.
        /// </summary>
        private void QyestionControl_DataContextChanged(object p_oSender, DependencyPropertyChangedEventArgs p_oEventArg)
        {
            // Row 1 takes its pixel height from AppState.PreviewWidth, which
            // gridSplitterQyestionEditorControlSection_DragCompleted writes back after the user
            // drags the splitter.
            RowDefinition l_oRow = QuestionGrid.RowDefinitions[1];
            if (l_oRow != null)
                l_oRow.Height = new GridLength(DataClass.AppState.Instance.PreviewWidth, GridUnitType.Pixel);
            // Clearing comes before loading, otherwise the previous question's areas would stay
            // next to the new ones. Clearing also runs when the new DataContext is not a
            // Question2, which leaves the canvas without areas.
            DeleteAnswerObjectsFromCanvas();
            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion == null)
                return;
            LoadTextAnserVerifications();
        }

        /// <summary>
        /// Lets the user pick an image file, registers it with ImageRegistry and stores the
        /// returned id in the question's ImageId. If no question is bound, or the picker returns
        /// null, nothing changes.
        /// </summary>
        private void btnLoadImage_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion != null)
            {
                BitmapImage l_oImage = ServiceClasses.UiHelper.PickImageFromFile();
                if (l_oImage != null)
                {
                    Guid l_iDataImageID = DataClass.ImageRegistry.Register(l_oImage);
                    l_oCurrentQuestion.ImageId = l_iDataImageID;
                    // Saves so that the question's RightAnswers and its validation state are
                    // refreshed after the image change.
                    SaveAnswers();
                }
            }
        }

        /// <summary>
        /// Moves every ContentControl child to (30, 30) and sizes it to 50 by 50, so all of them
        /// end up stacked on one spot, then saves. This loop starts at child 0, unlike the
        /// selection and save loops.
        /// </summary>
        private void btnResetToOriginalSizes_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            for (int iIndex = 0; iIndex < AnswerCanvas.Children.Count; iIndex++)
            {
                ContentControl l_oContainer = AnswerCanvas.Children[iIndex] as ContentControl;
                if (l_oContainer != null)
                {
                    Canvas.SetLeft(l_oContainer, 30);
                    Canvas.SetTop(l_oContainer, 30);
                    l_oContainer.Width = 50;
                    l_oContainer.Height = 50;
                }
            }
            SaveAnswers();
        }

        /// <summary>
        /// Adds a correct-answer area near the top-left of the visible part of the canvas, hooks it
        /// up the same way as loaded areas, and saves at once so RightAnswers includes it.
        /// </summary>
        private void btnAddTrue_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            ResizableArea l_oTextAnswer = new ResizableArea();
            l_oTextAnswer.ToolTip = "Correct Answer";
            l_oTextAnswer.Role = ResizableArea.AreaRole.CorrectAnswer;
            // SaveAnswers turns this Tag into PageNumber, and LoadTextAnserVerifications reads any
            // PageNumber other than 0 back as a correct answer.
            l_oTextAnswer.Tag = "1";
            l_oTextAnswer.Deleted += l_usrTextEditor_Deleted;
            l_oTextAnswer.Resized += mResized;
            l_oTextAnswer.Moved += mResized;
            Canvas.SetLeft(l_oTextAnswer, 30);
            // The scroll offset is added so that the new area shows up in view. Example: with the
            // scroller at vertical offset 400, the area's Top is 430, which is 30 pixels below the
            // top of the visible region.
            Canvas.SetTop(l_oTextAnswer, 30 + CanvasScroller.VerticalOffset);
            AnswerCanvas.Children.Add(l_oTextAnswer);
            SaveAnswers();
        }

        /// <summary>
        /// Same as btnAddTrue_Click, but for an incorrect-answer area: Tag "0" is saved as
        /// PageNumber 0 and reloads as WrongAnswer.
        /// </summary>
        private void btnAddFalse_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            ResizableArea l_oTextAnswer = new ResizableArea();
            l_oTextAnswer.ToolTip = "Incorrect Answer";
            l_oTextAnswer.Role = ResizableArea.AreaRole.WrongAnswer;
            l_oTextAnswer.Tag = "0";
            l_oTextAnswer.Deleted += l_usrTextEditor_Deleted;
            l_oTextAnswer.Resized += mResized;
            l_oTextAnswer.Moved += mResized;
            Canvas.SetLeft(l_oTextAnswer, 30);
            Canvas.SetTop(l_oTextAnswer, 30 + CanvasScroller.VerticalOffset);
            AnswerCanvas.Children.Add(l_oTextAnswer);
            SaveAnswers();
        }

        /// <summary>
        /// Handles an area's own Deleted event. It drops the area from the selection (List.Remove
        /// does nothing if the area was not selected), removes it from the canvas and saves the
        /// remaining areas.
        /// </summary>
        private void l_usrTextEditor_Deleted(object p_oSender, EventArgs e)
        {
            ResizableArea l_oTextAnswer = p_oSender as ResizableArea;
            l_collSelectedTextAnswer.Remove(l_oTextAnswer);
            AnswerCanvas.Children.Remove(l_oTextAnswer);
            SaveAnswers();
        }

        /// <summary>
        /// Copies the thumbnail of a registered image to the clipboard. The image id comes from the
        /// text of the context menu's Tag, and nothing is copied when ImageRegistry.FindImage
        /// returns null.
        /// </summary>
        private void btnCopySelectedImageToClipboard_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            MenuItem l_oItem = p_oSender as MenuItem;
            if (l_oItem == null)
                return;
            ContextMenu l_oContextMenu = l_oItem.Parent as ContextMenu;
            if (l_oContextMenu == null)
                return;

            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion != null)
            {
                // The Tag's string form is parsed into a Guid, which is then used to look up the
                // image in ImageRegistry.
                Guid l_iDataImageID = ServiceClasses.ImageUtility.ParseGuidOrEmpty(l_oContextMenu.Tag.ToString());
                DataClass.ImageItem l_oImage = DataClass.ImageRegistry.FindImage(l_iDataImageID);
                if (l_oImage != null)
                    Clipboard.SetImage((BitmapSource)l_oImage.Thumbnail);
            }
        }

        /// <summary>
        /// Builds canvas areas from the JSON list of PageRegion entries in RightAnswers. Each
        /// entry's Bounds give the area's Left, Top, Width and Height, and its PageNumber gives the
        /// role. Unlike SaveAnswers, this does not check the question type.
        /// </summary>
        private void LoadTextAnserVerifications()
        {
            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion != null)
            {
                List<DataClass.PageRegion> l_collTextAnswerTransfers = new List<DataClass.PageRegion>();
                // Any exception thrown while deserializing is swallowed and leaves the empty list
                // in place. Together with the null check below, both bad JSON and a null result
                // give a canvas with no areas.
                try
                {
                    l_collTextAnswerTransfers = JsonConvert.DeserializeObject<List<DataClass.PageRegion>>(l_oCurrentQuestion.RightAnswers);
                }
                catch { }
                if (l_collTextAnswerTransfers != null && l_collTextAnswerTransfers.Count != 0)
                {
                    foreach (DataClass.PageRegion l_oTextAnswerTransfer in l_collTextAnswerTransfers)
                    {
                        ResizableArea l_oTextAnswer = new ResizableArea();
                        l_oTextAnswer.Width = l_oTextAnswerTransfer.Bounds.Width;
                        l_oTextAnswer.Height = l_oTextAnswerTransfer.Bounds.Height;
                        l_oTextAnswer.Tag = l_oTextAnswerTransfer.PageNumber.ToString();
                        // PageNumber 0 becomes an incorrect answer and any other value a correct
                        // one. Example: an entry saved from Tag "1" comes back with Tag "1", the
                        // CorrectAnswer role and the "Correct Answer" tooltip.
                        l_oTextAnswer.Role = l_oTextAnswerTransfer.PageNumber == 0 ? ResizableArea.AreaRole.WrongAnswer : ResizableArea.AreaRole.CorrectAnswer;
                        l_oTextAnswer.ToolTip = l_oTextAnswerTransfer.PageNumber == 0 ? "Incorrect Answer" : "Correct Answer";
                        // These positions are the values SaveAnswers read with Canvas.GetLeft and
                        // Canvas.GetTop, so a save followed by a load puts the areas back in the
                        // same place.
                        Canvas.SetLeft(l_oTextAnswer, l_oTextAnswerTransfer.Bounds.X);
                        Canvas.SetTop(l_oTextAnswer, l_oTextAnswerTransfer.Bounds.Y);
                        l_oTextAnswer.Deleted += l_usrTextEditor_Deleted;
                        l_oTextAnswer.Resized += mResized;
                        l_oTextAnswer.Moved += mResized;
                        AnswerCanvas.Children.Add(l_oTextAnswer);
                    }
                }
            }
        }

        /// <summary>
        /// Handles both Resized and Moved, so each finished move or resize of an area saves all
        /// areas again.
        /// </summary>
        private void mResized(object sender, EventArgs e)
        {
            SaveAnswers();
        }

        /// <summary>
        /// Writes the current areas into the bound question, validates it and returns RightAnswers.
        /// It returns an empty string when no Question2 is bound.
        /// </summary>
        public string SaveAnswers()
        {
            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion != null)
            {
                // Areas are serialized only for Note questions. For other kinds, RightAnswers
                // is left untouched and only validated.
                if (l_oCurrentQuestion.Type == DataClass.QuestionKind.Note)
                {
                    l_oCurrentQuestion.RightAnswers = "";
                    l_oCurrentQuestion.ReadPlainText();
                    // A layout pass runs first so that ActualWidth and ActualHeight reflect Width
                    // or Height values set in code just before, for example by the size buttons or
                    // arrow keys. Without it, stale sizes would be saved.
                    AnswerCanvas.UpdateLayout();
                    List<DataClass.PageRegion> l_collTextAnswerTransfers = new List<DataClass.PageRegion>();
                    // Child 0 is skipped. Each later ContentControl child, which includes every
                    // ResizableArea, becomes one PageRegion.
                    for (int iIndex = 1; iIndex < AnswerCanvas.Children.Count; iIndex++)
                    {
                        ContentControl l_oContainer = AnswerCanvas.Children[iIndex] as ContentControl;
                        if (l_oContainer != null)
                        {
                            // The Tag string goes through ParseIntOrZero, so "1" is saved as
                            // PageNumber 1 and "0" as PageNumber 0.
                            DataClass.PageRegion l_oTemp = new DataClass.PageRegion()
                            {
                                Bounds = new Rect(Canvas.GetLeft(l_oContainer), Canvas.GetTop(l_oContainer), l_oContainer.ActualWidth, l_oContainer.ActualHeight),
                                PageNumber = ServiceClasses.ImageUtility.ParseIntOrZero(l_oContainer.Tag as String)
                            };
                            l_collTextAnswerTransfers.Add(l_oTemp);
                        }
                    }
                    // With no areas this writes an empty JSON array, which
                    // LoadTextAnserVerifications reads back as no areas.
                    l_oCurrentQuestion.RightAnswers = JsonConvert.SerializeObject(l_collTextAnswerTransfers);
                }
                l_oCurrentQuestion.Validate();
                return l_oCurrentQuestion.RightAnswers;
            }
            else
                return "";
        }

        /// <summary>
        /// Starts a band selection at the pointer, with the band at zero size on the press point.
        /// The band only becomes visible once MouseMove sees the pointer move.
        /// </summary>
        private void canvasHost_MouseLeftButtonDown(object p_oSender, MouseButtonEventArgs p_oEventArg)
        {
            l_bStartCapture = true;
            l_pStartPointForRectangle = p_oEventArg.GetPosition(AnswerCanvas);
            SelectionRectangle.Width = 0;
            SelectionRectangle.Height = 0;

            // Shift keeps the current selection, so the next band or click adds to it. Without
            // Shift the list is emptied here, but the on-screen states only update when
            // ClearCheckBoxSelectironFromElements runs on button-up.
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                l_collSelectedTextAnswer.Clear();
            Canvas.SetLeft(SelectionRectangle, l_pStartPointForRectangle.X);
            Canvas.SetTop(SelectionRectangle, l_pStartPointForRectangle.Y);
        }

        /// <summary>
        /// Finishes a selection gesture. MouseLeave also calls it with null arguments. After
        /// choosing areas it hides the band, refreshes every area's selection state and ends the
        /// capture.
        /// </summary>
        private void canvasHost_MouseLeftButtonUp(object p_oSender, MouseButtonEventArgs p_oEventArg)
        {
            if (l_bStartCapture)
            {
                // The band covers the whole drag. An area is selected only when it lies entirely
                // inside the band, so partly covered areas are ignored; one already selected (a
                // Shift drag) is not added again.
                Rect l_oRectangle = new Rect(Canvas.GetLeft(SelectionRectangle),
                                                        Canvas.GetTop(SelectionRectangle),
                                                        SelectionRectangle.ActualWidth,
                                                        SelectionRectangle.ActualHeight);

                // Child 0 is skipped, as in the other canvas loops, and only ResizableArea
                // children can be selected.
                for (int iIndex = 1; iIndex < AnswerCanvas.Children.Count; iIndex++)
                {
                    ResizableArea l_oTextAnswer = AnswerCanvas.Children[iIndex] as ResizableArea;
                    if (l_oTextAnswer != null)
                    {
                        Rect l_oTextAnswerArea = new Rect(Canvas.GetLeft(l_oTextAnswer),
                                                                        Canvas.GetTop(l_oTextAnswer),
                                                                        l_oTextAnswer.ActualWidth,
                                                                        l_oTextAnswer.ActualHeight);
                        if (l_oRectangle.Contains(l_oTextAnswerArea) && !l_collSelectedTextAnswer.Contains(l_oTextAnswer))
                            l_collSelectedTextAnswer.Add(l_oTextAnswer);
                    }
                }
            }
            else
            {
                // Reached only when no band was started. It selects the area under the pointer.
                // When the call comes from MouseLeave the arguments are null, so this step is
                // skipped and only the cleanup below runs.
                if (p_oEventArg != null)
                {
                    for (int iIndex = 1; iIndex < AnswerCanvas.Children.Count; iIndex++)
                    {
                        ResizableArea l_oTextAnswer = AnswerCanvas.Children[iIndex] as ResizableArea;
                        if (l_oTextAnswer != null)
                        {
                            Rect l_oTextAnswerArea = new Rect(Canvas.GetLeft(l_oTextAnswer),
                                                                            Canvas.GetTop(l_oTextAnswer),
                                                                            l_oTextAnswer.ActualWidth,
                                                                            l_oTextAnswer.ActualHeight);
                            if (l_oTextAnswerArea.Contains(p_oEventArg.GetPosition(AnswerCanvas)) && !l_collSelectedTextAnswer.Contains(l_oTextAnswer))
                                l_collSelectedTextAnswer.Add(l_oTextAnswer);

                        }
                    }
                }
            }
            // The band is hidden after every gesture, whatever was selected, and the capture flag
            // is reset last, so later mouse moves no longer resize the band.
            SelectionRectangle.Visibility = Visibility.Collapsed;
            ClearCheckBoxSelectironFromElements();
            l_bStartCapture = false;
        }

        /// <summary>
        /// Gives every ResizableArea from child 1 onward the Selected or None state, depending on
        /// whether it is in the selection list. The first listed area is then raised to
        /// HeadSelected to show that it is the reference for alignment and sizing.
        /// </summary>
        private void ClearCheckBoxSelectironFromElements()
        {
            for (int iIndex = 1; iIndex < AnswerCanvas.Children.Count; iIndex++)
            {
                ResizableArea l_oTextAnswer = AnswerCanvas.Children[iIndex] as ResizableArea;
                ClearSelectedItemFromTextAnswer(l_oTextAnswer);
            }

            if (0 < l_collSelectedTextAnswer.Count)
            {
                // Entry 0 is the area the alignment, size and stacking buttons measure against, so
                // it gets its own visual state.
                l_collSelectedTextAnswer[0].State = ResizableArea.SelectionState.HeadSelected;
            }
        }

        /// <summary>
        /// Sets one area's visual state from the selection list alone: Selected if the list
        /// contains it, otherwise None.
        /// </summary>
        private void ClearSelectedItemFromTextAnswer(ResizableArea p_oTextAnswer)
        {
            if (l_collSelectedTextAnswer.Contains(p_oTextAnswer))
            {
                p_oTextAnswer.State = ResizableArea.SelectionState.Selected;
            }
            else
            {
                p_oTextAnswer.State = ResizableArea.SelectionState.None;
            }
        }

        /// <summary>
        /// While a band is being dragged, keeps the band spanning from the press point to the
        /// pointer in whichever direction the pointer has moved.
        /// </summary>
        private void canvasHost_MouseMove(object p_oSender, MouseEventArgs p_oEventArg)
        {
            if (l_bStartCapture)
            {
                Point pointCurrentPoint = p_oEventArg.GetPosition(AnswerCanvas);
                double l_dWidthDistance = pointCurrentPoint.X - l_pStartPointForRectangle.X;
                double l_dHeightDistance = pointCurrentPoint.Y - l_pStartPointForRectangle.Y;

                // Dragging left or up moves the band's origin to the pointer and uses the absolute
                // distance, so Width and Height stay positive. Example: a start of (100, 80) with
                // the pointer at (60, 120) gives Left 60, Width 40, Top 80 and Height 40. Dragging
                // right or down puts the origin back at the start point. A zero distance leaves
                // that axis unchanged.
                if (l_dWidthDistance > 0)
                {
                    Canvas.SetLeft(SelectionRectangle, l_pStartPointForRectangle.X);
                    SelectionRectangle.Width = l_dWidthDistance;
                }
                else if (l_dWidthDistance < 0)
                {
                    Canvas.SetLeft(SelectionRectangle, pointCurrentPoint.X);
                    SelectionRectangle.Width = -l_dWidthDistance;
                }

                if (l_dHeightDistance > 0)
                {
                    Canvas.SetTop(SelectionRectangle, l_pStartPointForRectangle.Y);
                    SelectionRectangle.Height = l_dHeightDistance;
                }
                else if (l_dHeightDistance < 0)
                {
                    Canvas.SetTop(SelectionRectangle, pointCurrentPoint.Y);
                    SelectionRectangle.Height = -l_dHeightDistance;
                }
                // The band is shown only here, so a press and release without movement never makes
                // it visible.
                SelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Treats leaving the canvas host as releasing the button. A drag that ends outside still
        /// finishes its band selection and clears the capture flag.
        /// </summary>
        private void canvasHost_MouseLeave(object p_oSender, MouseEventArgs p_oEventArg)
        {
            canvasHost_MouseLeftButtonUp(p_oSender, null);
        }

        /// <summary>
        /// Aligns the selected areas according to the button's Tag, then saves. Top and Left copy
        /// the reference area's edge, Bottom and Right use the furthest edge found among all
        /// selected areas, and VCenter and HCenter center every area on a value from
        /// CanvasLayoutHelper. If nothing is selected or the sender is not a Button, nothing
        /// happens and nothing is saved.
        /// </summary>
        private void btnClickAlignmentSelectedElement_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            Button l_oButton = p_oSender as Button;
            if (l_oButton != null && 0 < l_collSelectedTextAnswer.Count)
            {
                if ((l_oButton.Tag as String) == "Top")
                {
                    ResizableArea l_oTextAnserFirstInCollection = l_collSelectedTextAnswer[0];
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                    {
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnserFirstInCollection));
                    }
                }
                else if ((l_oButton.Tag as String) == "Bottom")
                {
                    ResizableArea l_oTextAnswerFirstInCollection = l_collSelectedTextAnswer[0];
                    // Canvas Y grows downward, so the lowest edge is the largest Top +
                    // ActualHeight. Example: areas at Top 10 with height 20 (bottom 30) and Top 50
                    // with height 40 (bottom 90) both end with bottom 90, so their Tops become 70
                    // and 50.
                    double l_dLowestY = l_oTextAnswerFirstInCollection.ActualHeight + Canvas.GetTop(l_oTextAnswerFirstInCollection);
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                    {
                        double l_dLocalY = Canvas.GetTop(l_oTextAnswer) + l_oTextAnswer.ActualHeight;
                        if (l_dLocalY > l_dLowestY)
                            l_dLowestY = l_dLocalY;
                    }
                    foreach (ResizableArea l_oTextedit in l_collSelectedTextAnswer)
                    {
                        Canvas.SetTop(l_oTextedit, l_dLowestY - l_oTextedit.ActualHeight);
                    }
                }
                else if ((l_oButton.Tag as String) == "Left")
                {
                    ResizableArea l_oTextAnswerFirstInCollection = l_collSelectedTextAnswer[0];
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                    {
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswerFirstInCollection));
                    }
                }
                else if ((l_oButton.Tag as String) == "Right")
                {
                    ResizableArea l_oTextAnswerFirstInCollection = l_collSelectedTextAnswer[0];
                    // The variables named for Y hold right edges in this branch. Example: an area
                    // at Left 20 with width 30 and one at Left 100 with width 10 both get right
                    // edge 110, so their Lefts become 80 and 100.
                    double l_dLowestY = l_oTextAnswerFirstInCollection.ActualWidth + Canvas.GetLeft(l_oTextAnswerFirstInCollection);
                    foreach (ResizableArea l_oTextAnswerEditor in l_collSelectedTextAnswer)
                    {
                        double l_dLocalY = Canvas.GetLeft(l_oTextAnswerEditor) + l_oTextAnswerEditor.ActualWidth;
                        if (l_dLocalY > l_dLowestY)
                            l_dLowestY = l_dLocalY;
                    }
                    foreach (ResizableArea l_oTextAnswerEditor in l_collSelectedTextAnswer)
                    {
                        Canvas.SetLeft(l_oTextAnswerEditor, l_dLowestY - l_oTextAnswerEditor.ActualWidth);
                    }
                }
                else if ((l_oButton.Tag as String) == "VCenter")
                {
                    // Each area is centered vertically on the returned value. Example: with a
                    // value of 100, an area 40 high gets Top 80.
                    double l_dAveregeVError = ServiceClasses.CanvasLayoutHelper.GetVerticalCenter(l_collSelectedTextAnswer);
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                    {
                        Canvas.SetTop(l_oTextAnswer, l_dAveregeVError - l_oTextAnswer.ActualHeight / 2);
                    }
                }
                else if ((l_oButton.Tag as String) == "HCenter")
                {
                    // Each area is centered horizontally on the returned value. Example: with a
                    // value of 200, an area 60 wide gets Left 170.
                    double l_dAveregeHError = ServiceClasses.CanvasLayoutHelper.GetHorizontalCenter(l_collSelectedTextAnswer);
                    foreach (ResizableArea l_oTexteditor in l_collSelectedTextAnswer)
                    {
                        Canvas.SetLeft(l_oTexteditor, l_dAveregeHError - l_oTexteditor.ActualWidth / 2);
                    }
                }
                SaveAnswers();
            }
        }

        /// <summary>
        /// Gives every selected area the reference area's actual width, height or both, depending
        /// on the button's Tag, then saves. ResizableArea derives from ContentControl, which is why
        /// these loops can use that type.
        /// </summary>
        private void btnClickAlignmentSize_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            Button l_oButton = p_oSender as Button;
            if (l_oButton != null && 0 < l_collSelectedTextAnswer.Count)
            {
                if ((l_oButton.Tag as String) == "Width")
                {
                    ContentControl l_oContainerFirstInCollection = l_collSelectedTextAnswer[0];
                    foreach (ContentControl l_oContainer in l_collSelectedTextAnswer)
                    {
                        l_oContainer.Width = l_oContainerFirstInCollection.ActualWidth;
                    }
                }
                else if ((l_oButton.Tag as String) == "Height")
                {
                    ContentControl l_oContainerFirstInCollection = l_collSelectedTextAnswer[0];
                    foreach (ContentControl l_oContainer in l_collSelectedTextAnswer)
                    {
                        l_oContainer.Height = l_oContainerFirstInCollection.ActualHeight;
                    }
                }
                else if ((l_oButton.Tag as String) == "Both")
                {
                    ContentControl l_oContainerFirstInCollection = l_collSelectedTextAnswer[0];
                    foreach (ContentControl l_oContainer in l_collSelectedTextAnswer)
                    {
                        l_oContainer.Width = l_oContainerFirstInCollection.ActualWidth;
                        l_oContainer.Height = l_oContainerFirstInCollection.ActualHeight;
                    }
                }
                SaveAnswers();
            }
        }

        /// <summary>
        /// Removes every selected area from the canvas, empties the selection and saves what is
        /// left. The inner scan stops before child 0, so that child is never removed here.
        /// </summary>
        private void btnDeleteSelectedElements_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            foreach (ContentControl l_oContainer in l_collSelectedTextAnswer)
            {
                // The scan runs from the end so that RemoveAt does not shift the children it has
                // yet to compare.
                for (int iIndex = AnswerCanvas.Children.Count - 1; iIndex > 0; iIndex--)
                {
                    if (l_oContainer == AnswerCanvas.Children[iIndex])
                        AnswerCanvas.Children.RemoveAt(iIndex);
                }
            }
            l_collSelectedTextAnswer.Clear();
            SaveAnswers();
        }

        /// <summary>
        /// Despite its name, saves the right-clicked image to a file. The menu's Tag must hold the
        /// Image that rtbForQyestion_RequestContextMenu stored there. The dialog suggests a file
        /// name built by the selected exam.
        /// </summary>
        private void btnCopySelectedToImagesClipboard_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            MenuItem l_oItem = p_oSender as MenuItem;
            if (l_oItem == null)
                return;
            ContextMenu l_oContextMenu = l_oItem.Parent as ContextMenu;
            if (l_oContextMenu == null || l_oContextMenu.Tag as Image == null)
                return;

            SaveFileDialog l_oSaveFileDialog = new SaveFileDialog()
            {
                DefaultExt = Properties.Resources.Extension_Jpg,
                FileName = DataClass.AppState.Instance.SelectedExam.BuildFileName(),
                Filter = Properties.Resources.DialogFilter_JpgPng,
            };

            // Nothing is written if the user cancels the dialog.
            if ((bool)l_oSaveFileDialog.ShowDialog())
            {
                // The extension is compared with the PNG resource, ignoring case. Any other result
                // is saved as JPEG.
                if (string.Equals(System.IO.Path.GetExtension(l_oSaveFileDialog.FileName), Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                    ServiceClasses.ImageHelper.SaveAsPng(l_oContextMenu.Tag as Image, l_oSaveFileDialog.FileName);
                else
                    ServiceClasses.ImageHelper.SaveAsJpeg(l_oContextMenu.Tag as Image, l_oSaveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Scales the right-clicked image by a factor read from the clicked item's Tag, using the
        /// same factor for width and height.
        /// </summary>
        private void btnCopySelectedToImagesClipboardWithMaxSize_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            MenuItem l_oItem = p_oSender as MenuItem;
            // This item sits one level down in a submenu, so the ContextMenu holding the Image is
            // the parent of the parent MenuItem.
            if (l_oItem == null || (p_oSender as MenuItem).Parent as MenuItem == null)
                return;
            ContextMenu l_oContextMenu = ((p_oSender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
            if (l_oContextMenu == null || l_oContextMenu.Tag as Image == null)
                return;
            // The factor comes from the item's Tag text through ParseLocalizedDouble and is then
            // applied to the Image control.
            double l_dImageScale = ServiceClasses.ImageUtility.ParseLocalizedDouble(l_oItem.Tag as string);
            ServiceClasses.ImageHelper.ScaleImageControl(l_oContextMenu.Tag as Image, l_dImageScale, l_dImageScale);
        }

        /// <summary>
        /// Cuts the selection in the editor named by the item's Tag, "Question" or "Explanation".
        /// Any other Tag does nothing. MIQyestionsCopy_Click and MIQyestionsPaste_Click use the
        /// same Tag values for copy and paste.
        /// </summary>
        private void MIQyestionsQyestion_Click(object p_oSender, EventArgs e)
        {
            MenuItem l_oMenuItem = p_oSender as MenuItem;
            if (l_oMenuItem == null)
                return;
            if (l_oMenuItem.Tag as String == "Question")
                QuestionEditor.Cut();
            if (l_oMenuItem.Tag as String == "Explanation")
                ExplanationEditor.Cut();
        }

        private void MIQyestionsCopy_Click(object p_oSender, EventArgs e)
        {
            MenuItem l_oMenuItem = p_oSender as MenuItem;
            if (l_oMenuItem == null)
                return;
            if (l_oMenuItem.Tag as String == "Question")
                QuestionEditor.Copy();
            if (l_oMenuItem.Tag as String == "Explanation")
                ExplanationEditor.Copy();
        }

        private void MIQyestionsPaste_Click(object p_oSender, EventArgs e)
        {
            MenuItem l_oMenuItem = p_oSender as MenuItem;
            if (l_oMenuItem == null)
                return;
            if (l_oMenuItem.Tag as String == "Question")
                QuestionEditor.Paste();
            if (l_oMenuItem.Tag as String == "Explanation")
                ExplanationEditor.Paste();
        }

        /// <summary>
        /// Replaces the editor's normal context menu only when the right-click lands on an image.
        /// It stores the hit visual in the menu's Tag, which is where the image menu handlers read
        /// it from. Right-clicks anywhere else are left unhandled, so the default menu behavior
        /// still applies.
        /// </summary>
        private void rtbForQyestion_RequestContextMenu(object p_oSender, ContextMenuEventArgs p_oEventArg)
        {
            DocumentRichTextBox l_oRtb = p_oSender as DocumentRichTextBox;
            // The hit test uses the current mouse position relative to the editor that raised the
            // event, so it finds the innermost visual under the pointer.
            System.Windows.Media.HitTestResult l_oResult = System.Windows.Media.VisualTreeHelper.HitTest(l_oRtb, Mouse.GetPosition(l_oRtb));
            if (l_oResult != null && l_oResult.VisualHit as Image != null)
            {
                // The explanation editor gets the explanation menu resource, and any other sender
                // gets the question menu.
                ContextMenu l_oMenu = (ContextMenu)(this.FindResource(l_oRtb == ExplanationEditor ? "rtbContextMenuExplanation" : "rtbContextMenuQuestion"));
                l_oMenu.Tag = l_oResult.VisualHit;
                l_oMenu.IsOpen = true;
                p_oEventArg.Handled = true;
            }
        }

        /// <summary>
        /// Registers the right-clicked image's source with ImageRegistry and makes the result the
        /// question's main image by storing the returned id in ImageId. The source must be a
        /// BitmapImage for the cast to succeed.
        /// </summary>
        private void btnSetCopiedImageToSelectedImage_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            MenuItem l_oItem = p_oSender as MenuItem;
            if (l_oItem == null)
                return;
            ContextMenu l_oContextMenu = l_oItem.Parent as ContextMenu;
            if (l_oContextMenu == null || l_oContextMenu.Tag as Image == null)
                return;

            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion != null)
            {
                Image l_oImage = l_oContextMenu.Tag as Image;
                // The id stored in ImageId is the value Register returns for this source.
                Guid l_iDataImageID = DataClass.ImageRegistry.Register((BitmapImage)l_oImage.Source);
                l_oCurrentQuestion.ImageId = l_iDataImageID;
                // This makes QuestionImage re-read Image through its binding after the value is
                // set in code.
                QuestionImage.GetBindingExpression(Image.SourceProperty).UpdateTarget();
            }
        }

        /// <summary>
        /// Removes the right-clicked image from the question's Dependencies.Images, using the id
        /// that ImageRegistry.Register returns for the image's source.
        /// </summary>
        private void btnRemoveSelectedImage_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            MenuItem l_oItem = p_oSender as MenuItem;
            if (l_oItem == null)
                return;
            ContextMenu l_oContextMenu = l_oItem.Parent as ContextMenu;
            if (l_oContextMenu == null || l_oContextMenu.Tag as Image == null)
                return;

            DataClass.Question2 l_oCurrentQuestion = DataContext as DataClass.Question2;
            if (l_oCurrentQuestion != null)
            {
                Image l_oImage = l_oContextMenu.Tag as Image;
                l_oCurrentQuestion.Dependencies.Images.Remove(DataClass.ImageRegistry.Register((BitmapImage)l_oImage.Source));
            }
        }

        private void ToDownOrToRight_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            Button l_oButton = p_oSender as Button;
            if (l_oButton != null && 0 < l_collSelectedTextAnswer.Count)
            {
                if ((l_oButton.Tag as String) == "ToDown")
                {
                    ResizableArea l_oTextAnswerFirstInCollection = l_collSelectedTextAnswer[0];
                    int l_iIndex = 0;
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                    {
                        l_oTextAnswer.Width = l_oTextAnswerFirstInCollection.ActualWidth;
                        l_oTextAnswer.Height = l_oTextAnswerFirstInCollection.ActualHeight;
                        // Example: with the reference at Left 20, Top 100 and height 30, the
                        // second selected area goes to Top 130 and the third to Top 160, all at
                        // Left 20.
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnswerFirstInCollection) + l_iIndex++ * l_oTextAnswerFirstInCollection.ActualHeight);
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswerFirstInCollection));
                    }
                }
                else if ((l_oButton.Tag as String) == "ToRight")
                {
                    ResizableArea l_oTextAnswerFirstInCollection = l_collSelectedTextAnswer[0];
                    int l_iIndex = 0;
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                    {
                        l_oTextAnswer.Width = l_oTextAnswerFirstInCollection.ActualWidth;
                        l_oTextAnswer.Height = l_oTextAnswerFirstInCollection.ActualHeight;
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswerFirstInCollection) + l_iIndex++ * l_oTextAnswerFirstInCollection.ActualWidth);
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnswerFirstInCollection));
                    }
                }
                SaveAnswers();
            }
        }

        /// <summary>
        /// Arrow keys move or resize the selected areas. Plain arrows move by 1, Ctrl moves by 5,
        /// Shift resizes by 1, and Shift+Ctrl resizes by 5. Left and Up shrink, Right and Down
        /// grow. Only the left Shift and left Ctrl keys are checked.
        /// </summary>
        private void imagesQyestionHost_PreviewKeyDown(object p_oSender, KeyEventArgs p_oEventArg)
        {
            bool l_bIsChanged = false;
            if (p_oEventArg.Key == Key.Left)
            {
                // Shrinking stops at a floor. Shift+Ctrl steps by 5 only while the size is above
                // 15, so it stays above 10. Example: a width of 18 goes to 13 and then stops.
                // Plain Shift steps by 1 only while the size is above 10.
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        if (15 < l_oTextAnswer.Width)
                            l_oTextAnswer.Width -= 5;
                    // The flag is set in each arrow branch, even when the selection is empty or no
                    // size changed, so every arrow press leads to a save.
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        if (10 < l_oTextAnswer.Width)
                            l_oTextAnswer.Width--;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswer) - 5);
                    l_bIsChanged = true;
                }
                else
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswer) - 1);
                    l_bIsChanged = true;
                }
            }
            else if (p_oEventArg.Key == Key.Right)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        l_oTextAnswer.Width += 5;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        l_oTextAnswer.Width++;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswer) + 5);
                    l_bIsChanged = true;
                }
                else
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetLeft(l_oTextAnswer, Canvas.GetLeft(l_oTextAnswer) + 1);
                    l_bIsChanged = true;
                }
            }

            if (p_oEventArg.Key == Key.Up)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        if (15 < l_oTextAnswer.Height)
                            l_oTextAnswer.Height -= 5;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        if (10 < l_oTextAnswer.Height)
                            l_oTextAnswer.Height--;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnswer) - 5);
                    l_bIsChanged = true;
                }
                else
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnswer) - 1);
                    l_bIsChanged = true;
                }
            }
            else if (p_oEventArg.Key == Key.Down)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        l_oTextAnswer.Height += 5;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        l_oTextAnswer.Height++;
                    l_bIsChanged = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnswer) + 5);
                    l_bIsChanged = true;
                }
                else
                {
                    foreach (ResizableArea l_oTextAnswer in l_collSelectedTextAnswer)
                        Canvas.SetTop(l_oTextAnswer, Canvas.GetTop(l_oTextAnswer) + 1);
                    l_bIsChanged = true;
                }
            }
            if (l_bIsChanged)
                SaveAnswers();
            // Handled is set for every key that reaches this handler, arrow or not, so the routed
            // key event goes no further.
            p_oEventArg.Handled = true;
        }

        /// <summary>
        /// Stores the preview row's height in AppState.PreviewWidth once a splitter drag ends, so
        /// QyestionControl_DataContextChanged can restore it for the next question.
        /// </summary>
        private void gridSplitterQyestionEditorControlSection_DragCompleted(object p_oSender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            RowDefinition l_oRow = QuestionGrid.RowDefinitions[1];
            if (l_oRow != null)
                DataClass.AppState.Instance.PreviewWidth = l_oRow.Height.Value;
        }

        /// <summary>
        /// Opens a modal zoom window showing the right-clicked image. The window belongs to the
        /// main window, and the menu structure is nested as in the scale handler.
        /// </summary>
        private void btnOpenZoomWindow_Click(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            MenuItem l_oItem = p_oSender as MenuItem;
            if (l_oItem == null || (p_oSender as MenuItem).Parent as MenuItem == null)
                return;
            ContextMenu l_oContextMenu = ((p_oSender as MenuItem).Parent as MenuItem).Parent as ContextMenu;
            if (l_oContextMenu == null || l_oContextMenu.Tag as Image == null)
                return;

            Windows.ImageZoomWindow l_oZoomImageWindow = new Windows.ImageZoomWindow();
            l_oZoomImageWindow.Owner = (System.Windows.Window)DataClass.AppState.Instance.MainWindow;
            l_oZoomImageWindow.SourceImage.Source = (l_oContextMenu.Tag as Image).Source;
            l_oZoomImageWindow.ShowDialog();
            // A selected zoom of 1 means no change. Any other value scales the Image control by
            // that factor on both axes.
            if (1 != l_oZoomImageWindow.SelectedZoom)
                ServiceClasses.ImageHelper.ScaleImageControl(l_oContextMenu.Tag as Image, l_oZoomImageWindow.SelectedZoom, l_oZoomImageWindow.SelectedZoom);
        }

        /// <summary>
        /// Gives both editors new, empty documents when the control unloads. The previous documents
        /// are released from these editors, which matters because WPF lets a FlowDocument sit in
        /// only one RichTextBox at a time.
        /// </summary>
        private void QyestionControl_Unloaded(object p_oSender, RoutedEventArgs p_oEventArg)
        {
            QuestionEditor.Document = new System.Windows.Documents.FlowDocument();
            ExplanationEditor.Document = new System.Windows.Documents.FlowDocument();
        }

        /// <summary>
        /// Calls AppState.EnableTestMode whenever the question editor reports at least one text
        /// change.
        /// </summary>
        private void rtbForQyestion_TextChanged(object p_oSender, TextChangedEventArgs p_oEventArg)
        {
            if (0 < p_oEventArg.Changes.Count)
            {
                DataClass.AppState.EnableTestMode();
            }
        }

        /// <summary>
        /// Does the same for the explanation editor: calls AppState.EnableTestMode whenever at
        /// least one text change is reported.
        /// </summary>
        private void rtbForExplanation_TextChanged(object p_oSender, TextChangedEventArgs p_oEventArg)
        {
            if (0 < p_oEventArg.Changes.Count)
            {
                DataClass.AppState.EnableTestMode();
            }
        }
    }
}
