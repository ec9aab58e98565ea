namespace ExamCreator.DataClass
{
    /// <summary>
    /// Where the exam in the editor came from.
    /// </summary>
    public enum ExamState { Draft, New, Local, Loaded, Imported }
}
