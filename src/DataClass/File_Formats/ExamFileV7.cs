/*
 * JSON shape of the version 7 exam file, using the same key names as version 6. Questions is
 * ignored by the serializer and starts empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ExamCreator.DataClass.File_Formats {
    public class ExamFileV7 {
        [JsonProperty(PropertyName = "testInfo")]
        public V7.Exam Info = null;

        [JsonProperty(PropertyName = "examsInfo")]
        public List<V7.CaseStudy2> ExamInfos = new List<V7.CaseStudy2>();

        [JsonProperty(PropertyName = "sections")]
        public List<V7.QuestionSection> Sections = new List<V7.QuestionSection>();

        [JsonIgnore]
        public List<V7.Question2> Questions { get; set; } = new List<V7.Question2>();
    }
}
