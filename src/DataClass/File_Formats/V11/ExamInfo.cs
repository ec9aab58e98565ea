/*
 * Flat, JSON-serializable record of an exam's header data, with each property written under a
 * short key from d0 to d9. One constructor fills it from an Exam2 model and keeps that model in
 * Source, which Json.NET skips. The parameterless one gives the deserializer an object whose
 * strings are empty rather than null.
 */
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class ExamInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "d0")]
        public Guid Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d1")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d2")]
        public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d3")]
        public int Minutes { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d4")]
        public int Attempts { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d5")]
        public string Instructions { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d6")]
        public string Summary { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d7")]
        public string Author { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d8")]
        public string Subject { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d9")]
        public string Language { get; set; }

        /// <summary>
        /// Json.NET builds instances through this constructor when reading, so any key missing from
        /// the file keeps these empty or zero values, and Id stays Guid.Empty.
        /// </summary>
        public ExamInfo()
        {
            Name = "";
            Description = "";
            Minutes = 0;
            Attempts = 0;
            Instructions = "";
            Summary = "";
            Author = "";
            Subject = "";
            Language = "";
        }
        /// <summary>
        /// Each property takes the model member assigned to it below, whatever its name. Summary
        /// has no model counterpart here and is always written empty.
        /// </summary>
        public ExamInfo(Exam2 exam)
        {
            Id = exam.Id;
            Name = exam.Name;
            Description = exam.Number;
            Minutes = exam.MaxPoints;
            Attempts = exam.TimeLimitMinutes;
            Instructions = exam.Description;
            Summary = "";
            Author = exam.TestVersion;
            Subject = exam.ExamDate;
            Language = exam.Author;
            Source = exam;
        }

        [Newtonsoft.Json.JsonIgnore]
        public object Source { get; set; }
    }
}
