/*
 * Modal text prompt: the window binds to a DialogModel whose Text drives CanAccept, and buttons
 * and keys set DialogResult, which closes the window when it was opened with ShowDialog.
 */
using ExamCreator.ServiceClasses;
using System.Windows;
using System.Windows.Input;

namespace ExamCreator.Windows
{
    /// <summary>
    /// 儻乕儔僣僕 cs 僼傽僀儖
    /// </summary>
    public partial class InputDialog : Window
    {
        /// <summary>
        /// 僐儞僗僩儔僋僞
        /// </summary>
        public InputDialog()
        {
            InitializeComponent();
            // Model is created by its property initializer before this body runs; assigning a new
            // Model later does not update DataContext.
            DataContext = Model;
        }

        /// <summary>
        /// 儘乕僪帪
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AnswerBox.Focus();
        }
 
        /// <summary>
        /// 僉乕仩僢僾帪
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape cancels whatever was typed; Return accepts only while CanAccept is true, so
            // an empty answer cannot be confirmed from the keyboard.
            if (e.Key == Key.Escape)
            {
                // 僉儍儞僙儖
                this.DialogResult = false;
            }
            if (e.Key == Key.Return)
            {
                if (Model.CanAccept)
                {
                    // OK
                    this.DialogResult = true;
                }
            }
        }
    
        public DialogModel Model { get; set; } = new DialogModel();
        public class DialogModel : ObservableObject
        {
            private string _text = "";
            public string Text
            {
                get => _text;
                set
                {
                    setProperty(ref _text, value);
                    // CanAccept is recomputed on every Text assignment, so it is true exactly when
                    // Text is non-empty; whitespace alone counts as text.
                    CanAccept = !string.IsNullOrEmpty(value);
                }
            }
            private bool _canAccept = false;
            public bool CanAccept
            {
                get => _canAccept;
                set => setProperty(ref _canAccept, value);
            }
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
