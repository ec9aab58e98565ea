/*
 * Converts rich content between a RichTextBox or FlowDocument and string forms: Base64
 * XamlPackage, RTF, XAML, plain text and HTML. Images travel through the text formats as marker
 * text, made of a decrypted prefix, an ImageRegistry Id and a decrypted suffix. FlowDocumentToHtml
 * works on a clone: it flattens top-level sections, swaps each image container for its marker
 * through CollectImages, then converts the XAML to HTML. HtmlToFlowDocument and HtmlToRtf go the
 * other way: they parse cleaned XAML and, when the prefix appears, call InsertImagesAtMarkers to
 * put the registry thumbnails back. ResolveImageItem links a picture to a registry entry, and
 * RemoveImage walks the same block and inline tree to delete the containers that match an entry.
 * Every member is static, and the only state the methods share is ImageRegistry and AppState.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses.XAML2HTML;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses
{
    public class FlowDocumentHelper
    {
        /// <summary>
        /// Clears the document first, so an empty string leaves the box empty instead of keeping
        /// earlier content. The load then goes into the Selection, which sits in the emptied
        /// document. A failure such as invalid Base64 is logged and shown in a message box and is
        /// not rethrown, so the box stays empty.
        /// </summary>
        public static void LoadIntoRichTextBox(RichTextBox richTextBox, string content, string dataFormat = null)
        {
            richTextBox.Document.Blocks.Clear();
            // Only the exact empty string returns here. A null value goes on into the try block,
            // where the Base64 or UTF-8 conversion throws and the catch reports it.
            if (content == "") return;

            try
            {
                // XamlPackage is the default format in both the load and the read method, so their
                // outputs pair up when neither format is given. Its binary package travels as
                // Base64 text.
                dataFormat = dataFormat == null ? DataFormats.XamlPackage : dataFormat;

                // The string is decoded to the byte form the matching save produced: Base64 for
                // the XamlPackage format, UTF-8 for every other format.
                using (var stream = new MemoryStream(dataFormat == DataFormats.XamlPackage ? Convert.FromBase64String(content) : Encoding.UTF8.GetBytes(content)))
                {
                    richTextBox.Selection.Load(stream, dataFormat);
                }
            }
            catch (Exception ex)
            {
                RichTextHelper.LogException(ex);
                MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the whole document, from ContentStart to ContentEnd. With no format given it
        /// returns Base64 XamlPackage text, which LoadIntoRichTextBox reads back when it is also
        /// called with no format.
        /// </summary>
        public static string GetRichTextBoxContent(RichTextBox richTextBox, string dataFormat = null)
        {
            dataFormat = dataFormat == null ? DataFormats.XamlPackage : dataFormat;
            var range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                range.Save(stream, dataFormat);
                // Text formats are decoded as UTF-8 and the binary XamlPackage as Base64, to match
                // how LoadIntoRichTextBox reads them back.
                if (dataFormat == DataFormats.XamlPackage) return Convert.ToBase64String(stream.ToArray());
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
        /// <summary>
        /// Hosts the document in a temporary RichTextBox so that selection editing is available.
        /// For each registry image whose marker occurs in the text, the loop walks the runs,
        /// deletes the marker and inserts the image's thumbnail at that spot. The exam argument is
        /// not read here.
        /// </summary>
        public static void InsertImagesAtMarkers(FlowDocument document, Exam2 exam)
        {
            RichTextBox editor = new RichTextBox();
            editor.Document = document;

            // The plain-text snapshot is taken once, before any edits. It serves only as a quick
            // filter that skips registry images the document never mentions.
            string text = (new TextRange(document.ContentStart, document.ContentEnd)).Text;
            foreach (var item in ImageRegistry.Images)
            {
                // The same prefix, Id and suffix are used when ReplaceImagesInBlocks and
                // ReplaceImagesInInlines write markers, so a marker written by them matches here.
                string marker = TextUtilities.DecryptText("Gh7FKs7SsYpeaIWzRfKgzw==") + item.Id.ToString() + TextUtilities.DecryptText("jg2raZlTtStDoS39g/6NtA==");

                if (!text.Contains(marker)) /// you didn't use this picture - no need to serch it for rtf
                    continue;

                var range = new TextRange(editor.Document.ContentStart, editor.Document.ContentEnd);
                var position = range.Start.GetInsertionPosition(LogicalDirection.Forward);
                while (position != null)
                {
                    // GetTextInRun reads only up to the next element boundary. A marker therefore
                    // matches only when it lies entirely inside one text run.
                    string runText = position.GetTextInRun(LogicalDirection.Forward);

                    if (!string.IsNullOrWhiteSpace(runText))
                    {
                        int index = runText.IndexOf(marker);
                        if (index != -1)
                        {
                            // The index inside the run text becomes a symbol offset from the
                            // current position, and the end lies marker.Length symbols further on.
                            var start = position.GetPositionAtOffset(index, LogicalDirection.Forward);
                            var end = start.GetPositionAtOffset(marker.Length, LogicalDirection.Forward);
                            var markerRange = new TextRange(start, end);
                            // Setting the text to empty deletes the marker and collapses
                            // markerRange to one point, which becomes the insertion point.
                            markerRange.Text = "";

                            Image image = new Image();
                            image.Source = item.Thumbnail;
                            if (image.Source != null)
                            {
                                image.HorizontalAlignment = HorizontalAlignment.Left;
                                image.VerticalAlignment = VerticalAlignment.Top;
                                // The size is copied from the bitmap's own Width and Height, so
                                // Thumbnail has to be a BitmapImage or the cast throws.
                                image.Width = ((BitmapImage)image.Source).Width;
                                image.Height = ((BitmapImage)image.Source).Height;
                                image.Tag = item.Id;

                                // The page is widened so the picture fits. For example, a 900-wide
                                // image on an 816-wide page sets PageWidth to 900.
                                if (image.Width > editor.Document.PageWidth)
                                    editor.Document.PageWidth = image.Width;

                                // The InlineUIContainer constructor that takes a position inserts
                                // itself into the document, so the result does not need to be
                                // kept. The Id is placed on both the container and the image, so
                                // ResolveImageItem and RemoveImage can find it later.
                                new InlineUIContainer(image, markerRange.Start)
                                {
                                    Tag = item.Id
                                };

                                editor.Selection.Select(markerRange.Start, markerRange.End);
                                editor.Focus();
                            }
                            else
                            { 
                                // With no thumbnail the marker is still removed, and no image
                                // takes its place.
                                editor.Selection.Text = "";
                                editor.Selection.Select(markerRange.Start, markerRange.End);
                                editor.Focus();
                            }
                        }
                    }
                    // The scan goes on from the current position, so a later run holding the same
                    // marker is also processed within this pass.
                    position = position.GetNextContextPosition(LogicalDirection.Forward);
                }
            }
            // Gives the temporary editor a new empty document, which detaches the caller's
            // document from it before the method returns.
            editor.Document = new FlowDocument();
            editor = null;
        }

        /// <summary>
        /// Unlike HtmlToFlowDocument, this parses with XamlReader directly, so invalid XAML throws
        /// to the caller instead of giving an empty document.
        /// </summary>
        public static string HtmlToRtf(string html)
        {
            string xaml = CleanHtml(html);
            var flowDocument = (FlowDocument)XamlReader.Parse(xaml);
            // The gate checks the raw HTML for the marker prefix, which skips the image pass for
            // content that has no markers.
            if (html.Contains(TextUtilities.DecryptText("Gh7FKs7SsYpeaIWzRfKgzw==")))
                InsertImagesAtMarkers(flowDocument, AppState.Instance.SelectedExam);
            return FlowDocumentToRtf(flowDocument);
        }
        /// <summary>
        /// Any failure while saving returns an empty string, never an exception.
        /// </summary>
        public static string FlowDocumentToRtf(FlowDocument document)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var range = new TextRange(document.ContentStart, document.ContentEnd);
                    range.Save(stream, DataFormats.Rtf);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Gives the same result shape as FlowDocumentToRtf but in XAML format. On error it also
        /// returns an empty string.
        /// </summary>
        public static string FlowDocumentToXaml(FlowDocument document)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var range = new TextRange(document.ContentStart, document.ContentEnd);
                    range.Save(stream, DataFormats.Xaml);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch { return ""; }
        }
        /// <summary>
        /// Writes the RTF text into a memory stream and loads it into a new document. Any failure
        /// gives an empty FlowDocument, never an exception.
        /// </summary>
        public static FlowDocument RtfToFlowDocument(string rtf)
        {
            try
            {
                var doc = new FlowDocument();
                using (var stream = new MemoryStream())
                using (var writer = new StreamWriter(stream))
                {  
                    writer.Write(rtf);
                    // The flush pushes the writer's buffered text into the stream, and the seek
                    // rewinds it, so Load reads from the first byte.
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    doc = new FlowDocument();
                    var range = new TextRange(doc.ContentStart, doc.ContentEnd);

                    range.Load(stream, DataFormats.Rtf);
                }

                return doc;
            }
            catch {
                return new FlowDocument();
            }
        }   

        /// <summary>
        /// The parsed root has to be a FlowDocument, otherwise the cast throws. Parse or cast
        /// errors are logged and give an empty document.
        /// </summary>
        public static FlowDocument XamlToFlowDocument(string xaml)
        {
            try
            {
                return (FlowDocument)XamlReader.Parse(xaml);
            }
            catch (Exception e)
            {
                RichTextHelper.LogException(e);

                return new FlowDocument();
            }
        }
        /// <summary>
        /// Cleans and parses the HTML, then restores pictures from their markers. Because
        /// XamlToFlowDocument swallows errors, the block count is the only sign here that parsing
        /// failed.
        /// </summary>
        public static FlowDocument HtmlToFlowDocument(string html)
        {
            string xaml = CleanHtml(html);
            FlowDocument doc = XamlToFlowDocument(xaml);

            // An empty result from non-empty input means the conversion produced nothing usable.
            // The message is shown and the empty document is still returned.
            if (doc.Blocks.Count == 0 && !string.IsNullOrEmpty(html))
            {
                MessageBox.Show("EMPTY FLOW DOCUMENT!");
            }

            // Runs the marker check on the raw HTML, as HtmlToRtf does.
            if (html.Contains(TextUtilities.DecryptText("Gh7FKs7SsYpeaIWzRfKgzw==")))
                InsertImagesAtMarkers(doc, AppState.Instance.SelectedExam);

            return doc;
        }

        /// <summary>
        /// Fills a new document with the given text through TextRange.Text, so the content carries
        /// no formatting.
        /// </summary>
        public static FlowDocument TextToFlowDocument(string text)
        {
            FlowDocument document = new FlowDocument();
            var range = new TextRange(document.ContentStart, document.ContentEnd);
            range.Text = text;

            return document;
        }

        /// <summary>
        /// Copies through an in-memory XamlPackage round trip, which carries images as well as text
        /// and formatting, so the copy can be changed without touching the source.
        /// </summary>
        public static FlowDocument CloneFlowDocument(FlowDocument source)
        {
            var copy = new FlowDocument();
            var sourceRange = new TextRange(source.ContentStart, source.ContentEnd);

            using (var stream = new MemoryStream())
            {
                sourceRange.Save(stream, DataFormats.XamlPackage);
                stream.Seek(0, SeekOrigin.Begin);
                // The target is the empty range at the end of the new document, so the loaded
                // content is placed into it.
                var targetRange = new TextRange(copy.ContentEnd, copy.ContentEnd);
                targetRange.Load(stream, DataFormats.XamlPackage);
            }

            return copy;
        }

        /// <summary>
        /// Converts the HTML to XAML and then chooses among three cases by the decrypted tokens. If
        /// the trimmed XAML starts with the first token it is returned unchanged. If the second
        /// token occurs, the text is cut down to it. Otherwise the XAML is returned unchanged.
        /// </summary>
        public static string CleanHtml(string html)
        {
            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml(html, true);
            if (xaml.Trim().IndexOf(TextUtilities.DecryptText("xmluJvI7yd/15nfjzdnXswFm3kxrwlBry132bV1W6UA=")) == 0)
            {
                return xaml;
            }
            else if (0 <= xaml.IndexOf(TextUtilities.DecryptText("423u1bFgWjhG1qS+g26nPQ==")))
            {
                // Drops everything before the first occurrence of the second token.
                xaml = xaml.Substring(xaml.IndexOf(TextUtilities.DecryptText("423u1bFgWjhG1qS+g26nPQ==")));
                // Cuts off after the end of the first closing token, keeping the token itself in
                // the result.
                xaml = xaml.Substring(0, xaml.IndexOf(TextUtilities.DecryptText("HjBHbJwljaMEpnh4E0Pfcg==")) + TextUtilities.DecryptText("HjBHbJwljaMEpnh4E0Pfcg==").Length);
                // Replaces the opening token with a string built from several decrypted pieces,
                // each joined by double quotes.
                return xaml.Replace(TextUtilities.DecryptText("423u1bFgWjhG1qS+g26nPQ=="), TextUtilities.DecryptText("61Oz2m0icW/K0zaHfGQf+HTB+C0x5hwmxOj42zCHZPQ=") + "\"" + TextUtilities.DecryptText("Qu1LvvaTZxQ/9eg9786vkvC3QTwjB9T0eyXFN0H/6xhipNSRTpakqcxdLF/FmvRPYp+fesBfnIO+HAc+aaF5Dw==") + "\"" + TextUtilities.DecryptText("FFqkF4MNnTVYCl/BBW/pQQ==") + "\"" + TextUtilities.DecryptText("FpLuYGZECN6NLSCZqCx0Ow==") + "\" ");
            }
            else return xaml;
        }

        /// <summary>
        /// Replaces every image container in the document with a marker run, changing the document
        /// in place. For that reason FlowDocumentToHtml passes a clone.
        /// </summary>
        public static List<Image> CollectImages(FlowDocument document)
        {
            var images = new List<Image>();
            ReplaceImagesInBlocks(document.Blocks, images);
            return images;
        }

        private static void ReplaceImagesInBlocks(BlockCollection blocks, List<Image> images)
        {
            // The walk runs from the last block to the first. Replacing the block at i then leaves
            // the positions of the unvisited blocks before it unchanged.
            for (int i = blocks.Count - 1; i >= 0; i--)
            {
                Block block = blocks.ElementAt(i);

                if (block is Paragraph)
                {
                    Paragraph paragraph = block as Paragraph;
                    ReplaceImagesInInlines(paragraph.Inlines, images);
                }
                else if (block is Section section)
                {
                    ReplaceImagesInBlocks(section.Blocks, images);
                }
                else if (block is BlockUIContainer)
                {
                    var container = block as BlockUIContainer;
                    if (container.Child is Image)
                    {
                        var image = container.Child as Image;
                        var item = ResolveImageItem(image, container.Tag);

                        container.Tag = item.Id.ToString();
                        // The marker paragraph uses the same prefix, Id and suffix format that
                        // InsertImagesAtMarkers searches for, so converting back to a document
                        // restores the picture.
                        Paragraph p = new Paragraph(new Run(TextUtilities.DecryptText("Gh7FKs7SsYpeaIWzRfKgzw==") + item.Id.ToString() + TextUtilities.DecryptText("jg2raZlTtStDoS39g/6NtA==")));

                        // The new paragraph is inserted before the old block is removed, because
                        // the old block serves as the anchor for InsertAfter.
                        blocks.InsertAfter(block, p);
                        blocks.Remove(block);
                    }
                }
                else if (block is List)
                {
                    List list = block as List;
                    foreach (var listItem in list.ListItems)
                    {
                        ReplaceImagesInBlocks(listItem.Blocks, images);
                    }
                }
                else if (block is Table)
                {
                    Table table = block as Table;
                    foreach (TableRowGroup rowGroup in table.RowGroups)
                    {
                        foreach (TableRow row in rowGroup.Rows)
                        {
                            foreach (TableCell cell in row.Cells)
                            {
                                ReplaceImagesInBlocks(cell.Blocks, images);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the inline-level counterpart of the block walk, also in reverse order. It recurses
        /// into Span, which covers derived inlines such as Bold and Hyperlink.
        /// </summary>
        private static void ReplaceImagesInInlines(InlineCollection inlines, List<Image> images)
        {
            for (int i = inlines.Count - 1; i >= 0; i--)
            {
                Inline inline = inlines.ElementAt(i);

                if (inline is InlineUIContainer)
                {
                    InlineUIContainer inlineContainer = inline as InlineUIContainer;
                    if (inlineContainer.Child is Image)
                    {
                        Image image = inlineContainer.Child as Image;
                        var item = ResolveImageItem(image, inlineContainer.Tag);

                        inlineContainer.Tag = item.Id.ToString();
                        // The marker is a plain Run with the same format as the block-level
                        // marker.
                        Inline p = new Run(TextUtilities.DecryptText("Gh7FKs7SsYpeaIWzRfKgzw==") + item.Id.ToString() + TextUtilities.DecryptText("jg2raZlTtStDoS39g/6NtA=="));
                
                        inlines.InsertAfter(inline, p);
                        inlines.Remove(inline);
                    }
                }
                else if (inlines.ElementAt(i) is Span)
                {
                    Span span = inlines.ElementAt(i) as Span;
                    ReplaceImagesInInlines(span.Inlines, images);
                }
            }
        }

        /// <summary>
        /// Looks for the entry in three steps: by the Id in the tag, then by a hash of the
        /// picture's content, and finally by registering the picture as a new entry. Both fallbacks
        /// cast Source to BitmapImage.
        /// </summary>
        private static ImageItem ResolveImageItem(Image image, object tag)
        {
            ImageItem item = null;

            if (tag != null)
                item = ImageRegistry.FindImage(ImageUtility.ParseGuidOrEmpty(tag.ToString()));

            // A tag that does not resolve to a registry entry falls back to matching the picture's
            // content hash, then to registering the picture, so an entry is always found.
            if (item == null) // IMAGE WAS COPIED FROM ANOTHER EXAM / OR S LARGE IMAGE
            {
                // The hash is taken from the Base64 PNG text of the bitmap, so the match depends
                // on the picture's content and not on its tag.
                string base64 = ImageUtility.ToBase64Png((BitmapImage)image.Source);
                item = ImageRegistry.FindByHash(ImageUtility.ComputeMd5Hex(base64));


            }

            if (item == null) // IMAGE WAS REMOVED
            {
                // Register returns the new Guid, and that Guid is then used to fetch the entry
                // just created.
                Guid id = ImageRegistry.Register((BitmapImage)image.Source);
                item = ImageRegistry.FindImage(id);
            }

            return item;
        }

        /// <summary>
        /// An image with a Guid tag is removed only when that Guid equals item.Id. An image without
        /// one is removed when its image hash equals item.Label. Any other image is kept, and a
        /// message box is shown.
        /// </summary>
        private static void RemoveImageFromInlines(InlineCollection inlines, ImageItem item)
        {
            for (int i = inlines.Count - 1; i >= 0; i--)
            {
                Inline inline = inlines.ElementAt(i);

                if (inline is InlineUIContainer)
                {
                    InlineUIContainer inlineContainer = inline as InlineUIContainer;

                    if (inlineContainer.Child is Image image)
                    {
                        if (image.Tag is Guid g)
                        {
                            if (g.Equals(item.Id))
                                inlines.Remove(inline);
                        }
                        else if (ImageUtility.ComputeImageHash(image.Source as BitmapImage) == item.Label)
                        {
                            inlines.Remove(inline);
                        }
                        else
                        {
                            MessageBox.Show("DELETE IMAGE ELSE! laf89a00e00f9df52906a68d74dbff3ad()");
                        }
                    }
                }
                else if (inlines.ElementAt(i) is Span s)
                {
                    RemoveImageFromInlines(s.Inlines, item);
                }
            }
        }

        /// <summary>
        /// Deletes every image container in the document that refers to the item, including those
        /// nested in sections, lists, table cells and spans.
        /// </summary>
        public static void RemoveImage(FlowDocument document, ImageItem item)
        {
            RemoveImageFromBlocks(document.Blocks, item);
        }

        private static void RemoveImageFromBlocks(BlockCollection blocks, ImageItem item)
        {
            // Goes in reverse order so that removing the block at i does not shift the blocks not
            // yet visited.
            for (int i = blocks.Count - 1; i >= 0; i--)
            {
                Block block = blocks.ElementAt(i);
                if (block is Paragraph)
                {
                    Paragraph para = block as Paragraph;

                    RemoveImageFromInlines(para.Inlines, item);
                }
                else if (block is Section section)
                {
                    RemoveImageFromBlocks(section.Blocks, item);
                }
                else if (block is BlockUIContainer)
                {
                    var container = block as BlockUIContainer;
                    if (container.Child is Image)
                    {
                        var image = container.Child as Image;
                        var bitmap = image.Source as BitmapImage;

                        // InsertImagesAtMarkers puts the registry Id on the image as a Guid, so
                        // pictures restored from markers are matched by Id here.
                        if (image.Tag is Guid g)
                        {
                            Console.WriteLine("IMAGE FOUND!");
                            if (g.Equals(item.Id))
                                blocks.Remove(block);
                        }
                        else if (ImageUtility.ComputeImageHash(bitmap) == item.Label)
                        {
                            blocks.Remove(block);
                        }
                        else
                        {
                            MessageBox.Show("DELETE IMAGE ELSE! laf89a00e00f9df52906a68d74dbff3ad()");
                        }
                    }
                }
                else if (block is List)
                {
                    List list = block as List;
                    foreach (var listItem in list.ListItems)
                    {
                        RemoveImageFromBlocks(listItem.Blocks, item);
                    }
                }
                else if (block is Table table)
                {
                    foreach (TableRowGroup rowGroup in table.RowGroups)
                    {
                        foreach (TableRow row in rowGroup.Rows)
                        {
                            foreach (TableCell cell in row.Cells)
                            {
                                RemoveImageFromBlocks(cell.Blocks, item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lifts the children of top-level Sections into the document itself. For example, [P1,
        /// Section{P2, P3}, Table] becomes [P1, P2, P3, Table]. Sections nested deeper, or inside
        /// lists and tables, stay as they are.
        /// </summary>
        public static void UnwrapSections(FlowDocument document) {

            List<Block> flattened = new List<Block>();

            foreach (var block in document.Blocks)
            {

                if (block is Section section)
                {
                    foreach (var child in section.Blocks)
                    {
                        flattened.Add(child);
                    }
                }
                else
                {
                    flattened.Add(block);
                }
            }
            // The new order is gathered into a list first, so document.Blocks is not changed while
            // it is being enumerated.
            document.Blocks.Clear();

            foreach (var bloc in flattened)
            {
                document.Blocks.Add(bloc);
            }
        }

        public static string FlowDocumentToHtml(FlowDocument document)
        {
            // A document with no blocks gives an empty string without any conversion.
            if (document.Blocks.Count == 0) return "";

            // The conversion works on a copy, so the caller's document keeps its images and its
            // sections.
            FlowDocument cd = CloneFlowDocument(document);
            UnwrapSections(cd);
            CollectImages(cd); // Replace images with id markers

            string xaml = FlowDocumentToXaml(cd);
            // Wraps the saved XAML in decrypted opening and closing text before it is passed to
            // the converter.
            string html = XamlToHtmlConverter.ConvertXamlToHtml(TextUtilities.DecryptText("xmluJvI7yd/15nfjzdnXs08Ztwxs6OsT4d3lMn8pcwU=") + xaml + TextUtilities.DecryptText("6FNqyRz+OP0m/QgXUpugWIrB/o+2jUhi6Uqj4YQR3tY="));

            // Convert runs of whitespace into non-breaking spaces.
            html = Regex.Replace(html, @"\s{2,}", match => string.Concat(Enumerable.Repeat("&nbsp;", match.Length)));

            // The whitespace step above has already turned every run of two or more whitespace
            // characters into the same number of &nbsp;, with "\r\n" counting as two. So only a
            // single space before "<" is still matched here. For example, "a <b>" matches, while
            // "a   <b>" has already become "a&nbsp;&nbsp;&nbsp;<b>".
            html = html.Replace(" <", TextUtilities.DecryptText("gYBvshcaioVR6Re3PARkUw=="));
            // This step and the next run after the space-before-tag replacement, so the single
            // spaces they insert are not changed by it.
            html = html.Replace(TextUtilities.DecryptText("OHtXYfC/5UmbFxQeoJtDvw=="), " ");

            html = html.Replace(TextUtilities.DecryptText("4qzre/MJbORJSyXiI3vIsA=="), " ");

            return html;
        }


    }
}
