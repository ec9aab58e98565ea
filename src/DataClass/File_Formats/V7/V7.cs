/*
 * JSON records for the V7 format, mapped to their JSON names through Newtonsoft.Json attributes;
 * an Answer can be turned into an AnswerOption for the in-memory model.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace ExamCreator.DataClass.File_Formats.V7
{
    /// <summary>
    ///     答案
    /// </summary>
    public class Answer
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "answer")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "questionId")]
        public int QuestionId { get; set; }

        /// <summary>
        /// Each call makes a new random Guid, so two calls give two options with different ids; the
        /// integer Id and QuestionId are not carried over, and the option's QuestionId is left for
        /// the caller to set.
        /// </summary>
        internal AnswerOption ToRecord()
        {
            return new AnswerOption
            {
                Id = Guid.NewGuid(),
                Answer = Text
            };
        }
    }

    /// <summary>
    ///     Case study
    /// </summary>
    public class CaseStudy
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        public CaseStudy()
        {
        }
    }
}
