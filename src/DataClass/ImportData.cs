/*
 * Loads seventeen string lists, each from its own import.<name>.txt file in the app data
 * directory, and seeds a missing file from the resources directory when a copy exists there. On
 * load, each line is trimmed, placeholder tokens are expanded and duplicates are dropped. SaveAll
 * writes every list back under the same names, one entry per line.
 */
using ExamCreator.ServiceClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// 导入选项
    /// </summary>
    public class ImportData
    {
        public List<string> ExamEntries { get; set; }
        public List<string> QuestionEntries { get; set; }
        public List<string> SetEntries { get; set; }
        public List<string> AnswerEntries { get; set; }
        public List<string> CaseStudyEntries { get; set; }
        public List<string> CorrectAnswerEntries { get; set; }
        public List<string> ExplanationEntries { get; set; }
        public List<string> SectionEntries { get; set; }
        public List<string> NameEntries { get; set; }
        public List<string> TestletEntries { get; set; }
        public List<string> NumberEntries { get; set; }
        public List<string> VersionEntries { get; set; }
        public List<string> DateEntries { get; set; }
        public List<string> ScoreEntries { get; set; }
        public List<string> TimeEntries { get; set; }
        public List<string> ExhibitEntries { get; set; }
        public List<string> ReferenceEntries { get; set; }

        /// <summary>
        /// Every list is read here, so constructing the object touches the file system and may copy
        /// seed files into app data.
        /// </summary>
        public ImportData()
        {
            ExamEntries = LoadList("exams");
            QuestionEntries = LoadList("questions");
            CaseStudyEntries = LoadList("caseStudy");
            TestletEntries = LoadList("testlets");
            SetEntries = LoadList("set");
            AnswerEntries = LoadList("answers");
            CorrectAnswerEntries = LoadList("correct-answers");
            ExplanationEntries = LoadList("explanations");
            SectionEntries = LoadList("sections");
            NameEntries = LoadList("names");
            NumberEntries = LoadList("numbers");
            VersionEntries = LoadList("versions");
            DateEntries = LoadList("dates");
            ScoreEntries = LoadList("scores");
            TimeEntries = LoadList("times");
            ExhibitEntries = LoadList("exhibits");
            ReferenceEntries = LoadList("references");
        }

        /// <summary>
        /// For v = "sections" the file is import.sections.txt; if neither copy exists the list is
        /// empty. Trimming happens before token replacement, so "  {{space}}x  " becomes
        /// "{{space}}x" and then " x", keeping the leading space. {{t}} becomes two spaces, not a
        /// tab. Distinct keeps the first occurrence, so blank lines collapse to a single empty
        /// entry.
        /// </summary>
        private List<string> LoadList(string v)
        {
            List<string> ret = new List<string>();
            var outFile = "import." + v + ".txt";
            var outFilePath = AppPaths.GetAppDataPath(outFile);
            if (!File.Exists(outFilePath))
            {
                string inFile = Path.Combine(AppPaths.ResourcesDirectory, outFile);
                if (File.Exists(inFile))
                    File.WriteAllText(outFilePath, File.ReadAllText(inFile));
            }
            if (File.Exists(AppPaths.GetAppDataPath(outFile)))
            {
                foreach (string l in File.ReadAllLines(AppPaths.GetAppDataPath(outFile)))
                    ret.Add(l.Trim().Replace("{{space}}", " ").Replace("{{r}}", "\r").Replace("{{n}}", "\n").Replace("{{t}}", "  "));
                return ret.Distinct().ToList();
            }
            else
                return ret;
        }

        /// <summary>
        /// Uses the same names and order as the constructor; a null list makes string.Join throw
        /// ArgumentNullException and stops the remaining saves.
        /// </summary>
        public void SaveAll()
        {
            SaveList(ExamEntries, "exams");
            SaveList(QuestionEntries, "questions");
            SaveList(CaseStudyEntries, "caseStudy");
            SaveList(TestletEntries, "testlets");
            SaveList(SetEntries, "set");
            SaveList(AnswerEntries, "answers");
            SaveList(CorrectAnswerEntries, "correct-answers");
            SaveList(ExplanationEntries, "explanations");
            SaveList(SectionEntries, "sections");
            SaveList(NameEntries, "names");
            SaveList(NumberEntries, "numbers");
            SaveList(VersionEntries, "versions");
            SaveList(DateEntries, "dates");
            SaveList(ScoreEntries, "scores");
            SaveList(TimeEntries, "times");
            SaveList(ExhibitEntries, "exhibits");
            SaveList(ReferenceEntries, "references");
        }

        /// <summary>
        /// Entries are joined with CRLF with no trailing newline, and the text is written as is,
        /// without turning characters back into {{...}} tokens. The path is built by concatenation,
        /// so AppDataDirectory must end with a separator for the file to land inside it.
        /// </summary>
        private void SaveList(List<string> items, string v)
        {
            var outFile = "import." + v + ".txt";
            File.WriteAllText(AppPaths.AppDataDirectory + outFile, string.Join("\r\n", items));
        }
    }
}
