/*
 * Serializable form of a QuestionBlock holding its id, title and a list of item ids under keys d0
 * to d2, with the source block kept in the JSON-ignored Source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass.File_Formats.V11
{
    public class TagGroup
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "d0")]
        public Guid Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d1")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "d2")]
        public ObservableCollection<Guid> ItemIds { get; set; } = new ObservableCollection<Guid>();
        public TagGroup()
        {
            Name = "";
        }
        public TagGroup(QuestionBlock questionGUI)
        {
            Id = questionGUI.Id;
            Name = questionGUI.Title;
            Source = questionGUI;
        }
        /// <summary>
        /// Only Id and Title are restored; ItemIds is not passed to the new QuestionBlock.
        /// </summary>
        internal QuestionBlock ToSource()
        {
            return new QuestionBlock(true)
            {
                Id = Id,
                Title = Name,
            };
        }

        [Newtonsoft.Json.JsonIgnore]
        public object Source { get; set; }
    }
}
