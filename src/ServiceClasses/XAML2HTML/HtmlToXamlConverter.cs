/*
 * Parses HTML with HtmlAgilityPack, walks the body's nodes and builds a matching XAML tree with
 * LINQ to XML, returned as text. AddBlocks and AddBlock produce block elements (Paragraph,
 * Section, List, Table), and AddInline produces runs and inline spans. ApplyStyle maps a subset of
 * inline CSS onto XAML attributes through ParseFontSize and ParseColor. Loose inline content is
 * wrapped in paragraphs, and TrimParagraph strips the outer spaces of each paragraph once its
 * content is complete.
 */
using HtmlAgilityPack;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ExamCreator.ServiceClasses.XAML2HTML
{
    /// <summary>
    /// Turns HTML into FlowDocument XAML text. Only strings and XML are touched, no WPF types.
    /// Image markers are plain text and pass through unchanged; img tags are dropped.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        /// <summary>
        /// Every element is created in this namespace, so the output is read as WPF presentation
        /// XAML.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Tags converted as blocks; any other element, including an unknown one, is handled as
        /// inline content.
        /// </summary>
        private static readonly string[] BlockTags = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "blockquote", "pre", "center" };
        /// <summary>
        /// These elements produce no output, and neither do their children.
        /// </summary>
        private static readonly string[] SkippedTags = { "img", "script", "style", "head", "title", "meta", "link" };
        /// <summary>
        /// Pixel sizes for h1 to h6, indexed by the heading digit minus one: h3 takes index 2,
        /// 18.72.
        /// </summary>
        private static readonly double[] HeadingSizes = { 32, 24, 18.72, 16, 13.28, 10.72 };

        /// <summary>
        /// With asFlowDocument false the root is a Section instead of a FlowDocument; a null html
        /// is treated as an empty string.
        /// </summary>
        public static string ConvertHtmlToXaml(string html, bool asFlowDocument)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html ?? "");
            // Without a body element the whole parsed document is walked, so fragments convert as
            // well.
            HtmlNode body = document.DocumentNode.Descendants("body").FirstOrDefault() ?? document.DocumentNode;

            // xmlns is added first so the root starts with <FlowDocument xmlns="...">.
            var root = new XElement(Ns + (asFlowDocument ? "FlowDocument" : "Section"), new XAttribute("xmlns", Ns.NamespaceName));
            AddBlocks(root, body);
            // DisableFormatting writes the XML on one line without added indentation.
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static bool IsBlock(HtmlNode node)
        {
            // Text, comments and other node types are never blocks.
            return node.NodeType == HtmlNodeType.Element && BlockTags.Contains(node.Name);
        }

        // Adds the children of node to parent as blocks. Loose inline content between blocks is
        // gathered into paragraphs.
        private static void AddBlocks(XElement parent, HtmlNode node)
        {
            // The paragraph currently collecting inline siblings; it stays null until inline
            // content that yields output appears.
            XElement paragraph = null;
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (IsBlock(child))
                {
                    // A block closes the open paragraph: it is trimmed now, and later inline
                    // content opens a new one.
                    TrimParagraph(paragraph);
                    paragraph = null;
                    AddBlock(parent, child);
                }
                else if (child.NodeType == HtmlNodeType.Text || child.NodeType == HtmlNodeType.Element)
                {
                    if (paragraph == null)
                    {
                        // Whitespace-only text and skipped tags do not open a paragraph, so
                        // whitespace between blocks adds no empty paragraphs. Once a paragraph is
                        // open, they pass to AddInline like any other node.
                        if (child.NodeType == HtmlNodeType.Text && string.IsNullOrWhiteSpace(((HtmlTextNode)child).Text))
                            continue;
                        if (child.NodeType == HtmlNodeType.Element && SkippedTags.Contains(child.Name))
                            continue;
                        paragraph = new XElement(Ns + "Paragraph");
                        parent.Add(paragraph);
                    }
                    AddInline(paragraph, child);
                }
            }
            // The paragraph still open after the last child is trimmed too.
            TrimParagraph(paragraph);
        }

        private static void AddBlock(XElement parent, HtmlNode node)
        {
            XElement block;
            switch (node.Name)
            {
                case "ul":
                case "ol":
                    // ol gets numbered markers and ul gets bullets.
                    block = new XElement(Ns + "List", new XAttribute("MarkerStyle", node.Name == "ol" ? "Decimal" : "Disc"));
                    foreach (HtmlNode child in node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element))
                    {
                        var item = new XElement(Ns + "ListItem");
                        // Each element child becomes one ListItem: li content is added as blocks,
                        // and any other element is converted as a block inside the item. Text
                        // directly inside the list is dropped.
                        if (child.Name == "li")
                            AddBlocks(item, child);
                        else
                            AddBlock(item, child);
                        block.Add(item);
                    }
                    break;
                case "li":
                    // An li outside a list becomes a bulleted list with a single item.
                    block = new XElement(Ns + "List", new XAttribute("MarkerStyle", "Disc"), new XElement(Ns + "ListItem"));
                    AddBlocks(block.Elements().First(), node);
                    break;
                case "table":
                    block = new XElement(Ns + "Table");
                    var group = new XElement(Ns + "TableRowGroup");
                    block.Add(group);
                    // Each row keeps only its td and th children; other children of a row are
                    // dropped.
                    foreach (HtmlNode row in TableRows(node))
                    {
                        var rowElement = new XElement(Ns + "TableRow");
                        foreach (HtmlNode cell in row.ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
                        {
                            var cellElement = new XElement(Ns + "TableCell");
                            // th cells are made bold; otherwise their content converts like td.
                            if (cell.Name == "th")
                                cellElement.SetAttributeValue("FontWeight", "Bold");
                            AddSpan(cellElement, cell, "colspan", "ColumnSpan");
                            AddSpan(cellElement, cell, "rowspan", "RowSpan");
                            ApplyStyle(cellElement, cell);
                            AddBlocks(cellElement, cell);
                            rowElement.Add(cellElement);
                        }
                        group.Add(rowElement);
                    }
                    break;
                default:
                    // A div with block children becomes a Section that carries the div's style
                    // around its converted children. A div without blocks falls through to the
                    // paragraph case.
                    if (node.Name == "div" && node.ChildNodes.Any(IsBlock))
                    {
                        block = new XElement(Ns + "Section");
                        ApplyStyle(block, node);
                        AddBlocks(block, node);
                    }
                    else if (node.ChildNodes.Any(IsBlock))
                    {
                        // A paragraph-like tag holding blocks keeps only its blocks.
                        AddBlocks(parent, node);
                        // Returning skips the parent.Add below, because the blocks were already
                        // added to parent.
                        return;
                    }
                    else
                    {
                        block = new XElement(Ns + "Paragraph");
                        // A two-letter name of h plus a digit is a heading: it takes bold and the
                        // size for its digit, so h2 gets FontSize 24.
                        if (node.Name.Length == 2 && node.Name[0] == 'h' && char.IsDigit(node.Name[1]))
                        {
                            block.SetAttributeValue("FontWeight", "Bold");
                            block.SetAttributeValue("FontSize", FormatNumber(HeadingSizes[node.Name[1] - '1']));
                        }
                        // Style is applied after the heading defaults, so an inline font-size or
                        // font-weight replaces them.
                        ApplyStyle(block, node);
                        AddInlines(block, node);
                        TrimParagraph(block);
                    }
                    break;
            }
            // Every branch except the blocks-only case ends here, adding the block after its
            // content is built.
            parent.Add(block);
        }

        // Rows of this table only: direct rows and rows of thead/tbody/tfoot, not nested tables.
        private static HtmlNode[] TableRows(HtmlNode table)
        {
            // Rows keep document order, with direct rows and rows inside group tags interleaved as
            // they appear.
            return table.ChildNodes
                .SelectMany(n => n.Name == "tr" ? new[] { n } : n.Name == "thead" || n.Name == "tbody" || n.Name == "tfoot" ? n.ChildNodes.Where(r => r.Name == "tr").ToArray() : new HtmlNode[0])
                .ToArray();
        }

        private static void AddSpan(XElement cell, HtmlNode node, string htmlName, string xamlName)
        {
            int span;
            // Only spans above 1 are written, since 1 is the XAML default; a missing or
            // non-numeric attribute writes nothing.
            if (int.TryParse(node.GetAttributeValue(htmlName, ""), out span) && span > 1)
                cell.SetAttributeValue(xamlName, span);
        }

        private static void AddInlines(XElement parent, HtmlNode node)
        {
            foreach (HtmlNode child in node.ChildNodes)
                AddInline(parent, child);
        }

        private static void AddInline(XElement parent, HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                // HTML collapses whitespace; &nbsp; is decoded after the collapse so it stays.
                string text = Regex.Replace(((HtmlTextNode)node).Text, @"[ \t\r\n\f]+", " ");
                // Control characters, including those produced by decoded numeric entities such as
                // a newline, are removed. A run left empty is not added.
                text = Regex.Replace(HtmlEntity.DeEntitize(text), @"[\x00-\x1F]", "");
                if (text.Length > 0)
                    parent.Add(new XElement(Ns + "Run", new XAttribute("Text", text)));
                return;
            }
            // Comments and skipped tags inside inline content vanish along with their children.
            if (node.NodeType != HtmlNodeType.Element || SkippedTags.Contains(node.Name))
                return;
            if (node.Name == "br")
            {
                parent.Add(new XElement(Ns + "LineBreak"));
                return;
            }

            string name;
            // b/strong, i/em and u/ins map to their XAML inline types. Any other tag, such as
            // span, a or font, becomes a plain Span, so only its style carries over.
            switch (node.Name)
            {
                case "b":
                case "strong":
                    name = "Bold";
                    break;
                case "i":
                case "em":
                    name = "Italic";
                    break;
                case "u":
                case "ins":
                    name = "Underline";
                    break;
                default:
                    name = "Span";
                    break;
            }
            var span = new XElement(Ns + name);
            ApplyStyle(span, node);
            // Children convert recursively inside the span, so nested formatting builds nested
            // inlines.
            AddInlines(span, node);
            parent.Add(span);
        }

        // Leading and trailing spaces of a paragraph are dropped, as a browser would.
        private static void TrimParagraph(XElement paragraph)
        {
            if (paragraph == null)
                return;
            // Runs are collected from the whole paragraph, nested spans included, so the outermost
            // text is trimmed wherever it sits.
            var runs = paragraph.Descendants(Ns + "Run").ToList();
            if (runs.Count == 0)
                return;
            XAttribute first = runs[0].Attribute("Text");
            first.Value = first.Value.TrimStart(' ');
            XAttribute last = runs[runs.Count - 1].Attribute("Text");
            last.Value = last.Value.TrimEnd(' ');
        }

        private static void ApplyStyle(XElement element, HtmlNode node)
        {
            // A missing style attribute gives an empty string, which yields no declarations.
            string style = node.GetAttributeValue("style", "");
            foreach (string declaration in style.Split(';'))
            {
                // Pieces without a colon are skipped, including the empty piece after a trailing
                // semicolon.
                int colon = declaration.IndexOf(':');
                if (colon < 0)
                    continue;
                string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                // original keeps the value's case for font-family, while value is lowercased for
                // comparisons. "!important" is removed from both.
                string original = HtmlEntity.DeEntitize(declaration.Substring(colon + 1)).Replace("!important", "").Trim();
                string value = original.ToLowerInvariant();
                // isInline is false only for Section and TableCell, so Paragraph counts as inline
                // here; isParagraph tells it apart where that matters.
                bool isInline = element.Name.LocalName != "Section" && element.Name.LocalName != "TableCell";
                bool isParagraph = element.Name.LocalName == "Paragraph";

                if (property == "font-size")
                {
                    double size = ParseFontSize(value);
                    if (size > 0)
                        element.SetAttributeValue("FontSize", FormatNumber(size));
                }
                else if (property == "color")
                {
                    string color = ParseColor(value);
                    if (color != null)
                        element.SetAttributeValue("Foreground", color);
                }
                else if (property == "font-weight")
                {
                    int weight;
                    // bold, bolder or a number of 600 or more sets Bold; normal or 400 sets
                    // Normal. lighter, or 300, writes nothing.
                    bool bold = value == "bold" || value == "bolder" || (int.TryParse(value, out weight) && weight >= 600);
                    if (bold || value == "normal" || value == "400")
                        element.SetAttributeValue("FontWeight", bold ? "Bold" : "Normal");
                }
                else if (property == "font-style")
                {
                    if (value == "italic" || value == "oblique")
                        element.SetAttributeValue("FontStyle", "Italic");
                    else if (value == "normal")
                        element.SetAttributeValue("FontStyle", "Normal");
                }
                else if ((property == "text-decoration" || property == "text-decoration-line") && isInline && value.Contains("underline"))
                {
                    // Underline is only written on paragraphs and inline elements, never on a
                    // Section or TableCell.
                    element.SetAttributeValue("TextDecorations", "Underline");
                }
                else if (property == "font-family" && value.Length > 0)
                {
                    // Font names keep their case; XAML writes them without CSS quotes.
                    element.SetAttributeValue("FontFamily", original.Replace("\"", "").Replace("'", ""));
                }
                else if (property == "vertical-align" && isInline && !isParagraph && (value == "sub" || value == "super"))
                {
                    // Subscript and superscript go only on inline elements, not on paragraphs,
                    // sections or cells.
                    element.SetAttributeValue("BaselineAlignment", value == "sub" ? "Subscript" : "Superscript");
                }
                else if (property == "text-align" && (isParagraph || !isInline) && (value == "left" || value == "center" || value == "right" || value == "justify"))
                {
                    // Alignment goes on paragraphs, sections and cells but not on inline spans.
                    // The first letter is capitalised, so center becomes Center.
                    element.SetAttributeValue("TextAlignment", char.ToUpperInvariant(value[0]) + value.Substring(1));
                }
                else if (property == "margin-left" && isParagraph)
                {
                    // The other sides stay Auto, so the paragraph keeps its usual spacing.
                    double margin = ParseFontSize(value);
                    // margin-left and text-indent reuse ParseFontSize, so only px and pt are
                    // accepted: 12pt becomes 16. A zero value or another unit writes nothing.
                    if (margin > 0)
                        element.SetAttributeValue("Margin", FormatNumber(margin) + ",Auto,Auto,Auto");
                }
                else if (property == "text-indent" && isParagraph)
                {
                    double indent = ParseFontSize(value);
                    if (indent > 0)
                        element.SetAttributeValue("TextIndent", FormatNumber(indent));
                }
            }
        }

        // XAML sizes and lengths are device-independent pixels (1/96 inch); pt is 1/72 inch.
        private static double ParseFontSize(string value)
        {
            // Accepts a bare number, or one followed by px or pt. em, %, keywords such as medium
            // and negative values fail and give 0. For example 9pt gives 12, and 13.5px stays
            // 13.5.
            Match match = Regex.Match(value, @"^([0-9]*\.?[0-9]+)\s*(px|pt)?$");
            if (!match.Success)
                return 0;
            double size = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            return match.Groups[2].Value == "pt" ? size * 96 / 72 : size;
        }

        // Returns #RRGGBB, or null for a colour XAML would not read.
        private static string ParseColor(string value)
        {
            Match match = Regex.Match(value, @"^#([0-9a-f]{3}|[0-9a-f]{6})$");
            if (match.Success)
            {
                string hex = match.Groups[1].Value;
                // The three-digit form doubles each digit, so #f80 becomes #FF8800.
                if (hex.Length == 3)
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                return "#" + hex.ToUpperInvariant();
            }
            // rgb and rgba take their first three integers, each capped at 255, and alpha is
            // ignored: rgba(300, 0, 16, 0.5) gives #FF0010.
            match = Regex.Match(value, @"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)");
            if (match.Success)
            {
                return "#" + string.Concat(Enumerable.Range(1, 3).Select(i => Math.Min(255, int.Parse(match.Groups[i].Value)).ToString("X2")));
            }
            if (Regex.IsMatch(value, "^[a-z]+$"))
            {
                System.Drawing.Color color = System.Drawing.Color.FromName(value);
                // Named colours resolve through System.Drawing's known colours. System colours and
                // transparent (alpha 0) are rejected, so red gives #FF0000 and transparent gives
                // null.
                if (color.IsKnownColor && !color.IsSystemColor && color.A == 255)
                    return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            }
            return null;
        }

        private static string FormatNumber(double value)
        {
            // Rounds to two decimals and formats with the invariant culture, so the decimal
            // separator is always a dot: 13.3333 becomes 13.33.
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
