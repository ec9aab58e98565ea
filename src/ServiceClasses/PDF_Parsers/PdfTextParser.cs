using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using ExamCreator.DataClass;

namespace ExamCreator.ServiceClasses.PDF_Parsers
{
    /// <summary>
    /// HtmlParser's sibling for the XPS mode: the PDF library writes the PDF as XPS, whose fixed
    /// pages give every run of text and every image with its place. They are laid out line by line
    /// as HTML, the images registered, and the result converted to RTF on the UI thread.
    /// </summary>
    public class PdfTextParser
    {
        public event EventHandler<int> OnProgressChanged;

        public bool IsCancelled = false;

        /// <summary>
        /// Resolves to null when the PDF cannot be converted or the import is cancelled.
        /// </summary>
        public Task<string> ConvertPdfToRtfAsync(string pdfPath)
        {
            return Task.Run(() =>
            {
                string tempFolder = FileSystemHelper.TryGetDirectory("tmp." + Guid.NewGuid().ToString());
                try
                {
                    string xpsPath = Path.Combine(tempFolder, "import.xps");
                    var pdfDocument = new Spire.Pdf.PdfDocument();
                    pdfDocument.LoadFromFile(pdfPath);
                    pdfDocument.SaveToFile(xpsPath, Spire.Pdf.FileFormat.XPS);
                    if (IsCancelled) return null;
                    OnProgressChanged?.Invoke(this, 10);

                    List<string> lines = ReadLines(xpsPath, tempFolder);
                    string content = string.Join("", lines.Select(x => "<div>" + WebUtility.HtmlEncode(x) + "</div>\n"));
                    string[] images = Directory.GetFiles(tempFolder, "*.*").Where(x => x != xpsPath).ToArray();
                    for (int i = 0; i < images.Length; i++)
                    {
                        if (IsCancelled) return null;
                        string imagePath = images[i];
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Guid imageId = ImageRegistry.Register(imagePath);
                            content = content.Replace("[IMG_" + Path.GetFileName(imagePath) + "_IMG]", "[@_img_" + imageId.ToString() + "_@]");
                        }));
                        OnProgressChanged?.Invoke(this, 10 + RichTextHelper.ComputePercent(images.Length, i + 1) * 8 / 10);
                    }
                    if (IsCancelled) return null;

                    string converted = null;
                    Application.Current.Dispatcher.Invoke(new Action(() => converted = FlowDocumentHelper.HtmlToRtf(content)));
                    OnProgressChanged?.Invoke(this, 100);
                    return converted;
                }
                finally
                {
                    FileSystemHelper.DeleteDirectory(tempFolder);
                }
            });
        }

        /// <summary>
        /// The text of an XPS package line by line, page after page: runs whose baselines round to
        /// the same value form one line, left to right. Each image is saved into imageFolder and
        /// stands on a line of its own as [IMG_file name_IMG], at its top.
        /// </summary>
        public static List<string> ReadLines(string xpsPath, string imageFolder)
        {
            var lines = new List<string>();
            using (var zip = ZipFile.OpenRead(xpsPath))
            {
                XElement rels = Load(zip, "_rels/.rels");
                string sequencePath = Resolve("", rels.Elements().First(x => ((string)x.Attribute("Type")).EndsWith("/fixedrepresentation")).Attribute("Target").Value);
                int imageNumber = 0;
                foreach (XElement reference in Load(zip, sequencePath).Elements())
                {
                    string documentPath = Resolve(sequencePath, reference.Attribute("Source").Value);
                    foreach (XElement pageContent in Load(zip, documentPath).Elements())
                    {
                        string pagePath = Resolve(documentPath, pageContent.Attribute("Source").Value);
                        var items = new List<Tuple<double, double, string>>();
                        foreach (XElement element in Load(zip, pagePath).Descendants())
                        {
                            if (element.Name.LocalName == "Glyphs")
                            {
                                double[] offset = Offset(element);
                                string text = (string)element.Attribute("UnicodeString") ?? "";
                                if (text.StartsWith("{}")) text = text.Substring(2);
                                items.Add(Tuple.Create(Math.Round(offset[1] + Number(element, "OriginY")), offset[0] + Number(element, "OriginX"), text));
                            }
                            else if (element.Name.LocalName == "ImageBrush" && element.Parent?.Parent != null)
                            {
                                string source = Resolve(pagePath, element.Attribute("ImageSource").Value);
                                string fileName = "image" + ++imageNumber + Path.GetExtension(source);
                                zip.GetEntry(source).ExtractToFile(Path.Combine(imageFolder, fileName));
                                double[] offset = Offset(element.Parent.Parent);
                                items.Add(Tuple.Create(Math.Round(offset[1]), offset[0], "[IMG_" + fileName + "_IMG]"));
                            }
                        }
                        foreach (var line in items.OrderBy(x => x.Item1).ThenBy(x => x.Item2).GroupBy(x => x.Item1))
                            lines.Add(string.Join(" ", line.Select(x => x.Item3)));
                    }
                }
            }
            return lines;
        }

        private static XElement Load(ZipArchive zip, string path)
        {
            using (var stream = zip.GetEntry(path).Open())
                return XDocument.Load(stream).Root;
        }

        /// <summary>
        /// A part name from a reference in the part at basePath: absolute ones start at the
        /// package root, relative ones at basePath's folder.
        /// </summary>
        private static string Resolve(string basePath, string reference)
        {
            if (reference.StartsWith("/")) return reference.Substring(1);
            string folder = basePath.TrimStart('/');
            folder = folder.Substring(0, folder.LastIndexOf('/') + 1);
            return folder + reference;
        }

        private static double Number(XElement element, string attribute)
        {
            double value;
            double.TryParse((string)element.Attribute(attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// The x and y offsets of the element's RenderTransform matrix, 0 without one.
        /// </summary>
        private static double[] Offset(XElement element)
        {
            string[] parts = ((string)element.Attribute("RenderTransform") ?? "").Split(',');
            var offset = new double[2];
            if (parts.Length == 6)
            {
                double.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out offset[0]);
                double.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out offset[1]);
            }
            return offset;
        }
    }
}
