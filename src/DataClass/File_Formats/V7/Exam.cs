/*
 * Holds the exam header read from the JSON info file and converts it into the Exam2 model. The
 * constructor fills every string with "" and every number with 0, so fields missing from the JSON
 * stay non-null. ToModel copies the header across, gives the model a new random Guid, marks it New
 * and starts it with an empty section list, to be filled afterwards.
 */
using Newtonsoft.Json;

namespace ExamCreator.DataClass.File_Formats.V7
{
    #region Exam Info File

    public class Exam
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; } //id

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } //name

        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; } //number

        [JsonProperty(PropertyName = "passingScore")]
        public int PassingScore { get; set; }

        [JsonProperty(PropertyName = "timeLimitMinutes")]
        public int TimeLimitMinutes { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; } //description

        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "testVersion")]
        public string TestVersion { get; set; }

        /// <summary>
        /// Reads and writes the JSON key "dateDate"; a file that uses "date" instead leaves this at
        /// its empty default.
        /// </summary>
        [JsonProperty(PropertyName = "dateDate")]
        public string Date { get; set; } //date

        [JsonProperty(PropertyName = "examAuthor")]
        public string Author { get; set; }

        public Exam()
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
            // PassingScore goes into the model's MaxPoints and Date into ExamDate; each call makes
            // a new Guid.
            Exam2 tmpEX = new Exam2(true)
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
            return tmpEX;
        }
    }
    #endregion
}
