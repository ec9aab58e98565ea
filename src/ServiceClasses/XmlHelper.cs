using System.Collections.Generic;
using System.Xml;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// Reads the parts of an XPS package: the document sequence, a fixed document's page list and
    /// the element that places an image brush.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The value of the first attribute of the root's first child element, e.g. the Source of
        /// a sequence's first DocumentReference.
        /// </summary>
        public static string ReadFirstAttributeValue(XmlDocument document)
        {
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
                if (node is XmlElement && 0 < node.Attributes.Count)
                    return node.Attributes[0].Value;
            return null;
        }

        /// <summary>
        /// The first attribute of each child element of the root, e.g. the Source of each
        /// PageContent of a fixed document, in document order.
        /// </summary>
        public static List<StringPair> ReadAttributes(XmlDocument document)
        {
            var result = new List<StringPair>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
                if (node is XmlElement && 0 < node.Attributes.Count)
                    result.Add(new StringPair { Key = node.Attributes[0].Name, Value = node.Attributes[0].Value });
            return result;
        }

        /// <summary>
        /// The element that holds the property element around the node (Path for an ImageBrush
        /// in Path.Fill).
        /// </summary>
        public static XmlNode FindAncestorElement(XmlNode node)
        {
            return node.ParentNode?.ParentNode;
        }
    }
}
