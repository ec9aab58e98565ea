/*
 * Dialog for choosing a question's type from six radio buttons. On load it checks the button
 * matching the question passed in, and OK maps the checked button back to a QuestionKind in
 * SelectedType before returning a true DialogResult. Cancel and Escape close without a result, so
 * the caller should read SelectedType only when ShowDialog returns true.
 */
namespace ExamCreator.Windows {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// QuestionEditorWindow
    /// </summary>
    public partial class QuestionEditorWindow : System.Windows.Window {

        /// <summary>
        /// Stays None until OK is pressed; if no button is checked then, it keeps its prior value.
        /// </summary>
        public global::ExamCreator.DataClass.QuestionKind SelectedType = ExamCreator.DataClass.QuestionKind.None;

        /// <summary>
        /// Only read in Window_Loaded to preselect a button; the dialog never changes it.
        /// </summary>
        public global::ExamCreator.DataClass.Question2 CurrentQuestion = null;

        /// <summary>
        /// QuestionEditorWindow
        /// </summary>
        public QuestionEditorWindow(System.Windows.Window owner, global::ExamCreator.DataClass.Question2 currentQuestion) {
            this.InitializeComponent();
            this.Owner = owner;
            this.CurrentQuestion = currentQuestion;
        }
        
        /// <summary>
        /// All six radio buttons share one panel, so at most one is checked. The chain maps type1
        /// to type6 onto Heading to Footer in that order.
        /// </summary>
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (type1.IsChecked.Value) {
                SelectedType = global::ExamCreator.DataClass.QuestionKind.Heading;
            }
            else if (type2.IsChecked.Value) {
                SelectedType = global::ExamCreator.DataClass.QuestionKind.Paragraph2;
            }
            else if (type3.IsChecked.Value) {
                SelectedType = global::ExamCreator.DataClass.QuestionKind.Table2;
            }
            else if (type4.IsChecked.Value) {
                SelectedType = global::ExamCreator.DataClass.QuestionKind.Image2;
            }
            else if (type5.IsChecked.Value) {
                SelectedType = global::ExamCreator.DataClass.QuestionKind.Note;
            }
            else if (type6.IsChecked.Value) {
                SelectedType = global::ExamCreator.DataClass.QuestionKind.Footer;
            }
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Closing without a DialogResult makes ShowDialog return false and leaves SelectedType
            // unchanged.
            this.Close();
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // With no current question, the checked state from the window's markup is kept.
            if (CurrentQuestion!=null){
                // The first three branches set type1 to type3 explicitly; a kind outside the six,
                // such as None, checks nothing.
                if (CurrentQuestion.Type==global::ExamCreator.DataClass.QuestionKind.Heading) {
                    type1.IsChecked = true;
                    type2.IsChecked = false;
                    type3.IsChecked = false;
                }
                else if (CurrentQuestion.Type==global::ExamCreator.DataClass.QuestionKind.Paragraph2) {
                    type1.IsChecked = false;
                    type2.IsChecked = true;
                    type3.IsChecked = false;
                }
                else if (CurrentQuestion.Type==global::ExamCreator.DataClass.QuestionKind.Table2) {
                    type1.IsChecked = false;
                    type2.IsChecked = false;
                    type3.IsChecked = true;
                }
                // The radio buttons share one panel, so checking one unchecks the others.
                else if (CurrentQuestion.Type==global::ExamCreator.DataClass.QuestionKind.Image2) {
                    type4.IsChecked = true;
                }
                else if (CurrentQuestion.Type==global::ExamCreator.DataClass.QuestionKind.Note) {
                    type5.IsChecked = true;
                }
                else if (CurrentQuestion.Type==global::ExamCreator.DataClass.QuestionKind.Footer) {
                    type6.IsChecked = true;
                }
            }
        }
        
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            // Escape closes the same way as Cancel, without a dialog result.
            if (e.Key == System.Windows.Input.Key.Escape) {
                this.Close();
            }
        }
    }
}
