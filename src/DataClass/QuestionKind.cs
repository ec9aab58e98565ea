/*
 * Kinds of exam content item; None, valued -1, means no kind.
 */
namespace ExamCreator.DataClass {

#region Enum Declaration
	
public enum QuestionKind { None = -1, Heading = 1, Paragraph2 = 2, Table2 = 3, Image2 = 4, Note = 5, Footer = 6 }

#endregion Enum Declaration
}
