using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved page. Limit defaults to 20 when the file does not set "d3".
	/// </summary>
	public class ExamPage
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
		/// Ez egy állandó hozzáadási szöveg.
		/// </summary>
		[JsonProperty(PropertyName = "d2")]
		public string Title { get; set; }
		/// <summary>
		/// Ez egy korlát (alapértelmezés: 20).
		/// </summary>
		[JsonProperty(PropertyName = "d3")]
		public int Limit { get; set; }
		/// <summary>
		/// Ez egy állandó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }
		/// <summary>
		/// Ez a csomópontok gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d4")]
		public List<QuestionNode> Sections { get; set; }
			= new List<QuestionNode>();
		/// <summary>
		/// Ez a képek ID-inak gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d5")]
		public List<int> ImageIds { get; set; }
			= new List<int>();
		/// <summary>
		/// Ez azon csoportok jó ID-inak a gyűjteménye, ahová az elem besorolható.
		/// </summary>
		[JsonProperty(PropertyName = "d6")]
		public List<int> CorrectAnswers { get; set; }
			= new List<int>();
		/// <summary>
		/// Ez egy konstruktor.
		/// </summary>
		public ExamPage()
		{
			Id = 0;
			Title = "";
			Description = "";
			Limit = 20;
		}
		/// <summary>
		/// Ez egy konverziós metódus.
		/// </summary>
		internal Exam3 ToExam3(Exam2 selectedExam, ObservableCollection<ImageReference> images)
		{
			// A new GUID for each conversion. selectedExam is not used here.
			UniqueId = Guid.NewGuid();
			Exam3 page = new Exam3(true) { Id = UniqueId, Title3 = Title, Title = Description, Sections = new ObservableCollection<ContentNode>() };
			foreach (var node in Sections)
				page.Sections.Add(node.ToContentNode());
			// Resolves saved image IDs through the loaded references. The images must already have
			// their UniqueId set, or Guid.Empty is linked.
			foreach (int imageId in ImageIds)
			{
				var image = images.FirstOrDefault(x => x.Id == imageId);
				// An ID with no matching reference is skipped silently. With duplicate IDs, the
				// first match wins.
				if (image != null)
					page.Service.Images.Add(image.UniqueId);
			}
			return page;
		}
		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; } 
			= null;
	}
}
