namespace ExamCreator.DataClass {

#region Enum Declaration
	
/// <summary>
/// No member is 0, so default(QuestionKind) is neither None nor any option.
/// </summary>
public enum QuestionKind { None = -1, Option1 = 1, Option2 = 2, Option3 = 3, Option4 = 4, Option5 = 5, Option6 = 6 }

#endregion Enum Declaration
}
