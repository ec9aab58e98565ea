/*
 * Parses FlowDocument XAML with its whitespace kept and walks the tree from the root into one
 * StringBuilder, switching between block mode (WriteBlock, WriteBlocks) and inline mode
 * (WriteInlines, WriteInline). Block mode turns Paragraph, List and Table into p, ol or ul, and
 * table, and passes through any other element without a tag. Inline mode turns Bold, Italic and
 * Underline into b, i and u, and every other inline into span. Each written tag may carry a style
 * built by StyleAttribute from the formatting attributes on that element alone, so formatting
 * inherited from a parent is not resolved. List items and table cells go through WriteCellContent,
 * and all text and attribute values pass through Encode.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ExamCreator.ServiceClasses.XAML2HTML
{
    /// <summary>
    /// Turns FlowDocument XAML text into HTML. Elements are matched by local name, so unknown
    /// wrappers around the document are walked through. Only strings and XML are touched, no WPF
    /// types. The HTML is written on one line, because the caller turns runs of whitespace into
    /// non-breaking spaces.
    /// </summary>
    public static class XamlToHtmlConverter
    {
        public static string ConvertXamlToHtml(string xaml)
        {
            // PreserveWhitespace keeps whitespace-only text nodes; without it the space in
            // "<Bold>a</Bold> <Italic>b</Italic>" would be dropped and the words would run
            // together. Malformed XAML throws XmlException here.
            XDocument document = XDocument.Parse(xaml, LoadOptions.PreserveWhitespace);
            var html = new StringBuilder();
            // A FlowDocument root has no case of its own, so it falls to the default case and only
            // its content is written.
            WriteBlock(html, document.Root);
            return html.ToString();
        }

        private static void WriteBlocks(StringBuilder html, XElement container)
        {
            foreach (XNode node in container.Nodes())
            {
                // Between blocks, whitespace-only text such as indentation is skipped so no stray
                // spaces appear between tags; other text is written bare, without a p.
                if (node is XElement element)
                    WriteBlock(html, element);
                else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                    html.Append(Encode(text.Value));
            }
        }

        private static void WriteBlock(StringBuilder html, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Paragraph":
                    html.Append("<p").Append(StyleAttribute(element)).Append(">");
                    WriteInlines(html, element);
                    html.Append("</p>");
                    break;
                case "List":
                    // A missing MarkerStyle casts to null and, like Disc, Circle, Square, Box or
                    // None, gives ul.
                    string tag = IsNumbered((string)element.Attribute("MarkerStyle")) ? "ol" : "ul";
                    html.Append("<").Append(tag).Append(StyleAttribute(element)).Append(">");
                    // Only direct ListItem children become li; any other child of the List is not
                    // written.
                    foreach (XElement item in element.Elements().Where(e => e.Name.LocalName == "ListItem"))
                    {
                        html.Append("<li").Append(StyleAttribute(item)).Append(">");
                        WriteCellContent(html, item);
                        html.Append("</li>");
                    }
                    html.Append("</").Append(tag).Append(">");
                    break;
                case "Table":
                    html.Append("<table").Append(StyleAttribute(element)).Append(">");
                    // Rows from every TableRowGroup are joined in document order; Table.Columns is
                    // never read, so column widths are lost.
                    IEnumerable<XElement> rows = element.Elements().Where(e => e.Name.LocalName == "TableRowGroup")
                        .SelectMany(g => g.Elements()).Where(e => e.Name.LocalName == "TableRow");
                    foreach (XElement row in rows)
                    {
                        html.Append("<tr>");
                        foreach (XElement cell in row.Elements().Where(e => e.Name.LocalName == "TableCell"))
                        {
                            html.Append("<td");
                            // A span of 1, or no span attribute, writes nothing; ColumnSpan="2"
                            // gives colspan="2".
                            AppendSpan(html, cell, "ColumnSpan", "colspan");
                            AppendSpan(html, cell, "RowSpan", "rowspan");
                            html.Append(StyleAttribute(cell)).Append(">");
                            WriteCellContent(html, cell);
                            html.Append("</td>");
                        }
                        html.Append("</tr>");
                    }
                    html.Append("</table>");
                    break;
                // Embedded UI elements produce no HTML at all.
                case "BlockUIContainer":
                    break;
                default:
                    // FlowDocument, Section and unknown wrappers: only their content is written.
                    // Property elements such as Table.Columns carry no content.
                    if (!element.Name.LocalName.Contains("."))
                        WriteBlocks(html, element);
                    break;
            }
        }

        // A list item or cell holding one paragraph gets that paragraph's content without <p>.
        private static void WriteCellContent(StringBuilder html, XElement container)
        {
            List<XElement> blocks = container.Elements().ToList();
            // Only element children are counted. When the single child is a Paragraph, its own
            // formatting moves onto a span so it is not lost along with the p. Any other shape,
            // including several paragraphs, is written as ordinary blocks.
            if (blocks.Count == 1 && blocks[0].Name.LocalName == "Paragraph")
            {
                string style = StyleAttribute(blocks[0]);
                if (style.Length > 0)
                    html.Append("<span").Append(style).Append(">");
                WriteInlines(html, blocks[0]);
                if (style.Length > 0)
                    html.Append("</span>");
            }
            else
            {
                WriteBlocks(html, container);
            }
        }

        private static void WriteInlines(StringBuilder html, XElement container)
        {
            foreach (XNode node in container.Nodes())
            {
                // Unlike WriteBlocks, whitespace-only text is kept here, because spaces inside a
                // paragraph are part of the text.
                if (node is XText text)
                    html.Append(Encode(text.Value));
                else if (node is XElement element)
                    WriteInline(html, element);
            }
        }

        private static void WriteInline(StringBuilder html, XElement element)
        {
            string name = element.Name.LocalName;
            if (name == "LineBreak")
            {
                html.Append("<br>");
                return;
            }
            // Property elements (names with a dot, such as Run.TextDecorations) write nothing
            // here; StyleAttribute reads TextDecorations from them instead.
            if (name == "InlineUIContainer" || name.Contains("."))
                return;

            // Run, Span, Hyperlink and any other inline map to span.
            string tag = name == "Bold" ? "b" : name == "Italic" ? "i" : name == "Underline" ? "u" : "span";
            string style = StyleAttribute(element);
            // A span with no style is left out and its content is written bare: <Run>x</Run> gives
            // "x", while <Bold>x</Bold> gives "<b>x</b>".
            bool wrap = tag != "span" || style.Length > 0;
            if (wrap)
                html.Append("<").Append(tag).Append(style).Append(">");
            // When a Run has a Text attribute, the attribute is used and any child nodes are not
            // written.
            if (name == "Run" && element.Attribute("Text") != null)
                html.Append(Encode((string)element.Attribute("Text")));
            else
                WriteInlines(html, element);
            if (wrap)
                html.Append("</").Append(tag).Append(">");
        }

        private static bool IsNumbered(string markerStyle)
        {
            return markerStyle == "Decimal" || markerStyle == "LowerLatin" || markerStyle == "UpperLatin"
                || markerStyle == "LowerRoman" || markerStyle == "UpperRoman";
        }

        private static void AppendSpan(StringBuilder html, XElement cell, string xamlName, string htmlName)
        {
            string value = (string)cell.Attribute(xamlName);
            if (value != null && value != "1")
                html.Append(" ").Append(htmlName).Append("=\"").Append(Encode(value)).Append("\"");
        }

        // Builds style="..." from the formatting attributes written on the element itself.
        private static string StyleAttribute(XElement element)
        {
            var style = new List<string>();

            // Only plain numbers are taken: FontSize="16" gives font-size:16px, while "12pt" fails
            // to parse and is skipped.
            AddPixels(style, "font-size", (string)element.Attribute("FontSize"));

            string family = (string)element.Attribute("FontFamily");
            // The family string is copied as is; quotes in it are escaped by the Encode call at
            // the end.
            if (family != null)
                style.Add("font-family:" + family);

            string color = (string)element.Attribute("Foreground");
            // A 9-character #AARRGGBB loses its alpha pair: "#FF1A2B3C" becomes "#1a2b3c". Named
            // colours pass lowercased ("Red" gives "red"), and values with "{" (markup extensions)
            // are skipped.
            if (color != null && color.StartsWith("#") && color.Length == 9)
                color = "#" + color.Substring(3);
            if (color != null && !color.Contains("{"))
                style.Add("color:" + color.ToLowerInvariant());

            string weight = (string)element.Attribute("FontWeight");
            if (weight != null)
                style.Add("font-weight:" + (weight == "Normal" || weight == "Regular" || weight == "Light" || weight == "Thin" || weight == "Medium" ? "normal" : "bold"));

            string fontStyle = (string)element.Attribute("FontStyle");
            if (fontStyle != null)
                style.Add("font-style:" + (fontStyle == "Normal" ? "normal" : "italic"));

            string decorations = (string)element.Attribute("TextDecorations");
            // When the attribute is present, only it is checked. Otherwise a .TextDecorations
            // property element counts if any TextDecoration under it has Location="Underline".
            bool underline = decorations != null ? decorations.Contains("Underline")
                : element.Elements().Where(e => e.Name.LocalName.EndsWith(".TextDecorations"))
                    .Descendants().Any(e => (string)e.Attribute("Location") == "Underline");
            if (underline)
                style.Add("text-decoration:underline");

            string baseline = (string)element.Attribute("BaselineAlignment");
            // Other alignments, such as Baseline or Top, add nothing.
            if (baseline == "Subscript" || baseline == "Superscript")
                style.Add("vertical-align:" + (baseline == "Subscript" ? "sub" : "super"));

            string alignment = (string)element.Attribute("TextAlignment");
            // Lowercasing turns WPF names into CSS names, e.g. Justify gives justify.
            if (alignment != null)
                style.Add("text-align:" + alignment.ToLowerInvariant());

            // Only the left side of a margin is carried; the toolbar's indent buttons move only it.
            AddPixels(style, "margin-left", ((string)element.Attribute("Margin"))?.Split(',')[0]);
            // Margin "10,0,0,0" has given margin-left:10px on the line above, and TextIndent="20"
            // gives text-indent:20px here.
            AddPixels(style, "text-indent", (string)element.Attribute("TextIndent"));

            // The whole declaration is encoded once. It returns "" when nothing applies, which
            // callers test with Length; FontSize="16" Foreground="#FFFF0000" gives `
            // style="font-size:16px;color:#ff0000"`.
            return style.Count == 0 ? "" : " style=\"" + Encode(string.Join(";", style)) + "\"";
        }

        private static void AddPixels(List<string> style, string property, string value)
        {
            double pixels;
            // Invariant culture on both parse and output keeps "10.5" as 10.5 with a decimal point
            // whatever the machine locale is.
            if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out pixels))
                style.Add(property + ":" + pixels.ToString(CultureInfo.InvariantCulture) + "px");
        }

        private static string Encode(string text)
        {
            // & is replaced first; otherwise the ampersands of the entities added afterwards would
            // be escaped again.
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\u00A0", "&nbsp;");
        }
    }
}
