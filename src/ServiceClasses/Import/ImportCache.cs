using ExamCreator.DataClass;
using System.Collections.Generic;
using System.Linq;

namespace ExamCreator.ServiceClasses.Import
{
    /// <summary>
    /// One import pattern (a regular expression) and whether the import uses it.
    /// </summary>
    public class ImportRule
    {
        public bool IsEnabled { get; set; }
        public string RuleText { get; set; } = "";
    }

    /// <summary>
    /// One match of a pattern: its offset in the text and the matched text.
    /// </summary>
    public class ImportOptions
    {
        public int Priority { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// The import patterns of the text import by key, kept in DocumentBuilder.PatternSettings
    /// (ImportData, one file per list). Only enabled rules are stored: a rule switched off stays
    /// in the editor showing it, and the import no longer reads it.
    /// </summary>
    public class ImportCache
    {
        public static ImportCache Instance { get; } = new ImportCache();

        private readonly Dictionary<string, List<ImportRule>> records = new Dictionary<string, List<ImportRule>>();

        /// <summary>
        /// Returns the cache's own list for the key, read anew from the stored patterns.
        /// </summary>
        public List<ImportRule> GetRecords(string key)
        {
            records[key] = Patterns(key).Select(x => new ImportRule { IsEnabled = true, RuleText = x }).ToList();
            return records[key];
        }

        public void SaveRule(string key)
        {
            List<ImportRule> list;
            if (!records.TryGetValue(key, out list)) return;
            Patterns(key, list.Where(x => x.IsEnabled && !string.IsNullOrEmpty(x.RuleText)).Select(x => x.RuleText).ToList());
            DocumentBuilder.PatternSettings.SaveAll();
        }

        private static List<string> Patterns(string key, List<string> value = null)
        {
            ImportData data = DocumentBuilder.PatternSettings;
            switch (key)
            {
                case "exams": if (value != null) data.ExamEntries = value; return data.ExamEntries;
                case "testlets": if (value != null) data.TestletEntries = value; return data.TestletEntries;
                case "qset": if (value != null) data.SetEntries = value; return data.SetEntries;
                case "questions": if (value != null) data.QuestionEntries = value; return data.QuestionEntries;
                case "answers": if (value != null) data.AnswerEntries = value; return data.AnswerEntries;
                case "sections": if (value != null) data.SectionEntries = value; return data.SectionEntries;
                case "correct-answers": if (value != null) data.CorrectAnswerEntries = value; return data.CorrectAnswerEntries;
                case "explanations": if (value != null) data.ExplanationEntries = value; return data.ExplanationEntries;
                default: return new List<string>();
            }
        }
    }
}
