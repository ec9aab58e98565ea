/*
 * Plain data shape of a copied question: scalar fields, string lists and nested answer choices.
 * Every string and list starts initialised, so a fresh instance carries empty values instead of
 * nulls.
 */
using System;
using System.Collections.Generic;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// A question as it is put on the clipboard: texts as RTF, images as Base64 PNG.
    /// </summary>
    public class QuestionData
    {
        /// <summary>
        /// Only the symbol and the answer text of each choice travel with the copy; the option's
        /// own id and question id are left out.
        /// </summary>
        public class AnswerChoice
        {
            public string Symbol { get; set; } = "";

            public string Answer { get; set; } = "";
        }

        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public bool IsFlagged { get; set; }

        public string Prompt { get; set; } = "";

        public string Topic { get; set; } = "";

        public string Comments { get; set; } = "";

        public int Difficulty { get; set; }

        public string Explanation { get; set; } = "";

        public string Hint { get; set; } = "";

        public string Reference { get; set; } = "";

        public List<AnswerChoice> Choices { get; set; } = new List<AnswerChoice>();

        public List<string> Tags { get; set; } = new List<string>();
    }
}
