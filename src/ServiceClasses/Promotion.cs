/*
 * Holds a promotional offer read from JSON by Newtonsoft, with snake_case keys mapped through
 * JsonProperty. Every property starts as an empty string or zero, so a key missing from the JSON
 * keeps that default.
 */
using Newtonsoft.Json;

namespace ExamCreator.ServiceClasses
{
    public class Promotion
    {
        [JsonProperty("product")]
        public string Product { get; set; } = "";

        [JsonProperty("coupon")]
        public string Coupon { get; set; } = "";

        [JsonProperty("new_price")]
        public double NewPrice { get; set; } = 0.0;

        [JsonProperty("old_price")]
        public double OldPrice { get; set; } = 0.0;

        [JsonProperty("percent")]
        public int Percent { get; set; } = 0;

        [JsonProperty("text")]
        public string Text { get; set; } = "";

        [JsonProperty("title")]
        public string Title { get; set; } = "";

        [JsonProperty("url")]
        public string Url { get; set; } = "";
    }
}
