/*
 * Edits the layout of a question image on DrawingCanvas and stores that layout as JSON in the
 * question's RightAnswers. The canvas holds loose ResizableArea boxes and MappingCanvas groups,
 * where each group has one source area and its target areas. When the DataContext changes,
 * ClearList rebuilds the canvas from that JSON. Each add, delete, move, resize, align, size or
 * arrow-key change ends in SaveLayout, which for Footer questions writes the canvas back and crops
 * the source region of the question image into each target. A rubber-band drag or a click fills
 * _selectedAreas, and the alignment and size commands take their reference from its first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for ImageLayoutEditor.xaml
    /// </summary>
    public partial class ImageLayoutEditor : UserControl
    {
        /// <summary>
        /// Ordered selection. Entry 0 is the head: RestoreJsonSerializeObject marks it
        /// HeadSelected, and the align, size and arrange commands copy from it. Mouse-up removes
        /// repeats with Distinct. The delete handlers take controls out of this list before taking
        /// them off the canvas, because keyboard and align commands loop over the list and would
        /// otherwise still act on controls that are gone.
        /// </summary>
        private List<ResizableArea> _selectedAreas = new List<ResizableArea>();

        /// <summary>
        /// True only from a left-button press on the scroll viewer until the next mouse-up or
        /// mouse-leave. MouseMove grows the selection rectangle only while it is set, and mouse-up
        /// uses it to choose between rectangle selection and click selection.
        /// </summary>
        private bool _selectMode = false;

        public ImageLayoutEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Restores the splitter's lower row height from shared app state, which grid_DragCompleted
        /// writes back after each drag, so the height carries over from one question to the next.
        /// Then it rebuilds the canvas for the new context.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RowDefinition bottomRow = SplitGrid.RowDefinitions[1];

            if (bottomRow != null)
                bottomRow.Height = new GridLength(DataClass.AppState.Instance.PreviewWidth, GridUnitType.Pixel);

            // Clears before the type check, so a context that is not a Question2 leaves an empty
            // canvas rather than the previous question's areas.
            ClearItems();

            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question == null)
                return;

            // ClearList clears the canvas again and recreates areas and groups from the question's
            // RightAnswers JSON.
            ClearList();
        }

        /// <summary>
        /// Empties the selection and removes only MappingCanvas and ResizableArea children, so any
        /// other child of DrawingCanvas stays. The loop runs from the end so that RemoveAt does not
        /// shift children the loop has yet to visit.
        /// </summary>
        private void ClearItems()
        {
            _selectedAreas.Clear();

            for (int i = DrawingCanvas.Children.Count - 1; i >= 0; i--)
                if (DrawingCanvas.Children[i] is MappingCanvas || DrawingCanvas.Children[i] is ResizableArea)
                    DrawingCanvas.Children.RemoveAt(i);
        }

        /// <summary>
        /// Does nothing without a Question2 or when the picker returns null. Otherwise it registers
        /// the image, stores the returned id on the question and calls SaveLayout so the stored
        /// layout is written again.
        /// </summary>
        private void btnFunctionInsertPicture_Click(object sender, RoutedEventArgs e)
        {
            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question == null)
                return;

            System.Windows.Media.Imaging.BitmapImage image = ServiceClasses.UiHelper.PickImageFromFile();
            if (image == null)
                return;

            System.Guid imageId = ExamCreator.DataClass.ImageRegistry.Register(image);

            question.ImageId = imageId;

            SaveLayout();
        }

        /// <summary>
        /// Puts every loose area back to 50×50 at (30,30). For each group it calls ArrangeAreas and
        /// then moves the group's source area to (30,30). All reset items end up stacked at the
        /// same canvas point. SaveLayout then stores the result.
        /// </summary>
        private void btnFunctionUpdate_Click(object sender, RoutedEventArgs e)
        {
            foreach (Object child in this.DrawingCanvas.Children)
            {
                if (child is ExamCreator.Controls.ResizableArea)
                {
                    ExamCreator.Controls.ResizableArea area = child as ExamCreator.Controls.ResizableArea;
                    area.Width = 50;
                    area.Height = 50;
                    Canvas.SetLeft(area, 30);
                    Canvas.SetTop(area, 30);
                    area.UpdateLayout();
                }
                else if (child is ExamCreator.Controls.MappingCanvas)
                {
                    ExamCreator.Controls.MappingCanvas group = child as ExamCreator.Controls.MappingCanvas;
                    group.ArrangeAreas();
                    Canvas.SetLeft(group.SourceArea, 30);
                    Canvas.SetTop(group.SourceArea, 30);
                    group.UpdateLayout();
                }
            }
            SaveLayout();
        }

        private void btnFunctionAddColumn_Click(object sender, RoutedEventArgs e)
        {
            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question == null)
                return;

            // The new group's target is offset by both scroll offsets and its source only by the
            // vertical one, so the pair appears near the visible part of the canvas. For example,
            // at scroll (200,400) the target starts at (300,430) and the source at (30,430), each
            // 50×50.
            List<DataClass.Bounds> targets = new List<DataClass.Bounds>();
            targets.Add(new DataClass.Bounds(100 + CanvasScroller.HorizontalOffset, 30 + CanvasScroller.VerticalOffset, 50, 50));

            MappingCanvas group = new MappingCanvas();

            group.SourceImage = question.Image;

            group.AddSourceArea(
                              new DataClass.Bounds(30, 30 + CanvasScroller.VerticalOffset, 50, 50)
                            , targets
                            , question.Image);

            // Deleted removes the whole group through ME_ColumnDeleted, and Changed saves the
            // layout through ME_ItemChanged, the same way loose areas report moves and resizes.
            group.Deleted += ME_ColumnDeleted;
            group.Changed += ME_ItemChanged;

            this.DrawingCanvas.Children.Add(group);

            group.UpdateLayout();

            SaveLayout();
        }

        /// <summary>
        /// A sender that is not a MappingCanvas is ignored. The group's source and every target
        /// leave the selection before the group leaves the canvas, so no later command acts on
        /// them. Then the layout is saved without them.
        /// </summary>
        private void ME_ColumnDeleted(object sender, EventArgs e)
        {
            ExamCreator.Controls.MappingCanvas group = sender as ExamCreator.Controls.MappingCanvas;
            if (group != null)
            {
                _selectedAreas.Remove(group.SourceArea);

                foreach (Controls.ResizableArea target in group.TargetAreas)
                    _selectedAreas.Remove(target);

                this.DrawingCanvas.Children.Remove(group);
                SaveLayout();
            }
        }

        /// <summary>
        /// Adds a loose 50×50 area with the WrongAnswer role at (30,30) plus the current scroll
        /// offsets. At scroll (0,250) it lands at (30,280). Its Moved and Resized events each
        /// trigger a save, and Deleted removes it through ME_Deleted.
        /// </summary>
        private void btnFunctionAddItem_Click(object sender, RoutedEventArgs e)
        {
            ExamCreator.Controls.ResizableArea area = new Controls.ResizableArea()
            {
                Role = Controls.ResizableArea.AreaRole.WrongAnswer,
                Width = 50,
                Height = 50
            };
            area.ToolTip = ExamCreator.Properties.Resources.Tooltip_Empty_Target_Place;
            area.Deleted += ME_Deleted;
            area.Moved += ME_ItemChanged;
            area.Resized += ME_ItemChanged;
            this.DrawingCanvas.Children.Add(area);

            Canvas.SetLeft(area, 30 + CanvasScroller.HorizontalOffset);
            Canvas.SetTop(area, 30 + CanvasScroller.VerticalOffset);

            area.UpdateLayout();

            SaveLayout();
        }

        /// <summary>
        /// Shared handler for area moves and resizes and for group changes, so every such edit
        /// rewrites RightAnswers straight away.
        /// </summary>
        private void ME_ItemChanged(object sender, EventArgs e)
        {
            SaveLayout();
        }

        /// <summary>
        /// Drops the area from the selection first, then from the canvas, then saves, so the
        /// selection never refers to a removed area.
        /// </summary>
        void ME_Deleted(object sender, EventArgs e)
        {
            ExamCreator.Controls.ResizableArea area = sender as ExamCreator.Controls.ResizableArea;
            _selectedAreas.Remove(area);
            this.DrawingCanvas.Children.Remove(area);
            SaveLayout();
        }

        /// <summary>
        /// The context menu's Tag carries the image id as text. ParseGuidOrEmpty turns it into a
        /// Guid, and ImageRegistry.FindImage looks it up. When the lookup finds an entry, its
        /// thumbnail is placed on the clipboard. The handler only runs while the DataContext is a
        /// Question2.
        /// </summary>
        private void btnFunctionCopy_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;
            if (cm == null)
                return;

            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question != null)
            {
                Guid id = ExamCreator.ServiceClasses.ImageUtility.ParseGuidOrEmpty(cm.Tag.ToString());

                var item = DataClass.ImageRegistry.FindImage(id);
                if (item != null)
                    System.Windows.Clipboard.SetImage((BitmapSource)item.Thumbnail);
            }
        }

        /// <summary>
        /// Inverse of SaveLayout: the root Items become loose areas, and each section in Children
        /// becomes a group whose Item is the source and whose Items are the targets. ClearList
        /// itself does not call SaveLayout, so loading does not rewrite RightAnswers.
        /// </summary>
        private void ClearList()
        {
            ClearItems();
            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question != null)
            {
                ExamCreator.DataClass.SectionNode layout = null;
                // Any exception from deserializing is swallowed and layout stays null, so
                // malformed RightAnswers text leaves the canvas empty instead of raising an error.
                try
                {
                    layout = Newtonsoft.Json.JsonConvert.DeserializeObject<ExamCreator.DataClass.SectionNode>(question.RightAnswers);
                }
                catch
                {
                }

                if (layout != null)
                {
                    foreach (DataClass.Bounds bounds in layout.Items)
                    {
                        // Restored loose areas always get the WrongAnswer role, with the width,
                        // height and position taken from the stored bounds.
                        ExamCreator.Controls.ResizableArea area = new Controls.ResizableArea()
                        {
                            Role = Controls.ResizableArea.AreaRole.WrongAnswer,
                            Width = bounds.Width,
                            Height = bounds.Height
                        };
                        area.ToolTip = "Empty Target Place";
                        area.Deleted += ME_Deleted;
                        area.Resized += ME_ItemChanged;
                        area.Moved += ME_ItemChanged;
                        this.DrawingCanvas.Children.Add(area);

                        Canvas.SetLeft(area, bounds.X);
                        Canvas.SetTop(area, bounds.Y);
                    }

                    foreach (ExamCreator.DataClass.SectionNode section in layout.Children)
                    {
                        // Each group sits at (0,0) on the canvas. Its stored source and target
                        // bounds go to AddSourceArea as they were saved, and it gets the same
                        // delete and change handlers as a newly added group.
                        ExamCreator.Controls.MappingCanvas group = new Controls.MappingCanvas();

                        group.SourceImage = question.Image;

                        group.Deleted += ME_ColumnDeleted;
                        group.Changed += ME_ItemChanged;
                        this.DrawingCanvas.Children.Add(group);

                        Canvas.SetLeft(group, 0);
                        Canvas.SetTop(group, 0);
                        group.AddSourceArea(
                            section.Item,
                            section.Items,
                            question.Image);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds RightAnswers only for Footer questions. For any other kind RightAnswers is left
        /// as it is, but Validate still runs. The method returns the question's RightAnswers, or an
        /// empty string when there is no Question2.
        /// </summary>
        public string SaveLayout()
        {
            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question != null)
            {
                if (question.Type == DataClass.QuestionKind.Footer)
                {
                    question.RightAnswers = "";
                    question.ReadPlainText();

                    // Before anything is read, every target in a group takes its source's size. A
                    // source of 80×40 with a target of 50×50 leaves the target at 80×40, so saved
                    // targets always match their source's dimensions.
                    foreach (Object child in this.DrawingCanvas.Children)
                    {
                        if (child is MappingCanvas)
                        {
                            MappingCanvas group = child as MappingCanvas;
                            if (group != null)
                            {
                                foreach (ExamCreator.Controls.ResizableArea target in group.TargetAreas)
                                {
                                    if (group.SourceArea.Width != target.Width)
                                        target.Width = group.SourceArea.Width;

                                    if (group.SourceArea.Height != target.Height)
                                        target.Height = group.SourceArea.Height;
                                }
                            }
                        }
                    }

                    // Layout shape: Items holds the loose target areas, and Children holds one
                    // section per group, with the source in Item and its targets in Items.
                    // ClearList reads the same shape back. A layout pass runs first, so a Width or
                    // Height set just before this call is in ActualWidth and ActualHeight.
                    this.DrawingCanvas.UpdateLayout();
                    ExamCreator.DataClass.SectionNode layout = new DataClass.SectionNode();
                    foreach (Object child in this.DrawingCanvas.Children)
                    {
                        if (child is MappingCanvas)
                        {
                            ExamCreator.DataClass.SectionNode section = new DataClass.SectionNode();
                            MappingCanvas group = child as MappingCanvas;
                            // Positions come from the Canvas attached properties and sizes from
                            // ActualWidth and ActualHeight.
                            section.Item = new DataClass.Bounds(Canvas.GetLeft(group.SourceArea), Canvas.GetTop(group.SourceArea), group.SourceArea.ActualWidth, group.SourceArea.ActualHeight);

                            // Each target stores its own position and its rendered size. When the
                            // question has an image, the target's background is then cropped from
                            // the region under the group's source area, so every target in a group
                            // shows the same crop.
                            foreach (Controls.ResizableArea target in group.TargetAreas)
                            {
                                section.Items.Add(new DataClass.Bounds(Canvas.GetLeft(target), Canvas.GetTop(target), target.ActualWidth, target.ActualHeight));

                                if (question.Image != null)
                                {
                                    System.Windows.Media.Imaging.BitmapImage image = question.Image;
                                    // Bounds are in device-independent units of 1/96 inch.
                                    // Dividing by 96/dpi converts them to image pixels. At 144 dpi
                                    // the ratio is about 0.667, so a source at X=30 with width 50
                                    // becomes pixel X 45 and width 75. At 96 dpi the numbers are
                                    // unchanged.
                                    double xRatio = 96.0 / image.DpiX;
                                    double yRatio = 96.0 / image.DpiY;

                                    DataClass.Bounds sourceBounds = section.Item;

                                    DataClass.Bounds cropBounds =
                                                    new DataClass.Bounds(sourceBounds.X,
                                                                         sourceBounds.Y,
                                                                         sourceBounds.Width,
                                                                         sourceBounds.Height);

                                    Int32Rect cropRect = new Int32Rect((int)Math.Round(cropBounds.X / xRatio),
                                                                       (int)Math.Round(cropBounds.Y / yRatio),
                                                                       (int)Math.Round(cropBounds.Width / xRatio),
                                                                       (int)Math.Round(cropBounds.Height / yRatio));

                                    if (image.Width / yRatio < cropRect.X + cropRect.Width + 1)
                                        cropRect.Width = (int)Math.Round(image.Width / yRatio) - cropRect.X - 1;

                                    // Trims the crop so it ends at the image's pixel height. For a
                                    // 100-unit-high image at 96 dpi, a crop at Y 80 with height 50
                                    // would reach 130, so its height becomes 20.
                                    if (image.Height / yRatio < cropRect.Y + cropRect.Height)
                                        cropRect.Height = (int)Math.Round(image.Height / yRatio) - cropRect.Y;

                                    // A source dragged past the left or top edge of the canvas has
                                    // a negative position, and these two checks move the crop
                                    // origin back to 0.
                                    if (0 > cropRect.X)
                                        cropRect.X = 0;

                                    if (0 > cropRect.Y)
                                        cropRect.Y = 0;

                                    // A CroppedBitmap is made only for a positive width and
                                    // height. Otherwise the target keeps whatever BackgroundImage
                                    // it had before. RefreshAppearance runs in both cases.
                                    if (0 < cropRect.Width && 0 < cropRect.Height)
                                        target.BackgroundImage = new CroppedBitmap(image,
                                                                                   cropRect);
                                    target.RefreshAppearance();
                                }
                            }

                            layout.Children.Add(section);
                        }
                        else if (child is ResizableArea)
                        {
                            ExamCreator.Controls.ResizableArea area = child as ExamCreator.Controls.ResizableArea;
                            if (area != null)
                            {
                                // Loose areas go into the root Items with their Canvas position
                                // and rendered size. That matches what ClearList reads back into
                                // loose areas.
                                layout.Items.Add(new DataClass.Bounds(Canvas.GetLeft(area), Canvas.GetTop(area), area.ActualWidth, area.ActualHeight));
                            }
                        }
                    }

                    // After the JSON is stored, the selection states of all areas are painted
                    // again.
                    question.RightAnswers = Newtonsoft.Json.JsonConvert.SerializeObject(layout);
                    RestoreJsonSerializeObject();
                }

                // Runs for every question kind, not only Footer, after any layout rewrite.
                question.Validate();

                return question.RightAnswers;
            }

            return "";
        }

        /// <summary>
        /// Canvas coordinates of the left-button press, used as the fixed corner of the selection
        /// rectangle while the mouse drags.
        /// </summary>
        Point _startPoint;

        /// <summary>
        /// Starts a rubber-band selection with a zero-size rectangle at the press point. Holding
        /// either Shift key keeps the current selection so that new hits are added to it. The
        /// rectangle stays hidden until the first MouseMove.
        /// </summary>
        private void scrollViewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _selectMode = true;
            _startPoint = e.GetPosition(DrawingCanvas);
            SelectionRectangle.Width = 0;
            SelectionRectangle.Height = 0;

            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                _selectedAreas.Clear();

            Canvas.SetLeft(SelectionRectangle, _startPoint.X);
            Canvas.SetTop(SelectionRectangle, _startPoint.Y);
        }

        /// <summary>
        /// In select mode, every area whose bounds intersect the rectangle is selected, including
        /// group sources and targets. Outside select mode, only loose areas that contain the
        /// pointer are selected. Afterwards the rectangle is hidden, selection states are repainted
        /// and select mode ends.
        /// </summary>
        private void scrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_selectMode)
            {
                DataClass.Bounds selection = new DataClass.Bounds(Canvas.GetLeft(SelectionRectangle), Canvas.GetTop(SelectionRectangle), SelectionRectangle.ActualWidth, SelectionRectangle.ActualHeight);

                // Starts at child index 1, so the first child of DrawingCanvas is never tested for
                // selection.
                for (int i = 1; i < DrawingCanvas.Children.Count; i++)
                {
                    if (this.DrawingCanvas.Children[i] is MappingCanvas)
                    {
                        MappingCanvas group = this.DrawingCanvas.Children[i] as MappingCanvas;

                        if (group.SourceArea != null)
                        {
                            DataClass.Bounds areaBounds = new DataClass.Bounds(Canvas.GetLeft(group.SourceArea), Canvas.GetTop(group.SourceArea), group.SourceArea.ActualWidth, group.SourceArea.ActualHeight);
                            if (selection.IntersectsWith(areaBounds))
                                _selectedAreas.Add(group.SourceArea);
                        }

                        if (group.TargetAreas != null && 0 < group.TargetAreas.Count)
                        {
                            foreach (ExamCreator.Controls.ResizableArea target in group.TargetAreas)
                            {
                                DataClass.Bounds areaBounds = new DataClass.Bounds(Canvas.GetLeft(target), Canvas.GetTop(target), target.ActualWidth, target.ActualHeight);
                                if (selection.IntersectsWith(areaBounds))
                                    _selectedAreas.Add(target);
                            }
                        }
                    }
                    else
                    {
                        ExamCreator.Controls.ResizableArea area = this.DrawingCanvas.Children[i] as ExamCreator.Controls.ResizableArea;
                        if (area != null)
                        {
                            DataClass.Bounds areaBounds = new DataClass.Bounds(Canvas.GetLeft(area), Canvas.GetTop(area), area.ActualWidth, area.ActualHeight);
                            if (selection.IntersectsWith(areaBounds))
                                _selectedAreas.Add(area);
                        }
                    }
                }
            }
            else
            {
                // canvas_MouseLeave passes null event args. In that case no point is hit-tested,
                // and only the cleanup after this block runs.
                if (e != null)
                {
                    var position = e.GetPosition(DrawingCanvas);
                    // Only loose ResizableArea children are tested here. Group areas can only be
                    // picked with the rectangle.
                    for (int i = 1; i < DrawingCanvas.Children.Count; i++)
                    {
                        ExamCreator.Controls.ResizableArea area = this.DrawingCanvas.Children[i] as ExamCreator.Controls.ResizableArea;
                        if (area != null)
                        {
                            DataClass.Bounds areaBounds = new DataClass.Bounds(Canvas.GetLeft(area), Canvas.GetTop(area), area.ActualWidth, area.ActualHeight);
                            if (areaBounds.Contains(position.X, position.Y))
                                _selectedAreas.Add(area);
                        }
                    }
                }
            }

            // Distinct keeps the first occurrence of each control in order, so the head does not
            // change. Selecting [B,C] with Shift while [A,B] is held gives [A,B,B,C], which
            // becomes [A,B,C].
            _selectedAreas = _selectedAreas.Distinct().ToList();

            SelectionRectangle.Visibility = Visibility.Collapsed;
            RestoreJsonSerializeObject();
            _selectMode = false;
        }

        /// <summary>
        /// Walks canvas children from index 1. Each area, including every source and target inside
        /// groups, gets Selected or None depending on whether it is in the list. Entry 0 is then
        /// set to HeadSelected, which replaces its Selected state. With an empty selection, every
        /// area ends up as None.
        /// </summary>
        private void RestoreJsonSerializeObject()
        {
            for (int i = 1; i < DrawingCanvas.Children.Count; i++)
            {
                if (this.DrawingCanvas.Children[i] is MappingCanvas)
                {
                    MappingCanvas group = this.DrawingCanvas.Children[i] as MappingCanvas;
                    if (group != null)
                    {
                        setClassxColor(group.SourceArea);
                        foreach (ResizableArea target in group.TargetAreas)
                            setClassxColor(target);
                    }
                }
                else
                {
                    ResizableArea area = this.DrawingCanvas.Children[i] as ResizableArea;
                    if (area != null)
                        setClassxColor(area);
                }
            }

            if (0 < _selectedAreas.Count)
            {
                _selectedAreas[0]
                    .State = Controls.ResizableArea.SelectionState.HeadSelected;
            }
        }

        /// <summary>
        /// Sets Selected when the control is in the current selection and None otherwise. The
        /// caller applies HeadSelected to entry 0 afterwards.
        /// </summary>
        private void setClassxColor(ResizableArea control)
        {
            if (_selectedAreas.Contains(control))

                control
                        .State = Controls.ResizableArea.SelectionState.Selected;
            else
                control
                        .State = Controls.ResizableArea.SelectionState.None;
        }

        /// <summary>
        /// Only acts between the press and the release of a selection drag. It sizes the rectangle
        /// from the start point to the pointer and shows it.
        /// </summary>
        private void scrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (_selectMode)
            {
                Point pos = e.GetPosition(DrawingCanvas);
                var deltaX = pos.X - _startPoint.X;
                var deltaY = pos.Y - _startPoint.Y;

                // Width and height stay positive. Dragging left or up moves the rectangle's corner
                // to the pointer and uses the absolute delta; dragging right or down puts it back at
                // the start point. A delta of zero leaves the previous value in place.
                if (0 < deltaX)
                {
                    Canvas.SetLeft(SelectionRectangle, _startPoint.X);
                    SelectionRectangle.Width = deltaX;
                }
                else if (0 > deltaX)
                {
                    Canvas.SetLeft(SelectionRectangle, pos.X);
                    SelectionRectangle.Width = -deltaX;
                }

                if (0 < deltaY)
                {
                    Canvas.SetTop(SelectionRectangle, _startPoint.Y);
                    SelectionRectangle.Height = deltaY;
                }
                else if (0 > deltaY)
                {
                    Canvas.SetTop(SelectionRectangle, pos.Y);
                    SelectionRectangle.Height = -deltaY;
                }

                // The rectangle is visible only while dragging. Mouse-up collapses it again.
                SelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Leaving the canvas ends a drag as if the button were released. In select mode, the areas
        /// under the current rectangle are still selected. Outside select mode nothing is
        /// hit-tested, but states are still repainted.
        /// </summary>
        private void canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_MouseLeftButtonUp(sender, null);
        }

        /// <summary>
        /// The button's Tag picks the alignment, and entry 0 of the selection is the reference. Any
        /// other Tag moves nothing but still saves, as long as something is selected.
        /// </summary>
        private void btnFunctionLineAlign_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt != null && 0 < _selectedAreas.Count)
            {
                if ("Top" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    foreach (ContentControl item in _selectedAreas)
                    {
                        Canvas.SetTop(item, Canvas.GetTop(first));
                    }
                }
                else if ("Bottom" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];

                    // Starts from the head's bottom edge and takes the lowest bottom in the whole
                    // selection. With the head at top 30, height 50 (bottom 80) and another item
                    // at top 100, height 20 (bottom 120), every bottom moves to 120, so the head's
                    // top becomes 70.
                    double bottom = first.ActualHeight + Canvas.GetTop(first);

                    foreach (ContentControl item in _selectedAreas)
                    {
                        double itemBottom = Canvas.GetTop(item) + item.ActualHeight;
                        if (itemBottom > bottom)
                            bottom = itemBottom;
                    }

                    foreach (ContentControl item in _selectedAreas)
                    {
                        Canvas.SetTop(item, bottom - item.ActualHeight);
                    }
                }
                else if ("Left" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    foreach (ContentControl item in _selectedAreas)
                    {
                        Canvas.SetLeft(item, Canvas.GetLeft(first));
                    }
                }
                else if ("Right" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    // Every right edge is set to the head's right edge. With the head at left 30
                    // and width 50, the right edge is 80, so an item 20 wide gets left 60.
                    double right = first.ActualWidth + Canvas.GetLeft(first);

                    foreach (ContentControl item in _selectedAreas)
                    {
                        Canvas.SetLeft(item, right - item.ActualWidth);
                    }
                }
                else if ("VCenter" == (string)bt.Tag)
                {
                    // The helper works out one center line for the whole selection, and each item
                    // is centered on it. With a center of 100, an item 40 high gets top 80.
                    double center = ServiceClasses.CanvasLayoutHelper.GetVerticalCenter(_selectedAreas);
                    foreach (ContentControl item in _selectedAreas)
                    {
                        Canvas.SetTop(item, center - item.ActualHeight / 2);
                    }
                }
                else if ("HCenter" == (string)bt.Tag)
                {
                    double center = ServiceClasses.CanvasLayoutHelper.GetHorizontalCenter(_selectedAreas);
                    foreach (ContentControl item in _selectedAreas)
                    {
                        Canvas.SetLeft(item, center - item.ActualWidth / 2);
                    }
                }

                // SaveLayout also resizes each group's targets to match their source, so changes
                // to a source's size reach its targets here.
                SaveLayout();
            }
        }

        /// <summary>
        /// Copies the head's rendered size, ActualWidth and ActualHeight, rather than its Width and
        /// Height properties, to every selected item.
        /// </summary>
        private void btnFunctionLineSize_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt != null && 0 < _selectedAreas.Count)
            {
                if ("Width" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    foreach (ContentControl item in _selectedAreas)
                    {
                        item.Width = first.ActualWidth;
                    }
                }
                else if ("Height" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    foreach (ContentControl item in _selectedAreas)
                    {
                        item.Height = first.ActualHeight;
                    }
                }
                else if ("Both" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    foreach (ContentControl item in _selectedAreas)
                    {
                        item.Width = first.ActualWidth;
                        item.Height = first.ActualHeight;
                    }
                }

                SaveLayout();
            }
        }

        /// <summary>
        /// Removes each selected control that is a direct child of the canvas. The backwards scan
        /// stops before index 0, so the first child is never removed. The selection is then cleared
        /// and the layout saved.
        /// </summary>
        private void btnFunctionRemove_Click(object sender, RoutedEventArgs e)
        {
            foreach (ContentControl ContentControl in _selectedAreas)
            {
                for (int i = DrawingCanvas.Children.Count - 1; i > 0; i--)
                {
                    if (ContentControl == DrawingCanvas.Children[i])
                        DrawingCanvas.Children.RemoveAt(i);
                }
            }
            _selectedAreas.Clear();
            SaveLayout();
        }

        /// <summary>
        /// Saves the image that rtb_ContextMenuOpening stored in the menu's Tag. The file name
        /// comes from the selected exam. The file is written as PNG when its extension matches
        /// Extension_DotPng, ignoring case, and as JPEG otherwise. Cancelling the dialog writes
        /// nothing.
        /// </summary>
        private void btnContextMenuQuestionSaveImage_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;
            if (cm == null || cm.Tag as Image == null)
                return;

            Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.DefaultExt = ExamCreator.Properties.Resources.Extension_Jpg;
            saveDialog.FileName = DataClass.AppState.Instance.SelectedExam.BuildFileName();
            saveDialog.Filter = ExamCreator.Properties.Resources.DialogFilter_JpgPng;

            if (saveDialog.ShowDialog().Value)
            {
                if (string.Equals(System.IO.Path.GetExtension(saveDialog.FileName), ExamCreator.Properties.Resources.Extension_DotPng, StringComparison.OrdinalIgnoreCase))
                    ExamCreator.ServiceClasses.ImageHelper.SaveAsPng(cm.Tag as Image, saveDialog.FileName);
                else
                    ExamCreator.ServiceClasses.ImageHelper.SaveAsJpeg(cm.Tag as Image, saveDialog.FileName);
            }
        }

        /// <summary>
        /// Handles an item in a submenu, so the ContextMenu is two parents up. The scale factor is
        /// parsed from the item's Tag with ParseLocalizedDouble and applied to both axes, which
        /// keeps the aspect ratio.
        /// </summary>
        private void btnContextMenuQuestionSaveAllSize_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            if (mi == null || !(mi.Parent is MenuItem pi) || !(pi.Parent is ContextMenu cm))
                return;

            if (cm == null || cm.Tag as Image == null)
                return;

            var scale = ExamCreator.ServiceClasses.ImageUtility.ParseLocalizedDouble(mi.Tag as string);
            ExamCreator.ServiceClasses.ImageHelper.ScaleImageControl(cm.Tag as Image, scale, scale);
        }

        /// <summary>
        /// The Tag sends the command to the question editor or the explanation editor. Any other
        /// Tag does nothing. The copy and paste handlers below follow the same pattern.
        /// </summary>
        private void btnContextMenuCut_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            if ((string)menuItem.Tag == "Question")
                this.QuestionEditor.Cut();

            if ((string)menuItem.Tag == "Explanation")
                this.ExplanationEditor.Cut();
        }

        /// <summary>
        /// Copies from the editor named by the menu item's Tag, Question or Explanation.
        /// </summary>
        private void btnContextMenuCopy_Click(object sender, EventArgs e)
        { 
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            if ((string)menuItem.Tag == "Question")
                this.QuestionEditor.Copy();

            if ((string)menuItem.Tag == "Explanation")
                this.ExplanationEditor.Copy();
        }

        /// <summary>
        /// Pastes into the editor named by the menu item's Tag, Question or Explanation.
        /// </summary>
        private void btnContextMenuPaste_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            if ((string)menuItem.Tag == "Question")
                this.QuestionEditor.Paste();

            if ((string)menuItem.Tag == "Explanation")
                this.ExplanationEditor.Paste();
        }

        /// <summary>
        /// Hit-tests the rich text box at the current mouse position in the box's own coordinates
        /// to find which visual was right-clicked.
        /// </summary>
        private void rtb_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DocumentRichTextBox rtb = sender as DocumentRichTextBox;
            var result = System.Windows.Media.VisualTreeHelper.HitTest(rtb, Mouse.GetPosition(rtb));
            // Opens the box's own menu itself only when the right-click hits an Image. Any other
            // right-click is left unhandled.
            if (result != null && result.VisualHit is Image)
            {
                // The explanation editor gets the explanation menu, and any other box gets the
                // question menu. Both menus are looked up as resources of this control.
                ContextMenu contextMenu = this.FindResource(rtb == ExplanationEditor ? "rtbContextMenuExplanation" : "rtbContextMenuQuestion") as ContextMenu;

                // Each image menu handler reads the clicked Image back from ContextMenu.Tag, so it
                // must be set before the menu opens. Marking the event handled keeps the box's
                // default menu from opening as well.
                contextMenu.Tag = result.VisualHit as Image;

                contextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Adds the clicked image's source to the question's dependencies. The source is cast with
        /// as, so a source that is not a BitmapImage arrives as null.
        /// </summary>
        private void btnContextMenuQuestionReset_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;
            if (cm == null || cm.Tag as Image == null)
                return;

            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question != null)
            {
                Image image = cm.Tag as Image;
                question.Dependencies.AddImage(image.Source as System.Windows.Media.Imaging.BitmapImage);
            }
        }

        /// <summary>
        /// Registers the clicked image, makes it the question image, then forces the PreviewImage
        /// source binding to read its value again at once so the preview shows the new image.
        /// </summary>
        private void btnContextMenuQuestionSetImage_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
                return;

            ContextMenu cm = mi.Parent as ContextMenu;
            if (cm == null || cm.Tag as Image == null)
                return;

            ExamCreator.DataClass.Question2 question = this.DataContext as DataClass.Question2;
            if (question != null)
            {
                Image image = cm.Tag as Image;
                Guid id = DataClass.ImageRegistry.Register(image.Source as System.Windows.Media.Imaging.BitmapImage);
                question.ImageId = id;

                PreviewImage.GetBindingExpression(System.Windows.Controls.Image.SourceProperty).UpdateTarget();
            }
        }

        /// <summary>
        /// Pairs an integer kind with a list of areas. Items starts as an empty list, so callers
        /// can add to it without a null check.
        /// </summary>
        public class LayoutState
        {
            public int Kind { get; set; }
            public List<ExamCreator.Controls.ResizableArea> Items { get; set; }
            public LayoutState()
            {
                this.Items = new List<ExamCreator.Controls.ResizableArea>();
            }
        }

        private void btnFunctionMoveTop_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt != null && 0 < _selectedAreas.Count)
            {
                if ("ToDown" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    int row = 0;

                    foreach (ContentControl item in _selectedAreas)
                    {
                        item.Width = first.ActualWidth;
                        item.Height = first.ActualHeight;
                        // The post-increment gives the first item, the head itself, an offset of
                        // 0, so the head stays where it is.
                        Canvas.SetTop(item, Canvas.GetTop(first) + (row++) * first.ActualHeight);
                        Canvas.SetLeft(item, Canvas.GetLeft(first));
                    }
                }
                else if ("ToRight" == (string)bt.Tag)
                {
                    ContentControl first = _selectedAreas[0];
                    int column = 0;

                    foreach (ContentControl item in _selectedAreas)
                    {
                        item.Width = first.ActualWidth;
                        item.Height = first.ActualHeight;
                        Canvas.SetLeft(item, Canvas.GetLeft(first) + (column++) * first.ActualWidth);
                        Canvas.SetTop(item, Canvas.GetTop(first));
                    }
                }

                SaveLayout();
            }
        }

        /// <summary>
        /// Arrow keys act on the selection. Ctrl with Shift resizes by 5, Shift alone resizes by 1,
        /// Ctrl alone moves by 5, and no modifier moves by 1. Only the left Shift and left Ctrl
        /// keys are checked. The event is marked handled for every key.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            bool checkResult = false;

            if (e.Key == Key.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    // Shrinks only areas wider than 15, so this step never takes a width to 10 or
                    // below. For example, 16 becomes 11 and 15 stays 15.
                    foreach (ResizableArea area in _selectedAreas)
                        if (15 < area.Width)
                            area.Width -= 5;

                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    // One-unit resizing skips areas with the Target role and shrinks only areas
                    // wider than 10. Other areas change by one unit.
                    foreach (ResizableArea area in _selectedAreas)
                        if (area.Role != ResizableArea.AreaRole.Target)
                        if (10 < area.Width)
                            area.Width--;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetLeft(area, Canvas.GetLeft(area) - 5);
                    checkResult = true;
                }
                else
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetLeft(area, Canvas.GetLeft(area) - 1);
                    checkResult = true;
                }
            }
            else if (e.Key == Key.Right)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        area.Width += 5;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        if (area.Role != ResizableArea.AreaRole.Target)
                        area.Width++;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetLeft(area, Canvas.GetLeft(area) + 5);
                    checkResult = true;
                }
                else
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetLeft(area, Canvas.GetLeft(area) + 1);
                    checkResult = true;
                }
            }

            // Starts a new if rather than an else if, but each event carries a single key, so at
            // most one of the two arrow blocks runs.
            if (e.Key == Key.Up)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        if (15 < area.Height)
                            area.Height -= 5;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        if (area.Role != ResizableArea.AreaRole.Target)
                        if (10 < area.Height)
                            area.Height--;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetTop(area, Canvas.GetTop(area) - 5);
                    checkResult = true;
                }
                else
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetTop(area, Canvas.GetTop(area) - 1);
                    checkResult = true;
                }
            }
            else if (e.Key == Key.Down)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        area.Height += 5;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        if (area.Role != ResizableArea.AreaRole.Target)
                        area.Height++;
                    checkResult = true;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetTop(area, Canvas.GetTop(area) + 5);
                    checkResult = true;
                }
                else
                {
                    foreach (ResizableArea area in _selectedAreas)
                        Canvas.SetTop(area, Canvas.GetTop(area) + 1);
                    checkResult = true;
                }
            }

            // Only the arrow branches set the flag, so other keys never trigger a save.
            if (checkResult)
                SaveLayout();

            e.Handled = true;
        }

        /// <summary>
        /// Stores the lower row's height after a splitter drag. DataContextChanged reads it back
        /// when the next question loads.
        /// </summary>
        private void grid_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            RowDefinition bottomRow = SplitGrid.RowDefinitions[1];

            if (bottomRow != null)
                DataClass.AppState.Instance.PreviewWidth = bottomRow.Height.Value;
        }

        /// <summary>
        /// Opens the zoom dialog as a modal window owned by the main window and shows the clicked
        /// image in it. After the dialog closes, any SelectedZoom other than 1 scales the image on
        /// both axes.
        /// </summary>
        private void btnContextMenuQuestionDscSize_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null || !(mi.Parent is MenuItem pi) || !(pi.Parent is ContextMenu cm))
                return;

            if (cm == null || cm.Tag as Image == null)
                return;

            ExamCreator.Windows.ImageZoomWindow zoomWindow = new ExamCreator.Windows.ImageZoomWindow();
            zoomWindow.Owner = (Window)ExamCreator.DataClass.AppState.Instance.MainWindow;

            zoomWindow.SourceImage.Source = (cm.Tag as Image).Source;
            zoomWindow.ShowDialog();

            if (!(1 == zoomWindow.SelectedZoom))
                ExamCreator.ServiceClasses.ImageHelper.ScaleImageControl(cm.Tag as Image, zoomWindow.SelectedZoom, zoomWindow.SelectedZoom);
        }

        /// <summary>
        /// Calls EnableTestMode only when the question editor reports at least one text change.
        /// </summary>
        private void QuestionEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.Changes.Count > 0)
            {
                ExamCreator.DataClass.AppState.EnableTestMode();
            }
        }

        /// <summary>
        /// Calls EnableTestMode only when the explanation editor reports at least one text change.
        /// </summary>
        private void ExplanationEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.Changes.Count > 0)
            {
                ExamCreator.DataClass.AppState.EnableTestMode();
            }
        }
    }
}
