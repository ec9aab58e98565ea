/*
 * Holds one question group from a JSON document and converts it into a section model.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V6
{
    /// <summary>
    /// A Testlet of questions
    /// </summary>
    public class QuestionGroup
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { set; get; }
        [JsonProperty(PropertyName = "name")]
        public string Name { set; get; }
        [JsonProperty(PropertyName = "counter")]
        public int Counter { set; get; }
        [JsonIgnore]
        public Guid Key { get; set; }

        internal Section2 ToModel()
        {
            // Each call stores a new Guid in Key and uses it as the section Id, so afterwards Key
            // equals the Id of the section just returned.
            Key = Guid.NewGuid();
            return new Section2() { Counter = Counter, Id = Key, Name = Name };
        }
    }
}
