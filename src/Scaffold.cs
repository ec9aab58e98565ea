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
}
namespace ExamCreator.ServiceClasses.PDF_Parsers { }
