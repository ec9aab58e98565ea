/*
 * Holds a version string and a numeric date, read from JSON under the keys version and date.
 */
using Newtonsoft.Json;

namespace ExamCreator.DataClass
{
    public class VersionInfo
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "date")]
        public long Date { get; set; }
    }
}
