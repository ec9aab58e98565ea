// Stand-in for the commercial PDF library the program was written against.
// It does the PDF-to-XPS conversion for real, reading the PDF through PdfPig,
// and has only the members the program calls.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace Spire.Pdf
{
    /// <summary>
    /// Here XPS is the only member, whereas the library's FileFormat enum lists many output
    /// formats.
    /// </summary>
    public enum FileFormat
    {
        XPS
    }

    public class PdfDocument
    {
        // XPS page units are 1/96 inch, PDF units are points (1/72 inch).
        const double Scale = 96.0 / 72.0;
        static readonly XNamespace Xps = "http://schemas.microsoft.com/xps/2005/06";
        const string DocumentPath = "Documents/1/";

        byte[] _pdf;

        public void LoadFromFile(string fileName)
        {
            _pdf = File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// fileFormat is ignored here and an XPS package is always written, unlike the library,
        /// which saves in the format asked for. The output is also less complete than the
        /// library's: each line is one string placed at its first word, so word positions are not
        /// kept, and only text and PNG or JPEG images are carried, with no vector drawing.
        /// </summary>
        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            using (var document = PigDocument.Open(_pdf))
            using (var stream = File.Create(fileName))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                Write(zip, "[Content_Types].xml", new XElement(
                    (XNamespace)"http://schemas.openxmlformats.org/package/2006/content-types" + "Types",
                    Default("rels", "application/vnd.openxmlformats-package.relationships+xml"),
                    Default("fdseq", "application/vnd.ms-package.xps-fixeddocumentsequence+xml"),
                    Default("fdoc", "application/vnd.ms-package.xps-fixeddocument+xml"),
                    Default("fpage", "application/vnd.ms-package.xps-fixedpage+xml"),
                    Default("png", "image/png"),
                    Default("jpg", "image/jpeg")));
                XNamespace rels = "http://schemas.openxmlformats.org/package/2006/relationships";
                Write(zip, "_rels/.rels", new XElement(rels + "Relationships",
                    new XElement(rels + "Relationship",
                        new XAttribute("Type", "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation"),
                        new XAttribute("Target", "/FixedDocumentSequence.fdseq"),
                        new XAttribute("Id", "R0"))));
                Write(zip, "FixedDocumentSequence.fdseq", new XElement(Xps + "FixedDocumentSequence",
                    new XElement(Xps + "DocumentReference", new XAttribute("Source", "/" + DocumentPath + "FixedDocument.fdoc"))));

                var fixedDocument = new XElement(Xps + "FixedDocument");
                var imageNumber = 0;
                for (var number = 1; number <= document.NumberOfPages; number++)
                {
                    var page = document.GetPage(number);
                    var pageHeight = page.Height;
                    var fixedPage = new XElement(Xps + "FixedPage",
                        new XAttribute("Width", Format(page.Width * Scale)),
                        new XAttribute("Height", Format(pageHeight * Scale)),
                        new XAttribute(XNamespace.Xml + "lang", "und"));

                    // One Glyphs per line: the words sharing a baseline, joined by spaces.
                    // Real XPS needs a FontUri pointing at an embedded (obfuscated) font;
                    // the program ignores it, so no fonts are written and FontUri is left out.
                    var lines = page.GetWords()
                        .Where(w => w.Letters.Count > 0)
                        .GroupBy(w => Math.Round(w.Letters[0].StartBaseLine.Y))
                        .OrderByDescending(g => g.Key);
                    foreach (var line in lines)
                    {
                        var words = line.OrderBy(w => w.BoundingBox.Left).ToList();
                        var emSize = words[0].Letters[0].PointSize * Scale;
                        var top = (pageHeight - line.Key) * Scale - emSize;
                        var text = new string(string.Join(" ", words.Select(w => w.Text)).Where(XmlConvert.IsXmlChar).ToArray());
                        if (text.StartsWith("{"))
                            text = "{}" + text;
                        fixedPage.Add(new XElement(Xps + "Glyphs",
                            new XAttribute("OriginX", "0"),
                            new XAttribute("OriginY", Format(emSize)),
                            new XAttribute("FontRenderingEmSize", Format(emSize)),
                            new XAttribute("UnicodeString", text),
                            new XAttribute("Fill", "#FF000000"),
                            new XAttribute("RenderTransform", Transform(words[0].BoundingBox.Left * Scale, top))));
                    }

                    // Images that cannot be had as PNG or JPEG are skipped.
                    foreach (var image in page.GetImages())
                    {
                        string extension;
                        byte[] bytes;
                        if (image.TryGetPng(out bytes))
                            extension = "png";
                        else
                        {
                            bytes = image.RawMemory.ToArray();
                            if (bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8)
                                extension = "jpg";
                            else if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
                                extension = "png";
                            else
                                continue;
                        }
                        var imagePath = DocumentPath + "Resources/Images/" + ++imageNumber + "." + extension;
                        using (var entry = zip.CreateEntry(imagePath).Open())
                            entry.Write(bytes, 0, bytes.Length);

                        var bounds = image.BoundingBox;
                        var width = Format(bounds.Width * Scale);
                        var height = Format(bounds.Height * Scale);
                        fixedPage.Add(new XElement(Xps + "Path",
                            new XAttribute("Data", "M 0,0 L " + width + ",0 " + width + "," + height + " 0," + height + " Z"),
                            new XAttribute("RenderTransform", Transform(bounds.Left * Scale, (pageHeight - bounds.Top) * Scale)),
                            new XElement(Xps + "Path.Fill",
                                new XElement(Xps + "ImageBrush",
                                    new XAttribute("ImageSource", "/" + imagePath),
                                    new XAttribute("Viewbox", "0,0," + image.WidthInSamples + "," + image.HeightInSamples),
                                    new XAttribute("ViewboxUnits", "Absolute"),
                                    new XAttribute("Viewport", "0,0," + width + "," + height),
                                    new XAttribute("ViewportUnits", "Absolute"),
                                    new XAttribute("TileMode", "None")))));
                    }

                    Write(zip, DocumentPath + "Pages/" + number + ".fpage", fixedPage);
                    fixedDocument.Add(new XElement(Xps + "PageContent", new XAttribute("Source", "Pages/" + number + ".fpage")));
                }
                Write(zip, DocumentPath + "FixedDocument.fdoc", fixedDocument);
            }
        }

        static XElement Default(string extension, string contentType)
        {
            XNamespace types = "http://schemas.openxmlformats.org/package/2006/content-types";
            return new XElement(types + "Default", new XAttribute("Extension", extension), new XAttribute("ContentType", contentType));
        }

        static string Format(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        static string Transform(double x, double y)
        {
            return "1,0,0,1," + Format(x) + "," + Format(y);
        }

        static void Write(ZipArchive zip, string name, XElement root)
        {
            using (var stream = zip.CreateEntry(name).Open())
                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(stream);
        }
    }
}
