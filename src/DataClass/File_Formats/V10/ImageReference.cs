using Newtonsoft.Json;
using System;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Links an integer image ID from the file to a GUID used at runtime. Only the ID and path
	/// are saved; the image exists only at runtime.
	/// </summary>
	public class ImageReference
	{
		/// <summary>
		/// Ez a hivatkozott kép.
		/// </summary>
		[JsonIgnore]
		public BitmapImage Image { get; set; }
			= null;
		/// <summary>
		/// Ez egy állandó ID.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public int Id { get; set; }
		/// <summary>
		/// Ez a képfájl helyi útvonala.
		/// </summary>
		[JsonProperty(PropertyName = "d1")]
		public string FilePath { get; set; }
		/// <summary>
		/// Ez egy állandó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }
		/// <summary>
		/// Ez egy konstruktor.
		/// </summary>
		public ImageReference()
		{
			Image = null;
			FilePath = "";
		}
		/// <summary>
		/// Ez egy felemás konstruktor.
		/// </summary>
		/// <param name="image"></param>
		public ImageReference(BitmapImage image)
		{
			// Only Image is set here; FilePath stays null rather than empty.
			this.Image = image;
		}
		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; }
			= null;
	}
}
