/*
 * JSON records for tests and their images in the V8 format. TestData.ToRecord makes a new Guid,
 * keeps it on the record and builds an Exam that carries only that Guid and the name. ExamImage
 * keeps its picture as one string that may be a file path or base64 text. Setting that string
 * recomputes the hash. LoadImage turns the string into a bitmap unless one was given through
 * SetBitmap.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace ExamCreator.DataClass.File_Formats.V8
{
    public class TestData
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "testId")]
        public int TestId { get; set; }

        [JsonProperty(PropertyName = "caseStudy")]
        public string CaseStudy { get; set; }

        [JsonIgnore]
        public Guid Guid { get; set; }

        [JsonProperty(PropertyName = "questions")]
        public List<int> QuestionIds { get; set; } = new List<int>();

        [JsonProperty(PropertyName = "cases")]
        public List<SectionRecord> Cases { get; set; } = new List<SectionRecord>();

        /// <summary>
        /// Newtonsoft calls this constructor and then sets only the properties found in the JSON,
        /// so a missing name or case study stays an empty string rather than null.
        /// </summary>
        public TestData()
        {
            Id = 0;
            Name = "";
            TestId = 0;
            CaseStudy = "";
        }

        internal DataClass.Exam ToRecord()
        {
            // The Guid is stored on this record as well as in the result, which links the two;
            // each call replaces it with a new one.
            Guid = Guid.NewGuid();
            return new DataClass.Exam(true)
            {
                Id = Guid,
                Title = Name
            };
        }
    }

    /// <summary>
    ///     测试用的 image 记录
    /// </summary>
    public class ExamImage
    {
        [JsonPropertyAttribute(PropertyName = "imageHash")]
        public string ImageHash { get; set; }

        [JsonPropertyAttribute(PropertyName = "imageName")]
        public string ImageName { get; set; }

        [JsonPropertyAttribute(PropertyName = "imageID")]
        public int ImageId { get; set; }

        [JsonIgnore] public Guid Guid { get; set; }


        [JsonPropertyAttribute(PropertyName = "imageDump")]
        public string ImageDump
        {
            get => _imageDump;
            set
            {
                // The MD5 hex is taken of whatever text is assigned, path or base64 alike, so the
                // hash follows the text and not the image bytes.
                ImageHash = ServiceClasses.ImageUtility.ComputeMd5Hex(value);

                _imageDump = value;
            }
        }

        private BitmapImage theBitmap;
        private string _imageDump = "";

        public BitmapImage LoadImage()
        {
            // A bitmap set through SetBitmap is preferred over ImageDump. LoadImage itself never
            // stores what it builds, so without SetBitmap each call loads or decodes the image
            // again.
            if (theBitmap != null) return theBitmap;

            // ImageDump may hold either a file path or base64 text; a path that exists on disk is
            // loaded as a file (a relative one from the current directory), anything else is
            // decoded as base64.
            if (File.Exists(ImageDump))
                return new BitmapImage(new Uri(Path.GetFullPath(ImageDump)));


            return ServiceClasses.ImageUtility.FromBase64Image(ImageDump);
        }

        public void SetBitmap(BitmapImage theBitmap)
        {
            this.theBitmap = theBitmap;
        }

        /// <summary>
        /// Each read goes through LoadImage, so it costs a new load unless a bitmap was set.
        /// </summary>
        public object Preview => LoadImage();

        public ExamImage Parent { get; set; }

        public ExamImage()
        {
        }

        ~ExamImage()
        {
            Parent    = null;
            theBitmap = null;
        }
    }
}
