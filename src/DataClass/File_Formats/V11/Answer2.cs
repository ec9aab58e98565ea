/*
 * Maps one answer option to and from a JSON form that stores only the answer text under a short
 * property name.
 */
using Newtonsoft.Json;
using ExamCreator.ServiceClasses;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class Answer2
    {
        [JsonProperty(PropertyName = "d0")]
        public string Text { get; set; }
        public Answer2()
        {
            Text = "";
        }
        public Answer2(AnswerOption answer)
        {
            Text = answer.Answer;
            Source = answer;
        }

        /// <summary>
        /// Builds a fresh option from Text alone, so the unserialized Source object set by the
        /// converting constructor is not used here.
        /// </summary>
        internal AnswerOption ToModel()
        {
            return new AnswerOption { Answer = Text };
        }

        [JsonIgnore]
        public object  Source { get; set; }
    }
}
