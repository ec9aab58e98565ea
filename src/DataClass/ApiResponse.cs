/*
 * Generic JSON envelope that pairs a typed payload with a success flag and error text; when those
 * fields are absent, Success stays false and Error stays empty.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;

namespace ExamCreator.DataClass
{
    public class ApiResponse<T>
    {
        [JsonProperty(PropertyName = "data")]
        public T Data { get; set; }
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; } = false;
        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; } = "";
    }
}
