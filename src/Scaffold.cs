// Temporary stand-ins for classes whose files are not in the build yet: each goes when its real
// file comes in (issue 7 deletes this file). Only the members that files in the build call.
namespace ExamCreator
{
    // stand-in until issue 3's file is in the build
    public class ExamFileImporter
    {
        public void OpenFile(string fileName) { }
        public void SaveFile(string fileName) { }
    }
}
namespace ExamCreator.ServiceClasses
{
    // stand-in until issue 3's file is in the build
    public class ExamLoader
    {
        public static void LoadSavedExam() { }
    }

    // stand-in until issue 6's file is in the build
    public class TrayNotifier
    {
        public void CheckForCoupon() { }
    }
    public class UpdateChecker2
    {
        public static void CheckForUpdate() { }
    }
    public class ServerReporter
    {
        public static void ReportExam(DataClass.ErrorReport errorReport) { }
    }
}
namespace ExamCreator.DataClass
{
    // stand-in until issue 6's file is in the build
    public class PrintSettings
    {
        public static PrintSettings WindowSettings { get; } = new PrintSettings();
        public int State { get; set; }
        public void LoadAll() { }
        public void SaveAll() { }
        public void Save() { }
    }
    public class ErrorReport
    {
        public ErrorReport(string startupArguments, System.Exception exception) { }
        public string Version { get; set; }
        public string Language { get; set; }
        public string ActivationId { get; set; }
        public string ProductCodeName { get; set; }
    }
}
namespace ExamCreator.Controls
{
    // stand-in until issue 4's file is in the build
    public class ExamEditorControl : System.Windows.Controls.UserControl { }
    public class StudyTreeControl : System.Windows.Controls.UserControl { }
    public class QuestionsPage : System.Windows.Controls.UserControl { }
    public class QuestionEditor : System.Windows.Controls.UserControl { }
    public class MultipleChoices : System.Windows.Controls.UserControl { }
    public class QuestionEditor2 : System.Windows.Controls.UserControl { }
    public class HotspotQuestionControl : System.Windows.Controls.UserControl { }
    public class ImageAnswerEditor : System.Windows.Controls.UserControl { }
    public class ImageLayoutEditor : System.Windows.Controls.UserControl { }
    public class Question_Unknown : System.Windows.Controls.UserControl { }
}
namespace ExamCreator.Windows
{
    public class AboutWindow2 : System.Windows.Window { }
    public class HelpWindow : System.Windows.Window { }
    public class MainWindow2 : System.Windows.Window { }

    // stand-in until issue 6's file is in the build
    public class AboutWindow : System.Windows.Window { }

    // stand-in until issue 4's file is in the build
    public class QuestionEditorWindow : System.Windows.Window
    {
        public QuestionEditorWindow(System.Windows.Window owner, DataClass.Question2 currentQuestion) { }
        public DataClass.QuestionKind Question = DataClass.QuestionKind.None;
    }

    // stand-in until issue 5's file is in the build
    public class ImportProgressWindow : System.Windows.Window
    {
        public ImportProgressWindow(DataClass.Exam2 Exam, string PdfPath) { }
    }
    public class TextImportWindow : System.Windows.Window
    {
        public TextImportWindow(string importFileName = null) { }
        public string PendingFilePath = null;
    }
}
namespace ExamCreator.ServiceClasses.PDF_Parsers { }
