using System.Collections.Generic;
using System.Windows;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// Layout of an image-mapping question, kept as JSON in its right answers: the areas of the
    /// root, and for each child section a source area with its target areas.
    /// </summary>
    public class SectionNode
    {
        public Bounds Item { get; set; }

        public List<Bounds> Items { get; set; } = new List<Bounds>();

        public List<SectionNode> Children { get; set; } = new List<SectionNode>();
    }

    /// <summary>
    /// An answer area of a hot-area question; PageNumber 0 marks a wrong answer, any other a
    /// correct one.
    /// </summary>
    public class PageRegion
    {
        public Rect Bounds { get; set; }

        public int PageNumber { get; set; }
    }
}
