using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass.File_Formats.V10
{
	/// <summary>
	/// Saved content tree. It keeps title, text, order and kind, with children nested under "d4".
	/// </summary>
	public class QuestionNode
	{
		/// <summary>
		/// Ez az elem címe.
		/// </summary>
		[JsonProperty(PropertyName = "d0")]
		public string Title { get; set; }
		/// <summary>
		/// Ez az elem szövege.
		/// </summary>
		[JsonProperty(PropertyName = "d1")]
		public string Text { get; set; }
		/// <summary>
		/// Ez az elem sorrendje.
		/// </summary>
		[JsonProperty(PropertyName = "d2")]
		public int Order { get; set; }
		/// <summary>
		/// Ez az elem csomópontjának típusa.
		/// </summary>
		[JsonProperty(PropertyName = "d3")]
		public int Kind { get; set; }
		/// <summary>
		/// Ez a gyerekelemek generikus ObservableCollection gyűjteménye.
		/// </summary>
		[JsonProperty(PropertyName = "d4")]
		public ObservableCollection<QuestionNode> Children { get; set; }
		/// <summary>
		/// Ez a konstruktor.
		/// </summary>
		public QuestionNode()
		{
			Title = "";
			Text = "";
			Order = 0;
			Kind = 0;
			Children = new ObservableCollection<QuestionNode>();
		}
		/// <summary>
		/// Ez a felemás konstruktor.
		/// </summary>
		/// <param name="source"></param>
		public QuestionNode(ContentNode source)
		{
			Title = source.Title;
			Text = source.Text;
			Order = source.Order;
			// The enum is stored as its integer value. Renumbering ContentNode.NodeKind would
			// change how saved files load.
			Kind = (int)source.Kind;
			Children = new ObservableCollection<QuestionNode>();
			// Walks the tree recursively, so children keep their order and depth.
			foreach(ContentNode child in source.Children)
			{
				QuestionNode node = new QuestionNode(child);
				Children.Add(node);
			}
			Tag = source;
		}
		/// <summary>
		/// Ez a konverziós függvény.
		/// </summary>
		/// <returns></returns>
		internal ContentNode ToContentNode()
		{
			// Casts the saved integer back to the enum without checking it. An unknown number
			// gives an undefined enum value rather than an error.
			ContentNode contentNode = new ContentNode() { Title = Title, Text = Text, Order = Order, Kind = (ContentNode.NodeKind)Kind, Children = new ObservableCollection<ContentNode>() };
			foreach(QuestionNode node in Children)
			{
				// Rebuilds the subtree depth-first, in the same order it was saved.
				ContentNode child = node.ToContentNode();
				child.Parent = contentNode;
				contentNode.Children.Add(child);
			}
			return contentNode;
		}
		/// <summary>
		/// Ez a forrásobjektum.
		/// </summary>
		[JsonIgnore]
		public object Tag { get; set; }
			= null;
	}
}
