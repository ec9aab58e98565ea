using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Documents;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// One answer of a question: its text, its symbol and the rich text shown in the editors.
    /// </summary>
    public class AnswerOption
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "questionId")]
        public Guid QuestionId { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "answer")]
        public string Answer { get; set; } = "";

        [JsonProperty(PropertyName = "symbol")]
        public string Symbol { get; set; } = "";

        [JsonIgnore]
        public FlowDocument Document { get; set; }

        public AnswerOption()
        {
            Application.Current.Dispatcher.Invoke(() => { Document = new FlowDocument(); });
        }

        /// <summary>
        /// Copies the values; the document is not shared with the source.
        /// </summary>
        public AnswerOption(AnswerOption source)
        {
            Id = source.Id;
            QuestionId = source.QuestionId;
            Answer = source.Answer;
            Symbol = source.Symbol;
        }

        /// <summary>
        /// Plain text of the document, or the stored answer when there is no document.
        /// </summary>
        public string GetText()
        {
            if (Document == null) return Answer;
            return new TextRange(Document.ContentStart, Document.ContentEnd).Text;
        }

        public void ClearDocument()
        {
            Document?.Blocks.Clear();
            Document = null;
        }
    }
}
