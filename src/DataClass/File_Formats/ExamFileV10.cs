using Newtonsoft.Json;
using System.Linq;
using System.Collections.ObjectModel;
using ExamCreator.ServiceClasses;
using ICSharpCode.SharpZipLib.Zip;

namespace ExamCreator.DataClass.File_Formats
{
    public class ExamFileV10
    {
        private static string _L(string _l)
        {
            return _l;
        }

        /// <summary>
        /// Each Category gets a fresh Guid written back into its UniqueId, so calling this twice gives
        /// different ids; code linking to these sections must use the ids from the same call.
        /// </summary>
        internal ObservableCollection<Section2> BuildEntries()
        {
            ObservableCollection<Section2> CourseSections = new ObservableCollection<Section2>();
            foreach (var section in Records)
            {
                section.UniqueId = System.Guid.NewGuid();
                CourseSections.Add(new Section2 {
                    Id = section.UniqueId,
                    Counter = 0,
                    Name = section.Description
                });
            }
            
            return CourseSections;
        }

        /// <summary>
        /// Same mapping by JSON key as the newer format: AgeGroup (d2) to Number, Rule (d5) to
        /// Description, SuccessText (d9) to Author, MaxPoints (d3) to MaxPoints. Info must not be null.
        /// </summary>
        internal Exam2 ToSummary() {
            return new Exam2(true) {
                Name = Info.Description,
                Number = Info.AgeGroup,
                TestVersion = Info.Format,
                TimeLimitMinutes = Info.AnswerCount,
                Author = Info.SuccessText,
                Description = Info.Rule,
                ExamDate = Info.ExamDate,
                MaxPoints = Info.MaxPoints
            };
        }

        /// <summary>
        /// In this format question ids are ints; returns null when none matches.
        /// </summary>
        public V10.QuestionData FindQuestion(int id)
        {
            return Questions.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// JSON keys d0 to d6 must match those in saved files of this version.
        /// </summary>
        [JsonProperty(PropertyName = "d0")]
        public V10.ExamInfo Info = null;

        [JsonProperty(PropertyName = "d1")]
        public ObservableCollection<V10.QuestionData> Questions = new ObservableCollection<V10.QuestionData>();

        [JsonProperty(PropertyName = "d2")]
        public ObservableCollection<V10.ImageReference> Groups = new ObservableCollection<V10.ImageReference>();

        [JsonProperty(PropertyName = "d3")]
        public ObservableCollection<V10.ExamSection> ExamInfos = new ObservableCollection<V10.ExamSection>();

        [JsonProperty(PropertyName = "d4")]
        public ObservableCollection<V10.ExamPage> Options = new ObservableCollection<V10.ExamPage>();

        [JsonProperty(PropertyName = "d5")]
        public ObservableCollection<V10.ExamGroup> Resources = new ObservableCollection<V10.ExamGroup>();

        [JsonProperty(PropertyName = "d6")]
        public ObservableCollection<V10.Category> Records = new ObservableCollection<V10.Category>();
    }
}
