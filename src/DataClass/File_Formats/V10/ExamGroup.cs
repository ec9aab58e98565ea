using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved question group. It keeps only Description; the CorrectAnswers entries are not turned
	/// into the block.
	/// </summary>
	public class ExamGroup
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
		/// Ez a párok jó válaszainak gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d2")]
		public ObservableCollection<int> CorrectAnswers { get; set; }
		/// <summary>
		/// Ez egy állandó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }
		/// <summary>
		/// Ez egy konstruktor.
		/// </summary>
		public ExamGroup()
		{
			Id = 0;
			Description = "";
			CorrectAnswers = new ObservableCollection<int>();
		}
		/// <summary>
		/// Ez egy felemás konstruktor.
		/// </summary>
		/// <param name="block"></param>
		public ExamGroup(QuestionBlock block)
		{
			// Id is left at zero and the block's answers are not copied.
			Description = block.Title;
			CorrectAnswers = new ObservableCollection<int>();
		}
		/// <summary>
		/// Ez egy konverziós csomópont.
		/// </summary>
		/// <returns></returns>
		internal QuestionBlock ToQuestionBlock()
		{
			// A new GUID on every conversion, as with the other records.
			UniqueId = Guid.NewGuid();
			return new QuestionBlock(true) { Id = UniqueId, Title = Description };
		}
		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; } = null;
	}
}
