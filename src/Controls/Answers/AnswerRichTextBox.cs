namespace ExamCreator.Controls.Answers
{
    /// <summary>The answer editors' rich text box: a DocumentRichTextBox (bindable Document).</summary>
    public class AnswerRichTextBox : DocumentRichTextBox { }
}
