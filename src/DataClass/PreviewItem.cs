/*
 * Holds a preview's id and pixel size, serialized under the short keys d0 to d2. The bitmap is
 * excluded from JSON and must be set after deserialization.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass
{
    public class PreviewItem
    {
        [JsonProperty(PropertyName = "d0")]
        public Guid Id { get; set; }


        [JsonProperty(PropertyName = "d1")]
        public int Width { get; set; }


        [JsonProperty(PropertyName = "d2")]
        public int Height { get; set; }


        [JsonIgnore]
        public BitmapImage Preview { get; set; }


        public enum ItemKind { ItemAsText, ItemAsImage };
    }
}
