/*
 * Reads a case study from the exam file's JSON: its name, owning test, the integer ids of its
 * questions, its text and its pages. ToTestlet turns it into a model Exam flagged as a testlet and
 * records the Guid it assigned in LocalId, so the file's data can be linked to the new model
 * object afterwards.
 */
using ExamCreator.DataClass.File_Formats.V6;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ExamCreator.DataClass.File_Formats.V7
{
    #region Exam File

    public class CaseStudy2
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; } //id

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } //name

        [JsonProperty(PropertyName = "testId")]
        public int TestId { get; set; } //testId

        [JsonProperty(PropertyName = "questions")]
        public List<int> QuestionIds { get; set; } //questions

        [JsonProperty(PropertyName = "caseStudy")]
        public string CaseStudyText { get; set; } //caseStudy

        [JsonProperty(PropertyName = "cases")]
        public List<CasePage> Cases { get; set; }

        [JsonIgnore]
        public Guid LocalId { get; set; }

        /// <summary>
        /// Empty strings and lists keep every field non-null when the JSON leaves a key out.
        /// </summary>
        public CaseStudy2()
        {
            Id = 0;
            Name = "";
            TestId = 0;
            CaseStudyText = "";
            QuestionIds = new List<int>();
            Cases = new List<CasePage>();
        }

        ///<summary>
        /// Converts the case study into a testlet.
        ///</summary>
        internal DataClass.Exam ToTestlet()
        {
            LocalId = Guid.NewGuid();
            return new DataClass.Exam(true)
            {
                Id = LocalId,
                Title = Name
            };
        }
    }
    #endregion
}
