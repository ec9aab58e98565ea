/*
 * Holds exam metadata as read from a JSON document with descriptive property names, and turns it
 * into a new exam model. The constructor sets every string to empty and every number to zero, so
 * fields missing from the JSON keep those defaults. ToModel gives the exam a newly generated Guid,
 * marks it New and starts it with an empty section list. The stored integer Id is therefore not
 * carried over, and sections must be added afterwards.
 */
using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V6
{
    /// <summary>
    /// Exam Description
    /// </summary>
    public class ExamInfo
    {

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }
        [JsonProperty(PropertyName = "passingScore")]
        public int PassingScore { get; set; }
        [JsonProperty(PropertyName = "timeLimitMinutes")]
        public int TimeLimitMinutes { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }
        [JsonProperty(PropertyName = "testVersion")]
        public string TestVersion { get; set; }
        [JsonProperty(PropertyName = "dateDate")]
        public string Date { get; set; }
        [JsonProperty(PropertyName = "examAuthor")]
        public string Author { get; set; }

        public ExamInfo()
        {
            Id = 0;
            Name = "";
            Number = "";
            PassingScore = 0;
            TimeLimitMinutes = 0;
            Description = "";
            FileName = "";
            TestVersion = "";
            Date = "";
            Author = "";
        }
        internal Exam2 ToModel()
        {
            // PassingScore is copied into MaxPoints. Each call yields a different Id, so
            // converting the same record twice gives two distinct exams.
            var exam = new Exam2(true)
            {
                Author = Author,
                ExamDate = Date,
                Number = Number,
                Name = Name,
                TestVersion = TestVersion,
                TimeLimitMinutes = TimeLimitMinutes,
                MaxPoints = PassingScore,
                Id = System.Guid.NewGuid(),
                Description = Description,
                State = ExamState.New,
                Sections = new System.Collections.ObjectModel.ObservableCollection<Section2>()
            };

            return exam;
        }
    }
}
