/*
 * Wraps a Question2, optionally with the QuestionBlock that holds it, as a flat row of display
 * values that the constructor copies once. Code falls back to "-" when there is no parent, and
 * Text falls back to "-" when the question has no section link.
 */
using System;
using ExamCreator.DataClass;

namespace ExamCreator.Models
{
    /// <summary>
    /// 優暘僗僋儔僗
    /// </summary>
    public class ExamEntry
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public QuestionKind Category { get; set; }
        public string Text { get; set; }
        public string Summary { get; set; }
        public bool IsSelected { get; set; }

        public Question2 Source { get; set; } = null;
        public QuestionBlock Parent { get; set; } = null;
        public ExamEntry(Question2 source, QuestionBlock parent = null)
        {
            this.Code = parent?.Title ?? "-";
            this.Name = source.Name;
            this.Summary = source.QuestionText;
            this.Category = source.Type;
            this.Text = source.SectionLink?.Name ?? "-";
            // IsSelected starts from the source's IsInvalid flag, and later changes on either side
            // are not copied across.
            this.IsSelected = source.IsInvalid;
            this.Parent = parent;
            this.Source = source;
        }

        ~ExamEntry()
        {
            Source = null;
            Parent = null;
        }
    }
}
