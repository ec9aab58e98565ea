/*
 * JSON mapping of one release: name, release timestamp, download URL, file size and changelog URL;
 * numeric fields default to 0 and strings to empty when absent.
 */
using Newtonsoft.Json;

namespace ExamCreator.DataClass
{
    public class ReleaseInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";
        [JsonProperty(PropertyName = "release_date")]
        public long ReleaseDate { get; set; } = 0;
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; } = "";
        [JsonProperty(PropertyName = "file_size")]
        public long FileSize { get; set; } = 0;
        [JsonProperty(PropertyName = "changelog_url")]
        public string ChangelogUrl { get; set; } = "";

    }
}
