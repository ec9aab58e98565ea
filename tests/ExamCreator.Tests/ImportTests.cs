/*
 * These tests check two import paths: regex rules stored through the shared ImportCache, and text
 * pulled from a generated PDF that has been converted to XPS. The rule test edits the live list
 * that GetRecords returns, saves it, and restores the earlier rule texts in a finally block, since
 * the cache is a process-wide singleton.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.ServiceClasses.Import;
using ExamCreator.ServiceClasses.PDF_Parsers;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace ExamCreator.Tests
{
    public class ImportTests
    {
        [Fact]
        public void ImportRulesAreSavedAsPatternsAndReadBackEnabledOnly()
        {
            // This runs before the cache is touched, so the application folders exist when rules
            // are read and saved.
            AppPaths.EnsureDirectories();
            // Only the rule texts are snapshotted, so the restore in the finally block re-adds
            // every earlier rule as enabled.
            List<string> before = ImportCache.Instance.GetRecords("qset").Select(x => x.RuleText).ToList();
            try
            {
                // Clearing and adding to the returned list works only because GetRecords hands
                // back the list that SaveRule persists, not a copy.
                List<ImportRule> rules = ImportCache.Instance.GetRecords("qset");
                rules.Clear();
                rules.Add(new ImportRule { IsEnabled = true, RuleText = @"^Part \d+" });
                rules.Add(new ImportRule { IsEnabled = false, RuleText = "^Unused" });
                ImportCache.Instance.SaveRule("qset");

                // A fresh ImportData sees only the enabled pattern, and the second assertion shows
                // that the disabled rule is gone from the cache after saving.
                Assert.Equal(new[] { @"^Part \d+" }, new ImportData().SetEntries);
                Assert.Equal(@"^Part \d+", ImportCache.Instance.GetRecords("qset").Single().RuleText);
            }
            finally
            {
                List<ImportRule> rules = ImportCache.Instance.GetRecords("qset");
                rules.Clear();
                rules.AddRange(before.Select(x => new ImportRule { IsEnabled = true, RuleText = x }));
                ImportCache.Instance.SaveRule("qset");
            }
        }

        [Fact]
        public void PdfTextIsReadLineByLinePageAfterPage()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var builder = new PdfDocumentBuilder();
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                var first = builder.AddPage(PageSize.A4);
                // The text is added out of reading order: "First answer" at x=45 comes before "A."
                // at x=25 on the same baseline y=680, and "QUESTION 1" at y=700 comes last. The
                // reader must therefore order lines top-down (higher PDF y first), then join the
                // pieces of a line from left to right.
                first.AddText("First answer", 12, new PdfPoint(45, 680), font);
                first.AddText("A.", 12, new PdfPoint(25, 680), font);
                first.AddText("QUESTION 1", 12, new PdfPoint(25, 700), font);
                builder.AddPage(PageSize.A4).AddText("Answer: A", 12, new PdfPoint(25, 700), font);
                string pdfPath = Path.Combine(folder, "exam.pdf");
                File.WriteAllBytes(pdfPath, builder.Build());

                var pdf = new Spire.Pdf.PdfDocument();
                pdf.LoadFromFile(pdfPath);
                string xpsPath = Path.Combine(folder, "exam.xps");
                // ReadLines takes an XPS path, so the PDF is converted with Spire.Pdf first.
                pdf.SaveToFile(xpsPath, Spire.Pdf.FileFormat.XPS);

                // The second page's line comes after all of the first page's lines.
                Assert.Equal(new[] { "QUESTION 1", "A. First answer", "Answer: A" }, PdfTextParser.ReadLines(xpsPath, folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
