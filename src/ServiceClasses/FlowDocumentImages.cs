/*
 * Collects the WPF Image elements embedded in a FlowDocument by walking its block tree
 * recursively. The Block overload dispatches on the concrete block type, descends into table
 * cells, list items and sections, and reads images from the InlineUIContainers of paragraphs and
 * from BlockUIContainers. Results are lazy LINQ sequences, evaluated only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ExamCreator.ServiceClasses
{
    public class FlowDocumentImages
    {
        public static IEnumerable<Image> GetImages(FlowDocument document)
        {
            // Because the sequence is lazy, nested blocks are visited only as the caller
            // enumerates it.
            return document.Blocks.SelectMany(GetImages);
        }

        public static IEnumerable<Image> GetImages(Block block)
        {
            if (block is Table)
            {
                return ((Table)block).RowGroups.SelectMany(x => x.Rows).SelectMany(x => x.Cells).SelectMany(x => x.Blocks)
                    .SelectMany(GetImages);
            }
            if (block is Paragraph)
            {
                // Only images that are direct inline children of the paragraph are found; inlines
                // nested inside other inline containers are not searched.
                return ((Paragraph)block).Inlines.OfType<InlineUIContainer>().Where(x => x.Child is Image).Select(x => x.Child as Image);
            }
            if (block is BlockUIContainer)
            {
                var image = ((BlockUIContainer)block).Child as Image;
                // Returns an empty list when the container holds something other than an Image.
                if (image == null)
                    return new List<Image>();
                return new List<Image>(new[] { image });
            }
            if (block is List)
            {
                return ((List)block).ListItems.SelectMany(x => x.Blocks).SelectMany(GetImages);
            }
            if (block is Section)
            {
                return ((Section)block).Blocks.SelectMany(GetImages);
            }
            // Any other Block subclass throws; for nested blocks this happens during enumeration,
            // not at the first call.
            throw new InvalidOperationException("Unknown block type: " + block.GetType());
        }
    }
}
