/*
 * Holds one question as stored in the exam file and converts it into the DataClass.Question2
 * model. ToModel assigns a new Guid, kept in LocalId for linking, copies the text fields, casts
 * the stored integer type to QuestionKind and builds answers only for some kinds. AnswerLocalIds
 * must be filled before ToModel for its Guids to reach the model's image dependencies.
 * PrepareCaseStudy is separate and fills CleanedCaseStudy from the HTML case study text.
 */
using ExamCreator.DataClass.File_Formats.V6;
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ExamCreator.DataClass.File_Formats.V7
{
    public class Question2
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// ToModel casts this number directly to QuestionKind, so stored values must match that
        /// enum's values.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Kind { get; set; }

        [JsonProperty(PropertyName = "section")]
        public QuestionSection Section { get; set; }

        [JsonProperty(PropertyName = "isCrypt")]
        public bool IsCrypt { get; set; }

        [JsonProperty(PropertyName = "question")]
        public string QuestionText { get; set; }

        [JsonProperty(PropertyName = "caseStudy")]
        public string CaseStudyText { get; set; }

        [JsonIgnore]
        public string CleanedCaseStudy { get; set; }

        [JsonProperty(PropertyName = "explanation")]
        public string Explanation { get; set; }

        [JsonProperty(PropertyName = "rightAnswers")]
        public string RightAnswers { get; set; }

        [JsonProperty(PropertyName = "answers")]
        public List<Answer> Answers { get; set; } = new List<Answer>(); //answers

        [JsonProperty(PropertyName = "examId")]
        public int ExamId { get; set; }

        [JsonProperty(PropertyName = "testletId")]
        public int TestletId { get; set; }

        [JsonProperty(PropertyName = "exhibits")]
        public List<string> Exhibits { get; set; } = new List<string>();

        [JsonIgnore]
        public Guid LocalId { get; set; }

        [JsonIgnore]
        public List<Guid> AnswerLocalIds { get; set; } = new List<Guid>();

        ///<summary>
        /// Converts the stored question into its model.
        ///</summary>
        internal DataClass.Question2 ToModel()
        {
            App exTmp = (App)System.Windows.Application.Current;
            LocalId = Guid.NewGuid();
            DataClass.Question2 tmpQ = new DataClass.Question2(true)
            {
                Id = LocalId,
                Prompt = QuestionText,
                Explanation = Explanation,
                RightAnswers = RightAnswers,
                IsEncrypted = IsCrypt,
                Type = (QuestionKind)Kind,
                ImageId = Guid.Empty,
                Name = Name
            };
            foreach (Guid s in AnswerLocalIds) tmpQ.Dependencies.Images.Add(s);
            // Paragraph2 and Heading questions keep their stored answers, each converted and tied
            // to the new question Guid; every other kind except Table2 ends up with no answers.
            if (tmpQ.Type == QuestionKind.Paragraph2 || tmpQ.Type == QuestionKind.Heading)
            {
                foreach (Answer x in Answers)
                {
                    AnswerOption tmpAn = x.ToRecord();
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { tmpAn.Document = FlowDocumentHelper.HtmlToFlowDocument(tmpAn.Answer); }); // need to do this as it is called from a thread or the text will show as nothing
                    // Set after conversion so each answer points at the model's Guid rather than
                    // the file's integer QuestionId.
                    tmpAn.QuestionId = tmpQ.Id;
                    tmpQ.Answers.Add(tmpAn);
                }
            }
            else if (tmpQ.Type == QuestionKind.Table2)
            {
                // A Table2 question gets one answer whose text is its RightAnswers string, so the
                // stored answer list is not used for it.
                AnswerOption tmpAn = new AnswerOption()
                {
                    Id = Guid.NewGuid(),
                    QuestionId = tmpQ.Id,
                    Answer = tmpQ.RightAnswers
                };
                tmpQ.Answers.Add(tmpAn);
            }
            return tmpQ;
        }

        internal void PrepareCaseStudy()
        {
            // Removes HTML tags and surrounding whitespace; CaseStudyText must already be set.
            CleanedCaseStudy = TextUtilities.StripHtml(CaseStudyText).Trim();
        }
    }
}
