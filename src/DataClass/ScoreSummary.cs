/*
 * Plain integer counters that summarize an exam attempt; the class computes nothing and checks no
 * relation between the counts.
 */
namespace ExamCreator.DataClass
{
    public class ScoreSummary
    {
        public int TotalQuestions { get; set; }
        public int CorrectCount { get; set; }
        public int WrongCount { get; set; }
        public int SkippedCount { get; set; }
        public int AnsweredCount { get; set; }
        public int FlaggedCount { get; set; }
        public int TimeSpent { get; set; }
    }
}
