/*
 * Maps one activation entry to and from JSON with Newtonsoft.Json and adds a date computed from
 * its millisecond Unix timestamp.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass
{
    public class ActivationRecord
    {

        /// <summary>
        /// Not serialized; UnixTimestamp is read as milliseconds, so 1000 gives the UTC clock time
        /// one second after the epoch, and the default 0 gives the epoch, never null; values
        /// outside DateTimeOffset's range throw.
        /// </summary>
        [JsonIgnore]
        public DateTime? Date
        {
            get
            {
                var unixTimestampMilliseconds = UnixTimestamp;
                var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(unixTimestampMilliseconds);
                DateTime? dateTime = dateTimeOffset.DateTime;
                return dateTime;
            }
        }
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty(PropertyName = "date")]
        public long UnixTimestamp { get; set; } = 0;
        [JsonProperty(PropertyName = "machine")]
        public string MachineName { get; set; } = "";
        [JsonProperty(PropertyName = "ip")]
        public string IpAddress { get; set; } = "";
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; } = "";
        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; } = "";


    }
}
