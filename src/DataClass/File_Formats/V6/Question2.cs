/*
 * Holds one question as read from a JSON document and converts it into the application's question
 * model. ToModel assigns a new Guid to both Key and the model, copies the text fields, and casts
 * the stored integer type to QuestionKind. What happens to the answers depends on that kind. Two
 * kinds convert each stored answer and build a flow document from its HTML. One kind gets a single
 * answer holding the right-answers string, and every other kind gets no answers. AnswerKeys is not
 * serialized and must be filled before ToModel for the image dependencies to be set.
 */
using System;
using System.Collections.Generic;
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System.Windows;

namespace ExamCreator.DataClass.File_Formats.V6
{
    /// <summary>
    /// A question in the test
    /// </summary>
    public class Question2
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }
        [JsonProperty(PropertyName = "section")]
        public QuestionGroup Section { get; set; }
        [JsonProperty(PropertyName = "isCrypt")]
        public bool IsCrypted { get; set; }
        [JsonProperty(PropertyName = "question")]
        public string Text { get; set; }
        [JsonProperty(PropertyName = "caseStudy")]
        public string CaseStudy { get; set; }
        [JsonIgnore]
        public string PlainCaseStudy { get; set; }
        [JsonProperty(PropertyName = "explanation")]
        public string Explanation { get; set; }
        [JsonProperty(PropertyName = "rightAnswers")]
        public string RightAnswers { get; set; }
        [JsonProperty(PropertyName = "examId")]
        public int ExamId { get; set; }
        [JsonProperty(PropertyName = "testletId")]
        public int TestletId { get; set; }

        [JsonIgnore]
        public Guid Key { get; set; }
        [JsonProperty(PropertyName = "answers")]
        public List<Answer> Answers { get; set; } = new List<Answer>();

        [JsonProperty(PropertyName = "exhibits")]
        public List<string> Exhibits { get; set; } = new List<string>();

        [JsonIgnore]
        public List<Guid> AnswerKeys { get; set; } = new List<Guid>();
        internal DataClass.Question2 ToModel()
        {
            var app = (App)System.Windows.Application.Current;
            Key = Guid.NewGuid();
            var model = new DataClass.Question2(true) { Id = Key, Prompt = Text, Explanation = Explanation, RightAnswers = RightAnswers, IsEncrypted = IsCrypted, Type = (QuestionKind)Type, ImageId = System.Guid.Empty, Name = Name };
            foreach (var key in AnswerKeys) model.Dependencies.Images.Add(key);
            if (model.Type == QuestionKind.Paragraph2 || model.Type == QuestionKind.Heading)
            {
                foreach (var answer in Answers)
                {

                    var option = answer.ToModel();
                    // The flow document is built on the application dispatcher's thread because
                    // WPF document objects belong to the thread that creates them. Invoke is
                    // synchronous, so ToModel waits for each conversion to finish.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        option.Document = FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                    });
                    option.QuestionId = model.Id;
                    model.Answers.Add(option);
                }
            }
            else if (model.Type == QuestionKind.Table2)
            {
                // The whole RightAnswers string becomes one answer with its own new Guid, linked
                // back to the question by QuestionId.
                var clozeAnswer = new AnswerOption() { Id = System.Guid.NewGuid(), QuestionId = model.Id, Answer = model.RightAnswers };
                model.Answers.Add(clozeAnswer);
            }
            return model;
        }

        internal void DecodeCaseStudy()
        {
            // PlainCaseStudy is a derived, unserialized copy with the HTML tags removed and outer
            // whitespace trimmed. It stays null until this method runs.
            PlainCaseStudy = TextUtilities.StripHtml(CaseStudy).Trim();
        }
    }
}
