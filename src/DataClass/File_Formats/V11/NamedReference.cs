/*
 * Serializable id-and-name pair, keyed d0 and d1, built from a Section2 model or left with an
 * empty name for Json.NET to fill; Source is excluded from the JSON.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class NamedReference
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "d0")]
        public Guid Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d1")]
        public string Name { get; set; }


        public NamedReference()
        {
            Name = "";
        }
        public NamedReference(Section2 section)
        {
            Id = section.Id;
            Name = section.Name;
        }

        [Newtonsoft.Json.JsonIgnore]
        public object Source { get; set; }
    }
}
