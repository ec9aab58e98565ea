// Temporary stand-ins for classes whose files are not in the build yet: each goes when its real
// file comes in (issue 7 deletes this file). Only the members that files in the build call.
namespace ExamCreator
{
    public partial class MainWindow : System.Windows.Window
    {
        public void NavigateTo(object item, object target = null) { }
        public void OpenQuestion(object item) { }
        public void RefreshTree() { }
    }
}
namespace ExamCreator.Windows
{
    public class AboutWindow2 : System.Windows.Window { }
    public class HelpWindow : System.Windows.Window { }
    public class MainWindow2 : System.Windows.Window { }
    public class DocumentListWindow : System.Windows.Window { }
    public class SearchWindow : System.Windows.Window { }
}
namespace ExamCreator.Controls
{
    public class DocumentRichTextBox : System.Windows.Controls.RichTextBox { }
}
namespace ExamCreator.Controls.Answers
{
    public class RichAnswerEditor : System.Windows.Controls.UserControl
    {
        public System.Windows.Controls.CheckBox CorrectCheckBox = new System.Windows.Controls.CheckBox();
        public System.Windows.Controls.Button ActionButton = new System.Windows.Controls.Button();
        public void unbind() { }
    }
    public class RadioAnswerEditor : System.Windows.Controls.UserControl
    {
        public System.Windows.Controls.RadioButton CorrectRadio = new System.Windows.Controls.RadioButton();
        public System.Windows.Controls.Button ActionButton = new System.Windows.Controls.Button();
        public void unbind() { }
    }
    public class AnswerItemControl : System.Windows.Controls.UserControl
    {
        public System.Windows.Controls.Button DeleteButton = new System.Windows.Controls.Button();
    }
}
namespace ExamCreator.ServiceClasses
{
    public class ZipHelper
    {
        public static System.Collections.Generic.List<string> UnzipFile(string publicZipFile, string outFolder) { return null; }
    }
}
