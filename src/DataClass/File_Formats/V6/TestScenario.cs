/*
 * Holds one case from a JSON document, together with the ids of its questions and its case pages,
 * and converts it into an exam model.
 */
using System;
using System.Collections.Generic;
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V6
{
    /// <summary>
    /// Represents a case in the test
    /// </summary>
    public class TestScenario
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { set; get; }
        [JsonProperty(PropertyName = "name")]
        public string Name { set; get; }
        [JsonProperty(PropertyName = "testId")]
        public int TestId { set; get; }
        [JsonProperty(PropertyName = "caseStudy")]
        public string CaseStudy { set; get; }

        [JsonIgnore]
        public Guid Key { get; set; }

        [JsonProperty(PropertyName = "questions")]
        public List<int> QuestionIds { get; set; } = new List<int>();

        [JsonProperty(PropertyName = "cases")]
        public List<CasePage> CaseNodes { set; get; } = new List<CasePage>();
        public TestScenario()
        {
            Id = 0;
            Name = "";
            TestId = 0;
            CaseStudy = "";
        }

        internal Exam ToModel()
        {
            // Only a new Guid and the name reach the model, while TestId, CaseStudy, QuestionIds
            // and CaseNodes are not carried over. Each call also overwrites Key with a fresh Guid.
            Key = Guid.NewGuid();
            return new Exam(true) { Id = Key, Title = Name };
        }
    }
}
