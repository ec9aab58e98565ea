/*
 * Serializable form of a question (Question2), keyed d0 to d13, including its answers as Answer2
 * items and its attached image ids. The model constructor flattens the question and stores three
 * caller-supplied ids plus the id of its section. ToSource rebuilds a Question2, converting
 * answers back and numbering their Symbol by question type. ReferencesImage checks whether the
 * stored text, answers or image ids mention a given image.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class QuestionItem
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "d0")]
        public Guid Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d1")]
        public string Title { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d2")]
        public string Header { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d3")]
        public string Footer { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d4")]
        public string Text { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d5")]
        public int Kind { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d6")]
        public Guid SourceId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d7")]
        public Guid GroupId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d8")]
        public Guid CategoryId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d9")]
        public Guid ReferenceId { get; set; }
        /// <summary>
        /// The attribute still applies to IsModified across the blank line, so it is stored as d10.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "d10")]

        public bool IsModified { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "d11")]
        public List<Answer2> Answers { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "d12")]
        public List<Guid> AttachmentIds { get; set; } = new List<Guid>();
        [Newtonsoft.Json.JsonIgnore]
        public object Source { get; set; }

        private Guid ImageIdTemp = Guid.Empty;
        [Newtonsoft.Json.JsonProperty(PropertyName = "d13")]
        public Guid ImageId { get => ImageIdTemp; set => ImageIdTemp = value; }

        /// <summary>
        /// Answers is left null here; ToSource, and ReferencesImage when Kind is 1 or 2, iterate
        /// it, so it must be set by d11 in the file or by the caller before they run.
        /// </summary>
        public QuestionItem()
        {
            Kind = 0;
            // The chained assignment sets Text, Footer and the local to "", so Header and Title
            // also start empty.
            string newNew= Footer = Text = "";
            Header = newNew;
            Title = newNew;
            IsModified = false;
        }
        /// <summary>
        /// The passed question is changed: one without a SectionLink is first given the selected
        /// exam's default section, so ReferenceId below is never read from null.
        /// </summary>
        public QuestionItem(Question2 question, Guid CorrectAnswers, Guid WrongAnswers, Guid Tag)
        {
            if (question.SectionLink == null)
            {
                question.SectionLink = AppState.Instance.SelectedExam.GetOrCreateDefaultSection();
            }
            // The question keeps its Id; ToSource copies it back, so a save then load keeps it.
            Id = question.Id;
            Kind = (int)question.Type;
            // The three Guid arguments are stored unchanged; ToSource does not copy them back to
            // the model.
            SourceId = CorrectAnswers;
            GroupId = WrongAnswers;
            CategoryId = Tag;
            ReferenceId = question.SectionLink.Id;
            Title = question.Name;
            Header = question.Prompt;
            Footer = question.Explanation;
            Text = question.RightAnswers;
            IsModified = false;
            ImageId = question.ImageId;
            Answers = new List<Answer2>();
            foreach (AnswerOption option in question.Answers)
            {
                Answers.Add(new Answer2(option));
            }
            foreach (Guid item in question.Dependencies.Images)
            {
                AttachmentIds.Add(item);
            }
            Source = question;
        }

        internal Question2 ToSource()
        {
            Question2 question = new Question2(true)
            {
                Id = Id,
                Type = (QuestionKind)Kind,
                Name = Title,
                Prompt = Header,
                Explanation = Footer,
                RightAnswers = Text,
                Answers = new List<AnswerOption>(),
                ImageId = ImageId
            };
            // Each answer is converted and tied to this question's Id. For Heading and Paragraph2
            // its Symbol comes from AppState.Instance.ProtectedValue at the index equal to the
            // number of answers already added, so the first answer uses index 0. For Table2 the
            // Symbol counts from 1, giving "1", "2", "3" for three answers. Other kinds keep the
            // Symbol that ToModel produced.
            foreach (Answer2 option in Answers)
            {
                AnswerOption newNew = option.ToModel();
                newNew.QuestionId = question.Id;
                if (question.Type == QuestionKind.Heading || question.Type == QuestionKind.Paragraph2)
                {
                    newNew.Symbol = AppState.Instance.ProtectedValue[question.Answers.Count].ToString();
                } else if (question.Type == QuestionKind.Table2) 
                {
                    newNew.Symbol = (question.Answers.Count + 1).ToString();
                }
                question.Answers.Add(newNew);
            }
            foreach (Guid item in AttachmentIds)
            {
                question.Dependencies.Images.Add(item);
            }
            return question;
        }

        internal bool ReferencesImage(ImageItem imageinfo)
        {
            string tempText = "[@_img_" + imageinfo.Id.ToString() + "_@]";
            if (Kind == 2 || Kind == 1)
            {
                foreach (Answer2 option in Answers)
                {
                    if (-1 != option.Text.IndexOf(tempText))
                    {
                        return true;
                    }
                }
            }
            if (-1 != Header.IndexOf(tempText))
            {
                return true;
            }
            if (-1 != Footer.IndexOf(tempText))
            {
                return true;
            }
            if (Guid.Empty != AttachmentIds.Where(x => x.Equals(imageinfo.Id)).FirstOrDefault())
            {
                return true;
            }
            if (ImageIdTemp == imageinfo.Id)
            {
                return true;
            }
            return false;
        }
    }
}
