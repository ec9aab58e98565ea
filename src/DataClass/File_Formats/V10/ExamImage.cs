using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved form of an image. Writing ImageData also recomputes ImageHash, so the hash always
	/// follows the stored data rather than any hash read from the file.
	/// </summary>
	public class ExamImage
	{
		/// <summary>
		/// Ez a képfájl hash-e.
		/// </summary>
		[JsonProperty(PropertyName = "imageHash")]
		public string ImageHash { get; set; }

		/// <summary>
		/// A képfájl eredeti neve.
		/// </summary>
		[JsonProperty(PropertyName = "imageName")]
		public string ImageName { get; set; }

		/// <summary>
		/// A képfájlhoz tartozó ID.
		/// </summary>
		[JsonProperty(PropertyName = "imageID")]
		public int ImageId { get; set; }

		/// <summary>
		/// A képfájlhoz tartozó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }
		/// <summary>
		/// Cached picture. When set, GetImage returns it and never reads ImageData.
		/// </summary>
		BitmapImage bitmapImage = null;     // Ez a BitmapImage tulajdonsága, amennyiben a képfájlok nem itt kerülnek beolvasásra.
		/// <summary>
		/// Holds either a local file path or Base64 text. GetImage tells them apart by checking
		/// whether a file exists at this path.
		/// </summary>
		string imageData = "";              // Ez a képfájl adata (útvonal vagy Base64 szöveg).
		[JsonProperty(PropertyName = "imageDump")]
		public string ImageData
		{
			get
			{
				return imageData;
			}
			set
			{
				// The hash is computed before the data is stored. If a JSON file lists "imageHash"
				// before "imageDump", the value read for the hash is overwritten here.
				ImageHash = ImageUtility.ComputeMd5Hex(value);    // Hash-elés
				imageData = value;                              // A képfájl adatának beállítása.
			}
		}

		/// <summary>
		/// Ez az a BitmapImage, amit a képfájl képviselésére használunk.
		/// </summary>
		/// <returns></returns>
		public BitmapImage GetImage()
		{
			// Amennyiben a BitmapImage nincs beállítva, akkor feltételezzük, hogy ez egy stand-alone változat és kérdezzük le a képet a file-ból.
			if (bitmapImage != null) return bitmapImage;       // Itt van.
			else if (System.IO.File.Exists(ImageData)) return new BitmapImage(new Uri(ImageData));
			// Reached when no cached picture is set and no file exists at ImageData, so the text
			// is decoded as Base64.
			return ImageUtility.FromBase64Image(ImageData);
		}

		/// <summary>
		/// A BitmapImage beállítása.
		/// </summary>
		/// <param name="image"></param>
		public void SetImage(BitmapImage image)
		{
			bitmapImage = image;
		}

		/// <summary>
		/// Ez a megjelenítendő kép.
		/// </summary>
		public object DisplayImage
		{
			get
			{
				return GetImage();
			}
		}
		/// <summary>
		/// Only clears references; the finalizer releases nothing else.
		/// </summary>
		~ExamImage()
		{
			// Destruktor
			LinkedImage = null;
			bitmapImage = null;
		}
		/// <summary>
		/// Ez egy kapcsolódó képfájl.
		/// </summary>
		public ExamImage LinkedImage { get; set; }
			= null;
		/// <summary>
		/// Ez a képfájl konstruktora.
		/// </summary>
		public ExamImage()
		{
			// Konstruktor

		}
	}
}
