/*
 * JSON body that LicenseManager.ActivateAsync posts to request activation, with wire keys fixed by
 * the attributes.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass
{
    public class LicenseRequest
    {
        [JsonProperty(PropertyName = "app")]
        public String App { get; set; } = "";

        [JsonProperty(PropertyName = "key")]
        public String Key { get; set; } = "";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; } = "";

        [JsonProperty(PropertyName = "machine")]
        public String Machine { get; set; } = "";

        [JsonProperty(PropertyName = "version")]
        public String Version { get; set; } = "";


        public LicenseRequest(string App, string Email, string Key, string Version)
        {
            this.App =App;
            // Trimmed and uppercased, so " abcd-1234 " is sent as "ABCD-1234". A null key or email
            // throws here.
            this.Key = Key.Trim().ToUpper();
            this.Email = Email.Trim().ToLower();
            // Machine is not a constructor argument; it is always the current computer's name.
            this.Machine = Environment.MachineName;
            this.Version = Version;
        }
    }
}
