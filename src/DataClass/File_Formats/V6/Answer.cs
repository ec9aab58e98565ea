/*
 * Holds one answer as read from JSON and converts it into the model's AnswerOption.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V6
{
    public class Answer
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "answer")]
        public string AnswerText { get; set; }

        [JsonProperty(PropertyName = "questionId")]
        public int QuestionId { get; set; }  //questionId

        /// <summary>
        /// Each call makes a new random Guid, so two calls on the same answer give different ids;
        /// QuestionId is not copied into the option.
        /// </summary>
        internal AnswerOption ToModel()
        {
            return new AnswerOption()
            {
                Id = Guid.NewGuid(),
                Answer = AnswerText
            };
        }
    }
}
