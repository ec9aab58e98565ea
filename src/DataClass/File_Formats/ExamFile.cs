/*
 * Serializable shape of the newer exam file, whose short JSON keys d0 to d6 hold info, questions,
 * image entries, exam records, sections, tag groups and named references. Helper methods turn this
 * data into app objects. BuildEntries makes one zero-counter Section2 per record, ToSummary copies
 * the info into an Exam2, and FindQuestion and ContainsImage search the loaded lists.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Collections.ObjectModel;
using ExamCreator.ServiceClasses;
using ICSharpCode.SharpZipLib.Zip;

namespace ExamCreator.DataClass.File_Formats {
    public class ExamFile {
        private static string _L(string _l) {
            return _l;
        }

        /// <summary>
        /// Ids are copied from the records, so repeated calls give sections with the same ids.
        /// </summary>
        internal ObservableCollection<Section2> BuildEntries() {
            var CourseSections = new ObservableCollection<Section2>();
            foreach (var section in Records) {
                CourseSections.Add(new Section2 {
                    Id = section.Id,
                    Counter = 0,
                    Name = section.Name
                });
            }

            return CourseSections;
        }

        /// <summary>
        /// Info must not be null, or this throws a NullReferenceException; the Exam2 is created
        /// with true passed to its constructor.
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
        /// Returns null when no question has the id; with duplicate ids the first one in list order
        /// wins.
        /// </summary>
        public V11.QuestionItem FindQuestion(System.Guid id) {
            return Questions.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// An image counts as used if its marker appears in the instructions or any section or
        /// question references it. Info and Info.Instructions must be non-null.
        /// </summary>
        internal bool ContainsImage(ImageItem image) {
            // The marker wraps the Guid in its default hyphenated form between "[@_img_" and
            // "_@]".
            string ID = "[@_img_" + image.Id.ToString() + "_@]";
            if (Info.Instructions.IndexOf(ID) != -1)
                return true;

            // Sections are checked before questions, and the first reference found ends the
            // search.
            foreach (var section in Options) {
                if (section.ReferencesImage(image))
                    return true;
            }
            foreach (var question in Questions) {
                if (question.ReferencesImage(image))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stays null when the file has no d0 key; ToSummary and ContainsImage then throw.
        /// </summary>
        [JsonProperty(PropertyName = "d0")]
        public V11.ExamInfo Info = null;

        [JsonProperty(PropertyName = "d1")]
        public ObservableCollection<V11.QuestionItem> Questions = new ObservableCollection<V11.QuestionItem>();

        [JsonProperty(PropertyName = "d2")]
        public ObservableCollection<V11.ImageEntry> Groups = new ObservableCollection<V11.ImageEntry>();

        [JsonProperty(PropertyName = "d3")]
        public ObservableCollection<V11.ExamRecord> ExamInfos = new ObservableCollection<V11.ExamRecord>();

        [JsonProperty(PropertyName = "d4")]
        public ObservableCollection<V11.ExamSection> Options = new ObservableCollection<V11.ExamSection>();

        [JsonProperty(PropertyName = "d5")]
        public ObservableCollection<V11.TagGroup> Resources = new ObservableCollection<V11.TagGroup>();

        [JsonProperty(PropertyName = "d6")]
        public ObservableCollection<V11.NamedReference> Records = new ObservableCollection<V11.NamedReference>();
    }
}
