/*
 * Holds one exam project for JSON: the testInfo exam, its examsInfo test records and its sections.
 * The two collections start empty, testInfo starts null, and each JSON name is fixed by
 * JsonProperty.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass
{
    public class ExamData
    {
        [JsonProperty(PropertyName = "testInfo")]
        public File_Formats.V8.Exam testInfo = null;

        [JsonProperty(PropertyName = "examsInfo")]
        public ObservableCollection<File_Formats.V8.TestData> examsInfo = new ObservableCollection<File_Formats.V8.TestData>();

        [JsonProperty(PropertyName = "sections")]
        public ObservableCollection<File_Formats.V8.Section2> sections = new ObservableCollection<File_Formats.V8.Section2>();
    }

}
