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
        /// Each Category gets a fresh Guid written back into its Key, so calling this twice gives
        /// different ids; code linking to these sections must use the ids from the same call.
        /// </summary>
        internal ObservableCollection<Section2> BuildEntries()
        {
            ObservableCollection<Section2> CourseSections = new ObservableCollection<Section2>();
            foreach (var section in Records)
            {
                section.Key = System.Guid.NewGuid();
                CourseSections.Add(new Section2 {
                    Id = section.Key,
                    Counter = 0,
                    Name = section.Name
                });
            }
            
            return CourseSections;
        }

        /// <summary>
        /// Same positional mapping as the newer format: Description to Number, Language to Author,
        /// Subject to ExamDate, Minutes to MaxPoints. Info must not be null.
        /// </summary>
        internal Exam2 ToSummary() {
            return new Exam2(true) {
                Name = Info.Name,
                Number = Info.Description,
                TestVersion = Info.Author,
                TimeLimitMinutes = Info.Attempts,
                Author = Info.Language,
                Description = Info.Instructions,
                ExamDate = Info.Subject,
                MaxPoints = Info.Minutes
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
