/*
 * Holds one titled page of case study content read from JSON; Order carries the page's position as
 * stored, with nothing here sorting by it.
 */
using ExamCreator.DataClass.File_Formats.V6;
using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V6
{
    public class CasePage
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } //title

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; } //order
    }
}
