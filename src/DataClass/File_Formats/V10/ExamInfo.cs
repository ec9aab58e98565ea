using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved exam settings. Strings default to empty rather than null, so code that reads a record
	/// created by the constructor need not check for null.
	/// </summary>
	public class ExamInfo
	{
		/// <summary>
		/// Ez egy állandó ID.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public int Id { get; set; }
		/// <summary>
		/// Ez egy leírás.
		/// </summary>
		[JsonProperty(PropertyName = "d1")]
		public string Description { get; set; }
		/// <summary>
		/// Ez egy korosztály megjelölése.
		/// </summary>
		[JsonProperty(PropertyName = "d2")]
		public string AgeGroup { get; set; }
		/// <summary>
		/// Ez a megszerezhető legtöbb pont.
		/// </summary>
		[JsonProperty(PropertyName = "d3")]
		public int MaxPoints { get; set; }
		/// <summary>
		/// Ez egy kis szám, ami meghatározza a szabadszöveges kérdés megválaszolásához adott válaszok számát.
		/// </summary>
		[JsonProperty(PropertyName = "d4")]
		public int AnswerCount { get; set; }
		/// <summary>
		/// Ez egy szabály, amit a válaszoknak meg kell felelniük.
		/// </summary>
		[JsonProperty(PropertyName = "d5")]
		public string Rule { get; set; }
		/// <summary>
		/// Ez a fájl neve.
		/// </summary>
		[JsonProperty(PropertyName = "d6")]
		public string FileName { get; set; }
		/// <summary>
		/// Ez egy tervezet, ami megadja, hogy milyen formátumban vegye át a válaszmező adatait.
		/// </summary>
		[JsonProperty(PropertyName = "d7")]
		public string Format { get; set; }
		/// <summary>
		/// Ez a vizsga dátuma.
		/// </summary>
		[JsonProperty(PropertyName = "d8")]
		public string ExamDate { get; set; }
		/// <summary>
		/// Ez a helyesen megválaszolt szabályra visszaadott jelzés.
		/// </summary>
		[JsonProperty(PropertyName = "d9")]
		public string SuccessText { get; set; }
		/// <summary>
		/// Ez egy állandó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }

		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; }
		= null;
		/// <summary>
		/// Ez egy konstruktor.
		/// </summary>
		public ExamInfo()
		{
			// These defaults apply only to fields that a loaded file omits. A field that is
			// present in the file, even if it holds null, replaces them.
			Id = 0;
			Description = "";
			AgeGroup = "";
			MaxPoints = 0;
			AnswerCount = 0;
			Rule = "";
			FileName = "";
			Format = "";
			ExamDate = "";
			SuccessText = "";
		}
	}
}
