/*
 * Mirrors a tree of content nodes for JSON storage and converts it in both directions. The
 * constructor walks the model's children depth-first and copies each one into a new node. ToModel
 * rebuilds the tree and sets each child's Parent link, which the stored form does not hold. The
 * node kind is stored as its integer value in Depth and cast back on load. ContainsImageReference
 * searches the whole tree for an image marker.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
namespace ExamCreator.DataClass.File_Formats.V11
{
    public class ContentNode
    {
        [JsonProperty(PropertyName = "d0")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "d1")]
        public string Body { get; set; }
        [JsonProperty(PropertyName = "d2")]
        public int Order { get; set; }
        [JsonProperty(PropertyName = "d3")]
        public int Depth { set; get; }
        [JsonProperty(PropertyName = "d4")]
        public ObservableCollection<ContentNode> Children { set; get; }

        public ContentNode()
        {
            Title = "";
            Body = "";
            Order = 0;
            Depth = 0;
            Children = new ObservableCollection<ContentNode>();
        }
        public ContentNode(DataClass.ContentNode node)
        {
            Title = node.Title;
            Body = node.Text;
            Order = node.Order;
            Depth = (int)node.Kind;
            Children = new ObservableCollection<ContentNode>();
            foreach (DataClass.ContentNode child in node.Children)
            {
                var converted = new ContentNode(child);
                Children.Add(converted);
            }
            Source = node;
        }

        internal DataClass.ContentNode ToModel()
        {
            // Children is created here so the loop below can add into it. The cast from Depth
            // accepts any int, including values that no NodeKind member names.
            var model = new DataClass.ContentNode() { Title = Title, Text = Body, Order = Order, Kind = (DataClass.ContentNode.NodeKind)Depth, Children = new ObservableCollection<DataClass.ContentNode>() };
            foreach (var child in Children)
            {
                var converted = child.ToModel();
                converted.Parent = model;
                model.Children.Add(converted);
            }
            return model;
        }
        [JsonIgnore]
        public object Source { get; set; }

        internal bool ContainsImageReference(ImageItem image)
        {
            // An image whose Id prints as 7 gives the marker "[@_img_7_@]". A node's own Body is
            // checked before its children, and the search stops at the first match.
            var marker = "[@_img_" + image.Id.ToString() + "_@]";
            if (-1 != Body.IndexOf(marker)) return true;
            else
            {
                foreach (var child in Children)
                {
                    if (child.ContainsImageReference(image)) return true;
                }
                return false;
            }
        }
    }

}
