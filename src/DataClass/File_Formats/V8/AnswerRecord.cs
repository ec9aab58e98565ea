/*
 * Version 8 JSON answer record, keyed by id, answer and questionId. ToModel gives the resulting
 * AnswerOption a new random Guid and copies only the answer text.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V8 {
    public class AnswerRecord {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "answer")]
        public string Answer { get; set; }

        [JsonProperty(PropertyName = "questionId")]
        public int QuestionId { get; set; }

        internal AnswerOption ToModel() {
            return new AnswerOption() {
                Id = Guid.NewGuid(),
                Answer = Answer
            };
        }
    }
}
