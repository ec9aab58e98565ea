/*
 * Plain holder pairing an Exam value with an error flag and message text.
 */
namespace ExamCreator.DataClass
{
    public class StatusReport
    {
        public Exam Kind { get; set; }

        public bool IsError { get; set; }

        public string Message { get; set; }
    }
}
