using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved form of a question. JSON keys d0 to d13 are fixed names in the file, so renaming a
	/// property is safe but changing a key breaks older files.
	/// </summary>
	public class QuestionData
	{
		/// <summary>
		/// Ez egy állandó ID.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public int Id { get; set; }
		/// <summary>
		/// Ez a kérdés neve.
		/// </summary>
		[JsonProperty(PropertyName = "d1")]
		public string  Name { get; set; }
		/// <summary>
		/// Ez a kérdés szövege.
		/// </summary>
		[JsonProperty(PropertyName = "d2")]
		public string Prompt { get; set; } 
			= "";
		/// <summary>
		/// Ez a kérdés magyarázata.
		/// </summary>
		[JsonProperty(PropertyName = "d3")]
		public string Explanation { get; set; } 
			= "";
		/// <summary>
		/// Ez a kérdés helyes válasza.
		/// </summary>
		[JsonProperty(PropertyName = "d4")]
		public string RightAnswers { get; set; }
		/// <summary>
		/// Ez a kérdés típusa.
		/// </summary>
		[JsonProperty(PropertyName = "d5")]
		public int Type { get; set; }
		/// <summary>
		/// Ez a kérdés alapból elfedett státusza.
		/// </summary>
		[JsonProperty(PropertyName = "d6")]
		public int HiddenState { get; set; }
		/// <summary>
		/// Ez a kérdés beolvasható megjelenítéssel megjelenő státusza.
		/// </summary>
		[JsonProperty(PropertyName = "d7")]
		public int DisplayState { get; set; }
		/// <summary>
		/// Ez a kérdés életkori ajánlása.
		/// </summary>
		[JsonProperty(PropertyName = "d8")]
		public int AgeRecommendation { get; set; }
		/// <summary>
		/// Ez a kérdés időlimitjének ideje.
		/// </summary>
		[JsonProperty(PropertyName = "d9")]
		public int TimeLimit { get; set; }
		/// <summary>
		/// Ez egy érték, ami megadja, hogy a kérdés statikusan el van-e fedve.
		/// </summary>
		[JsonProperty(PropertyName = "d10")]
		public bool IsHidden { get; set; }
		/// <summary>
		/// Ez egy további egész érték.
		/// </summary>
		[JsonProperty(PropertyName = "d13")]
		public int AdditionalValue { get; set; }
		/// <summary>
		/// Ez egy állandó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid UniqueId { get; set; }
		/// <summary>
		/// Ez egy kapcsolódó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid RelatedGuid1 { get; set; }
		/// <summary>
		/// Ez egy kapcsolódó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid RelatedGuid2 { get; set; }
		/// <summary>
		/// Ez egy kapcsolódó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid RelatedGuid3 { get; set; }
		/// <summary>
		/// Ez egy kapcsolódó GUID.
		/// </summary>
		[JsonIgnore]
		public Guid RelatedGuid4 { get; set; }
		/// <summary>
		/// Ez a kérdéshez tartozó kép GUID-ja.
		/// </summary>
		[JsonIgnore]
		public Guid ImageGuid { get; set; }
		/// <summary>
		/// Ez egy válaszmező illesztő panelek gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d11")]
		public List<AnswerItem> Answers { get; set; }
			= new List<AnswerItem>();
		/// <summary>
		/// Ez a képek ID-inak gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d12")]
		public List<int> ImageIds { get; set; }
			= new List<int>();
		/// <summary>
		/// Ez a képek GUID-jainak gyűjteménye.
		/// </summary>
		[JsonIgnore]
		public List<Guid> ImageGuids { get; set; }
			= new List<Guid>();
		/// <summary>
		/// Ez egy kapcsolódó objektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; }
			= null;
		/// <summary>
		/// Ez a kérdés konstruktora.
		/// </summary>
		public QuestionData()
		{
			// Sets all numeric fields to zero. Fields missing from a JSON file keep these
			// defaults.
			TimeLimit = AdditionalValue = AgeRecommendation = DisplayState = HiddenState = Type = Id = 0;
			Explanation = RightAnswers = Prompt = Name = "";
			IsHidden = false;
		}
		/// <summary>
		/// Ez a konverziós függvény.
		/// </summary>
		/// <returns></returns>
		internal Question2 ToQuestion()
		{
			// Új GUID létrehozása.
			UniqueId = Guid.NewGuid();
			// Létrehozzuk a kérdést és konverziót hajtunk végre.
			Question2 question = new Question2(true) { Id = UniqueId, Type = (QuestionKind)Type, Name = Name, Prompt = Prompt, Explanation = Explanation, RightAnswers = RightAnswers, Answers = new List<AnswerOption>(), ImageId = ImageGuid };
			// Végigpörgetjük a panel gyűjteményt, és mindben elmentjük ID-kkal együtt.
			foreach (AnswerItem panel in Answers)
			{
				// ToAnswerOption copies only the text; the symbol is assigned by position below.
				AnswerOption option = panel.ToAnswerOption();
				option.QuestionId = question.Id;
				// Válaszmező jelének elmentése
				option.Symbol = AppState.Instance.ProtectedValue[question.Answers.Count].ToString();
				// Hozzáadjuk a gyűjteményhez.
				question.Answers.Add(option);
			}
			// Végigpörgetünk a képek GUID-jainak gyűjteményén.
			foreach (Guid imageGuid in ImageGuids)
			{
				// Hozzáadjuk a függőségekhez.
				question.Dependencies.Images.Add(imageGuid);
			}
			// Végül visszatérünk az új kérdéssel.
			return question;
		}
	}
}
