/*
 * Version 8 JSON record of a section, holding its title, content text and integer order.
 */
using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V8 {
    public class SectionRecord {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }
    }
}
