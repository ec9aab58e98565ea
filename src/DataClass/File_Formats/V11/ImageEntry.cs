/*
 * Pairs a bitmap with a name and Guid, with Name and Id mapped to JSON keys d1 and d2 and Source
 * excluded from serialization.
 */
using System;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class ImageEntry
    {
        public BitmapImage Image { get; set; }

        [Newtonsoft.Json.JsonProperty("d1")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("d2")]
        public Guid Id { get; set; }

        // Konstruktor pro JSON
        public ImageEntry()
        {
            Image = null;
            Name = "";
        }

        // Konstruktor pro inicializaci s bitmapou
        public ImageEntry(BitmapImage image)
        {
            this.Image = image;
            // Only this constructor creates a new Guid, and it leaves Name null. The parameterless
            // one keeps Guid.Empty until deserialization sets Id.
            Id = Guid.NewGuid();
        }

        [Newtonsoft.Json.JsonIgnore]
        public object Source { get; set; }
    }
}
