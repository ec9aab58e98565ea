namespace ExamCreator.Controls.Case_Study_Parts
{
    /// <summary>The case-study page's rich text box: a DocumentRichTextBox (bindable Document).</summary>
    public class ImageRichTextBox : DocumentRichTextBox { }
}
