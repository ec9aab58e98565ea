// Temporary stand-ins for classes whose files are not in the build yet: each goes when its real
// file comes in (issue 7 deletes this file). Only the members that files in the build call.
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
    // stand-in until issue 4's file is in the build
    public class QuestionEditorWindow : System.Windows.Window
    {
        public QuestionEditorWindow(System.Windows.Window owner, DataClass.Question2 currentQuestion) { }
        public DataClass.QuestionKind Question = DataClass.QuestionKind.None;
    }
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
