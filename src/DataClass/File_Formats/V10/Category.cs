using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved category: an integer ID and a description. UniqueId and Tag exist only at runtime.
	/// </summary>
	public class Category
	{
		/// <summary>
		/// Ez egy állandó ID.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public int Id { get; set; }
		/// <summary>
		/// Ez egy állandó leírás.
		/// </summary>
		[JsonProperty(PropertyName = "d1")]
		public string Description { get; set; }
		/// <summary>
		/// Ez egy hozzáadási GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }

		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; } = null;

		/// <summary>
		/// Ez egy konstruktor.
		/// </summary>
		public Category()
		{
			Id = 0;
			Description = "";
		}
	}
}
