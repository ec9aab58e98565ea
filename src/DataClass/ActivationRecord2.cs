/*
 * JSON body that LicenseManager.ValidateAsync posts to the server. JsonProperty fixes the
 * lowercase wire keys, so renaming a C# property does not change the JSON.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass
{
    public class ActivationRecord2
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "date")]
        public long Date { get; set; } = 0;

        [JsonProperty(PropertyName = "machine")]
        public string Machine { get; set; } = "";

        [JsonProperty(PropertyName = "version")]
        public String Version { get; set; } = "";

        [JsonProperty(PropertyName = "platform")]
        public String Platform { get; set; } = "";
    }
}
