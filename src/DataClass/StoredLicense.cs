/*
 * Contents of the license file: serialized to JSON and encrypted by LicenseManager.ActivateAsync,
 * then decrypted and parsed by Load.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass
{
    public class StoredLicense
    {
        [JsonProperty(PropertyName = "activation_id")]
        public Guid ActivationId { get; set; } = Guid.Empty;


        [JsonProperty(PropertyName = "activation")]
        public LicenseInfo Activation { get; set; } = new LicenseInfo();

        [JsonProperty(PropertyName = "user_name")]
        public String UserName { get; set; } = "";

        [JsonProperty(PropertyName = "app_data")]
        public string AppData { get; set; } = "";

        [JsonProperty(PropertyName = "cpu_count")]
        public int CpuCount { get; set; } = 0;
    }
}
