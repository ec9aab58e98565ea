/*
 * JSON shape of the version 8 exam file, with the same three keys as versions 6 and 7. Questions
 * is excluded from JSON and starts empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ExamCreator.DataClass.File_Formats {
    public class ExamFileV8 {
        [JsonProperty(PropertyName = "testInfo")]
        public V8.Exam Info = null;

        [JsonProperty(PropertyName = "examsInfo")]
        public List<V8.TestData> ExamInfos = new List<V8.TestData>();

        [JsonProperty(PropertyName = "sections")]
        public List<V8.Section2> Sections = new List<V8.Section2>();

        [JsonIgnore]
        public List<V8.Question2> Questions { get; set; } = new List<V8.Question2>();
    }
}
