/*
 * Flat JSON mapping of product details: title, description, code name, version, tag, activation
 * text and the user's email and name. All are strings that default to empty, so absent fields read
 * as empty rather than null.
 */
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExamCreator.DataClass
{
    public class ProductInfo
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } = "";
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; } = "";
        [JsonProperty(PropertyName = "product_code_name")]
        public string ProductCodeName { get; set; } = "";
        [JsonProperty(PropertyName = "product_version")]
        public string ProductVersion { get; set; } = "";
        [JsonProperty(PropertyName = "tag_item")]
        public string TagItem { get; set; } = "";
        /// <summary>
        /// Activation is carried as a plain string; nothing in this class parses or checks it.
        /// </summary>
        [JsonProperty(PropertyName = "activation")]
        public string Activation { get; set; } = "";
        [JsonProperty(PropertyName = "user_email")]
        public string UserEmail { get; set; } = "";
        [JsonProperty(PropertyName = "user_name")]
        public string UserName { get; set; } = "";
    }

}
