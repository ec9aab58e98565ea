/*
 * Serializable form of a section model (Exam3) with its content nodes and image ids, keyed d0 to
 * d6. The Exam3 constructor copies id, titles, capacity and image ids out of the model and records
 * the model in Source. ToSource goes the other way, converting each ContentNode with ToModel and
 * re-adding the ids. ReferencesImage lets a caller ask whether anything in the section still
 * points at a given image.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class ExamSection
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "d0")]
        public Guid Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d1")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d2")]
        public string Description{ get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d3")]
        public int Capacity { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d4")]
        public ObservableCollection<ContentNode> Questions { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d5")]
        public ObservableCollection<Guid> QuestionIds { get; set; } = new ObservableCollection<Guid>();
        [Newtonsoft.Json.JsonProperty(PropertyName = "d6")]
        public ObservableCollection<Guid> ImageIds { get; set; } = new ObservableCollection<Guid>();
        /// <summary>
        /// When Json.NET deserializes through this constructor, a file lacking d3 leaves Capacity
        /// at 20, and one lacking d4 still gets an empty, non-null Questions list.
        /// </summary>
        public ExamSection()
        {
            Name = "";
            Description = "";
            Capacity = 20;
            Questions = new ObservableCollection<ContentNode>();
        }
        public ExamSection(Exam3 mCE, ObservableCollection<ImageEntry> Supplements)
        {
            Id = mCE.Id;
            Description = mCE.Title3;
            Name = mCE.Title;
            Capacity = mCE.Capacity;
            // Questions starts empty here; the exporter adds the model's content nodes, and
            // ToSource turns each node back into a model.
            Questions = new ObservableCollection<ContentNode>();
            // The model's image ids are stored under QuestionIds, and ToSource puts them back into
            // Service.Images, so the two must stay paired.
            foreach (Guid item in mCE.Service.Images)
            {
                QuestionIds.Add(item);
            }
            Source = mCE;
        }
        /// <summary>
        /// The new Exam3 gets Id, both titles and freshly converted sections; Capacity is not set
        /// here.
        /// </summary>
        internal Exam3 ToSource(Exam2 project)
        {
            Exam3 temp = new Exam3(true)
            {
                Id = Id,
                Title3 = Description,
                Title = Name,
                Sections = new ObservableCollection<ExamCreator.DataClass.ContentNode>()
            };
            foreach (ContentNode section in Questions)
            {
                temp.Sections.Add(section.ToModel());
            }
            foreach (Guid item in QuestionIds)
            {
                temp.Service.Images.Add(item);
            }
            return temp;
        }

        /// <summary>
        /// Returns true at the first match among three places: an inline image token in
        /// Description, the id in QuestionIds, or any content node whose ContainsImageReference
        /// reports it. Name is not searched.
        /// </summary>
        internal bool ReferencesImage(ImageItem imageinfo)
        {
            // Guid.ToString() gives the hyphenated 36-character form, so the token reads
            // "[@_img_xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx_@]".
            string tempText = "[@_img_" + imageinfo.Id.ToString() + "_@]";
            if (-1 != Description.IndexOf(tempText))
            {
                return true;
            }
            if (Guid.Empty != QuestionIds.Where(x => x.Equals(imageinfo.Id)).FirstOrDefault())
            {
                return true;
            }
            foreach (ContentNode section in Questions)
            {
                if (section.ContainsImageReference(imageinfo))
                {
                    return true;
                }
            }
            return false;
        }

        [Newtonsoft.Json.JsonIgnore]
        public object Source { get; set; }
    }
}
