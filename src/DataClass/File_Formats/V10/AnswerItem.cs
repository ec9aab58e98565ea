using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// One answer text as saved. Tag keeps the source option for the current session and is not
	/// written to JSON.
	/// </summary>
	public class AnswerItem
	{
		/// <summary>
		/// Ez a válaszmezőhöz tartozó szöveg.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public string  Text { get; set; }
		/// <summary>
		/// Ez a konstruktor.
		/// </summary>
		public AnswerItem()
		{
			Text = "";
		}
		/// <summary>
		/// Ez a felemás konstruktor.
		/// </summary>
		/// <param name="option"></param>
		public AnswerItem(AnswerOption option)
		{
			// Only the answer text is saved. Other option fields, such as Symbol, are rebuilt on
			// load.
			Text = option.Answer;
			Tag = option;
		}
		/// <summary>
		/// Ez a konverziós függvény.
		/// </summary>
		/// <returns></returns>
		internal AnswerOption ToAnswerOption()
		{
			// Produces a fresh option with just the text; the caller assigns the symbol.
			return new AnswerOption() { Answer = Text };
		}
		/// <summary>
		/// Ez a forrásobjektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; } 
			= null;
	}
}
