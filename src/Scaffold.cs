// Temporary stand-ins for classes whose files are not in the build yet (issue 7 brings them
// in and deletes this file).
namespace ExamCreator
{
    public partial class MainWindow : System.Windows.Window { }
}
namespace ExamCreator.Windows { }
namespace ExamCreator.ServiceClasses.PDF_Parsers { }
