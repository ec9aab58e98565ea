using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved exam header. AnswerIds and CorrectAnswers are stored as integer IDs, but ToExam does
	/// not use them.
	/// </summary>
	public class ExamSection
	{
		/// <summary>
		/// Ez egy szám.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public int Id { get; set; }
		/// <summary>
		/// Ez egy leírás.
		/// </summary>
		[JsonProperty(PropertyName = "d1")]
		public string  Description { get; set; }
		/// <summary>
		/// Ez az egészítő válaszok gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d2")]
		public ObservableCollection<int> AnswerIds { get; set; }
		/// <summary>
		/// Ez a jó válaszok gyűjteménye
		/// </summary>
		[JsonProperty(PropertyName = "d3")]
		public ObservableCollection<int> CorrectAnswers { get; set; }
		/// <summary>
		/// Ez egy állandó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }
		/// <summary>
		/// Ez egy konstruktor.
		/// </summary>
		public ExamSection()
		{
			Id = 0;
			Description = "";
			AnswerIds = new ObservableCollection<int>();
			CorrectAnswers = new ObservableCollection<int>();
		}
		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; } = null;
		/// <summary>
		/// Ez a konverziós függvény.
		/// </summary>
		/// <returns></returns>
		internal Exam ToExam()
		{
			// Each call gives a new GUID, so the same record loaded twice yields two distinct
			// exams. Links to this record should use UniqueId only after this call.
			UniqueId = Guid.NewGuid();
			return new Exam(true) { Id = UniqueId, Title = Description };
		}
	}
}
