/*
 * Maps license JSON fields onto properties: a validity period held as long timestamps, the device
 * count, type, machine, version, an active flag and a nested owner. Absent fields keep their
 * defaults of zero, false, empty strings and an empty owner.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass
{
    public class LicenseInfo
    {
        /// <summary>
        /// The start and end dates stay raw longs; unlike ActivationRecord.Date, this class does no
        /// conversion.
        /// </summary>
        [JsonProperty(PropertyName = "date_start")]
        public long StartDate { get; set; } = 0;
        [JsonProperty(PropertyName = "date_finish")]
        public long EndDate { get; set; } = 0;
        [JsonProperty(PropertyName = "devices")]
        public int DeviceCount { get; set; } = 0;
        [JsonProperty(PropertyName = "type")]
        public string LicenseType { get; set; } = "";
        [JsonProperty(PropertyName = "machine")]
        public string MachineName { get; set; } = "";
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; } = "";
        [JsonProperty(PropertyName = "is_active")]
        public bool IsActive { get; set; } = false;
        /// <summary>
        /// Preinitialized, so Owner.Email and Owner.Name can be read without a null check when the
        /// user field is absent.
        /// </summary>
        [JsonProperty(PropertyName = "user")]
        public LicenseOwner Owner { get; set; } = new LicenseOwner();

        /// <summary>
        /// Email and name pair mapped from the nested user object.
        /// </summary>
        public class LicenseOwner
        {
            [JsonProperty(PropertyName = "email")]
            public string Email { get; set; } = "";
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; } = "";
        }
    }
}
