/*
 * Shows one exhibit image whose DataContext is its Guid. On a DataContext change, the id is looked
 * up in ImageRegistry and the image is stored in a private view model that serves as ImageBorder's
 * DataContext. Context menu items copy that image to the clipboard or raise onDelete with the
 * stored id. Removing the exhibit is left to the event's handler.
 */
namespace ExamCreator.Controls.Exhibits
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    ///Логика взаимодействия для ExhibitViewControl.xaml
    /// </summary>
    public partial class ExhibitViewControl : UserControl
    {
        public event System.EventHandler<System.Guid> onDelete;
        /// <summary>
        /// Only ImageBorder gets this view model, so the control's own DataContext stays the Guid
        /// set by its parent.
        /// </summary>
        private ExhibitViewModel dContext { get; set; } = new ExhibitViewModel();
        public ExhibitViewControl()
        {
            this.InitializeComponent();
            ImageBorder.DataContext = dContext;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a Guid leaves the previous id and image in place.
            if (DataContext is System.Guid value)
            {
                dContext.ExhibitId = value;
                dContext.Image = DataClass.ImageRegistry.GetImage(value);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is System.Guid value)
            {
                Clipboard.SetImage(dContext.Image);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Sends the id last stored by the DataContext handler; this control does not remove
            // anything itself.
            onDelete?.Invoke(this, dContext.ExhibitId);
        }

        public class ExhibitViewModel : ServiceClasses.ObservableObject
        {
            /// <summary>
            /// A plain field without change notification; it is read in code by the delete handler.
            /// </summary>
            public System.Guid ExhibitId;
            public BitmapImage Image
            {
                get => image_;
                set => setProperty(ref image_, value, nameof(Image));
            }
            BitmapImage image_ = null;

        }
    }
}
