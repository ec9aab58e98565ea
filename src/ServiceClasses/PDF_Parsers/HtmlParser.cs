/*
 * Converts a PDF into RTF text on a background task. It copies the PDF and the pdftohtml tools
 * into a fresh temp folder, runs the converter there, and rebuilds each generated page by grouping
 * positioned divs into rows. It then swaps image placeholders for registry tokens on the UI
 * dispatcher and converts the HTML to RTF. totalSteps and currentStep are shared between stages to
 * drive OnProgressChanged. IsCancelled is polled between stages; when it is set, the temp folder
 * is deleted and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.IO;
using ExamCreator.DataClass;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ExamCreator.ServiceClasses.PDF_Parsers
{
    public class HtmlParser
    {
        /// <summary>
        /// Shared progress counters. totalSteps starts at 1 for the single step after copying, then
        /// ConvertAsync resets it to the JPG count before image replacement.
        /// </summary>
        private int totalSteps = 1;
        private int currentStep = 0;

        /// <summary>
        /// Raises OnProgressChanged on the calling thread, which during ConvertAsync is the
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private void ReportProgress(int total, int current)
        {
            int percent = RichTextHelper.ComputePercent(total, current);
            OnProgressChanged?.Invoke(this, percent);
        }
        public event EventHandler<int> OnProgressChanged;

        /// <summary>
        /// Meant to be set from outside while a conversion runs; the pipeline stops at the next
        /// check.
        /// </summary>
        public bool IsCancelled = false;

        /// <summary>
        /// Resolves to RTF text, or null when copying fails, the index page is missing, extraction
        /// yields nothing, or the run is cancelled.
        /// </summary>
        public Task<string> ConvertAsync(string pdfPath)
        {
            return Task.Run(() =>
            {
                // The new GUID gives every call its own working folder.
                string tempFolder = FileSystemHelper.TryGetDirectory("tmp." + Guid.NewGuid().ToString());
                currentStep = 0;
                if (!copyPdfHtmlToTempFolder(tempFolder, pdfPath)) return null;
                if (IsCancelled) { FileSystemHelper.DeleteDirectory(tempFolder); return null; }

                ReportProgress(totalSteps, ++currentStep);

                // pdftohtml was run with output base "import", so its index page is expected under
                // this name.
                if (File.Exists(Path.Combine(tempFolder, "import_ind.html")))
                {
                    string content = ExtractHtmlContent(Path.Combine(tempFolder, "import_ind.html"));
                    if (string.IsNullOrEmpty(content)) { FileSystemHelper.DeleteDirectory(tempFolder); return null; }
                    // Progress is rebased to one step per extracted JPG. With zero JPGs the loop
                    // never runs, so no further progress is reported.
                    totalSteps = Directory.GetFiles(tempFolder, "*.jpg").Count();
                    currentStep = 0;
                    content = ReplaceImagePlaceholders(tempFolder, content);

                    if (IsCancelled || content == null) { FileSystemHelper.DeleteDirectory(tempFolder); return null; }

                    string converted = ConvertContent(content);
                    FileSystemHelper.DeleteDirectory(tempFolder);
                    return converted;
                }
                return null;
            });
        }

        private string ReplaceImagePlaceholders(string tempFolder, string content)
        {
            string[] all_jpg_files = Directory.GetFiles(tempFolder, "*.jpg").ToArray();
            foreach (string imagePath in all_jpg_files)
            {
                if (IsCancelled) return null;
                string fileName = Path.GetFileName(imagePath);

                // Registration and replacement run synchronously on the UI dispatcher. The
                // reassigned content variable is therefore visible again once Invoke returns.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Guid imageId = ImageRegistry.Register(imagePath);
                    content = content.Replace("[IMG_" + fileName + "_IMG]", "[@_img_" + imageId.ToString() + "_@]");
                }));

                System.Threading.Thread.Sleep(10);
                ReportProgress(totalSteps, ++currentStep);
            }
            return content;
        }

        private string ConvertContent(string content)
        {
            string converted = "";
            // HtmlToRtf runs on the UI dispatcher. Any exception it throws is swallowed, leaving
            // the empty string as the result.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    converted = FlowDocumentHelper.HtmlToRtf(content);
                }
                catch
                {

                }
            }));
            return converted;
        }

        /// <summary>
        /// Concatenates the rebuilt rows of every page linked from the index. Returns "" when the
        /// index has no links and null when cancelled mid-loop.
        /// </summary>
        private string ExtractHtmlContent(string indexPath)
        {
            string result = "";
            string folder = Path.GetDirectoryName(indexPath);
            if (File.Exists(indexPath))
            {
                string indexHtml = File.ReadAllText(indexPath);
                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(indexHtml);
                HtmlNodeCollection all_link_nodes = htmlDoc.DocumentNode.SelectNodes("//a");

                if (all_link_nodes == null) return "";
                foreach (HtmlNode link_node in all_link_nodes)
                {
                    if (IsCancelled) return null;
                    string pagePath = link_node.GetAttributeValue("href", "");
                    // The href is resolved against the index folder. An empty href stays empty, so
                    // File.Exists fails and the link is skipped.
                    if (!string.IsNullOrEmpty(pagePath)) pagePath = Path.Combine(folder, pagePath);
                    if (File.Exists(pagePath))
                    {
                        string pageHtml = File.ReadAllText(pagePath);
                        HtmlDocument pageDoc = new HtmlDocument();
                        pageDoc.LoadHtml(pageHtml);
                        HtmlNodeCollection all_div_nodes = pageDoc.DocumentNode.SelectNodes("//div");

                        if (all_div_nodes == null) continue;
                        List<PositionedElement> list_elements = new List<PositionedElement>();
                        foreach (HtmlNode div_node in all_div_nodes)
                        {
                            PositionedElement element = new PositionedElement() { Node = div_node };
                            string style = div_node.GetAttributeValue("style", "");
                            // A div counts as positioned unless its style says position:relative.
                            // A div without a style is kept with all coordinates at 0.
                            bool isAbsolute = true;
                            if (!string.IsNullOrEmpty(style))
                            {
                                foreach (string declaration in style.Split(';'))
                                {
                                    // Keys are compared exactly, without trimming, so " top" does
                                    // not match. A trailing ';' yields an empty declaration that
                                    // matches nothing.
                                    string[] parts = declaration.Split(':');
                                    // This check is kept outside the top/left/width/height chain
                                    // so position is tested independently of those keys.
                                    if ("position" == parts[0]) if ("relative" == parts[1]) isAbsolute = false;
                                    if ("top" == parts[0]) element.Top = ImageUtility.ParseIntOrZero(parts[1]);
                                    else if ("left" == parts[0]) element.Left = ImageUtility.ParseIntOrZero(parts[1]);
                                    else if ("width" == parts[0]) element.Width = ImageUtility.ParseIntOrZero(parts[1]);
                                    else if ("height" == parts[0]) element.Height = ImageUtility.ParseIntOrZero(parts[1]);
                                }
                            }
                            if (isAbsolute) list_elements.Add(element);
                        }

                        List<ElementRow> rows = new List<ElementRow>();
                        // Sorting by Top, then Left, emits rows top to bottom and elements left to
                        // right within each row.
                        foreach (var item in list_elements.OrderBy(x => x.Top).ThenBy(x => x.Left).ToList())
                        {
                            // Rows are keyed on exact Top equality: tops of 100 and 101 produce
                            // two rows. The row Height comes from its first element only.
                            ElementRow row = rows.FirstOrDefault(x => x.Top == item.Top);
                            if (row == null)
                            {
                                row = new ElementRow()
                                {
                                    Top = item.Top,
                                    Height = item.Height
                                };
                                rows.Add(row);
                            }
                            row.Elements.Add(item);
                        }

                        string pageContent = "";
                        foreach (ElementRow row in rows)
                        {
                            // Each row becomes one div; row Height and element Width are not used
                            // in the output.
                            pageContent += "<div>";
                            string rowContent = "";
                            foreach (PositionedElement element in row.Elements)
                            {
                                // Only direct img children are found. If a div has any, its text
                                // is dropped; otherwise its InnerText is appended with no
                                // separator from neighbouring elements.
                                HtmlNodeCollection all_img_nodes = element.Node.SelectNodes("img");
                                if (all_img_nodes != null)
                                {
                                    foreach (HtmlNode img_node in all_img_nodes)
                                    {
                                        string source = img_node.GetAttributeValue("src", "");
                                        if (!string.IsNullOrEmpty(source))
                                            rowContent += "<span>[IMG_" + source + "_IMG]</span> ";
                                    }
                                }
                                else rowContent += element.Node.InnerText;
                            }
                            pageContent += rowContent;
                            pageContent += "</div>\n";
                        }

                        result += pageContent;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Returns true once pdftohtml has been started and waited on. Any exception from copying
        /// or starting the process returns false.
        /// </summary>
        private bool copyPdfHtmlToTempFolder(string tempFolder, string pdfPath)
        {
            // Copy pdf to temp folder
            try
            {
                FileSystemHelper.CreateDirectoryIfMissing(tempFolder);
                // The tools are copied next to the PDF so pdftohtml.exe can be launched by bare
                // name from the working folder.
                File.Copy(pdfPath, Path.Combine(tempFolder, "import.pdf"));
                File.Copy(AppPaths.ExecutableDirectory + "\\resources\\pdftohtml\\FreeImage.dll", Path.Combine(tempFolder, "FreeImage.dll"));
                File.Copy(AppPaths.ExecutableDirectory + "\\resources\\pdftohtml\\pdfimages.exe", Path.Combine(tempFolder, "pdfimages.exe"));
                File.Copy(AppPaths.ExecutableDirectory + "\\resources\\pdftohtml\\pdftohtml.exe", Path.Combine(tempFolder, "pdftohtml.exe"));
                File.Copy(AppPaths.ExecutableDirectory + "\\resources\\pdftohtml\\ppmtojpeg.exe", Path.Combine(tempFolder, "ppmtojpeg.exe"));
                // Convert to HTML
                var startInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "pdftohtml.exe",
                    Arguments = "-c import.pdf import",
                    WorkingDirectory = tempFolder,
                    UseShellExecute = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                System.Diagnostics.Process converterProcess = System.Diagnostics.Process.Start(startInfo);
                // Waiting for exit ensures the HTML and images exist before they are read. The
                // exit code is not checked.
                if (converterProcess != null) if (!converterProcess.HasExited) converterProcess.WaitForExit();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A page div with pixel coordinates from its inline style, each 0 when absent.
        /// </summary>
        public class PositionedElement
        {
            public int Top = 0, Width = 0, Left = 0, Height = 0;
            public HtmlNode Node = null;
        }

        /// <summary>
        /// A horizontal band of elements that share one Top value.
        /// </summary>
        public class ElementRow
        {
            public int Top = 0, Height = 0;
            public List<PositionedElement> Elements = new List<PositionedElement>();
        }
    }
}
