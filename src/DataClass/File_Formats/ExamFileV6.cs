/*
 * JSON shape of the version 6 exam file, read by readable key names. Questions is left out of the
 * JSON and always starts as an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ExamCreator.DataClass.File_Formats {
    public class ExamFileV6 {
        [JsonProperty(PropertyName = "testInfo")]
        public V6.ExamInfo Info = null;

        [JsonProperty(PropertyName = "examsInfo")]
        public List<V6.TestScenario> ExamInfos = new List<V6.TestScenario>();

        [JsonProperty(PropertyName = "sections")]
        public List<V6.QuestionGroup> Sections = new List<V6.QuestionGroup>();

        [JsonIgnore]
        public List<V6.Question2> Questions { get; set; } = new List<V6.Question2>();
    }
}
