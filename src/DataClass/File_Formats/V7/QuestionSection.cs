/*
 * Holds a question section read from JSON and converts it into a Section2 model, keeping its Name
 * and Counter.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V7
{
    public class QuestionSection
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "counter")]
        public int Counter { get; set; }

        [JsonIgnore]
        public Guid LocalId { get; set; }

        ///<summary>
        /// Converts the stored section into its model.
        ///</summary>
        internal Section2 ToModel()
        {
            // Each call draws a new Guid and overwrites LocalId, so LocalId matches only the
            // latest model created.
            LocalId = Guid.NewGuid();
            return new Section2()
            {
                Counter = Counter,
                Id = LocalId,
                Name = Name
            };
        }
    }
}
