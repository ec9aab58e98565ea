/*
 * Holds the saved form of an exam, with properties mapped to the short JSON keys d0 to d3. It is
 * built from an Exam through the copy constructor and turned back into one with ToSummary, with
 * only Id and Title passing each way.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class ExamRecord
    {       
        [JsonProperty("d0")]
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty("d1")]
        public string Name { get; set; } = null;
        [JsonProperty("d2")]
        public ObservableCollection<Guid> QuestionIds { get; set; } = new ObservableCollection<System.Guid>();
        [JsonProperty("d3")]
        public ObservableCollection<Guid> SectionIds { get; set; } = new ObservableCollection<System.Guid>();

        // Konstruktor
        public ExamRecord()
        {
            // The initializer sets Name to null, so this replaces it with an empty string for
            // records created without an Exam.
            Name = "";
        }

        // Konstruktor podporující kopírování
        public ExamRecord(Exam summary)
        {
            Id = summary.Id;
            Name = summary.Title;

            // Source keeps the Exam this record came from and is left out of the JSON. QuestionIds
            // and SectionIds stay empty here.
            Source = summary;
        }
        [JsonIgnore]
        public object Source { get; set; }

        internal Exam ToSummary()
        {
            // The question and section id lists are not copied into the Exam.
            return new Exam(true)
            {
                Id = Id,
                Title = Name
            };
        }
    }
}
