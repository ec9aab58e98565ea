/*
 * These tests cover four round trips: a file packed as a zip container whose first four bytes are
 * overwritten and then restored, length-prefixed text records on one stream, a key-based
 * character-code shift and its inverse, and HTML converted to XAML and back. Each test works in
 * its own temp folder, which the constructor creates and Dispose deletes recursively, because
 * xUnit builds a new instance of the class for every test.
 */
using System;
using System.IO;
using System.Linq;
using ExamCreator.ServiceClasses;
using ExamCreator.ServiceClasses.XAML2HTML;
using Xunit;

namespace ExamCreator.Tests
{
    public class ExamFileTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a folder name
        /// of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "examfile-" + Guid.NewGuid().ToString("N"));

        public ExamFileTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void ContainerWithPatchedHeaderUnzipsToTheInnerFile()
        {
            // The values of i * 7 wrap when cast to byte, which gives 3000 bytes of varied
            // content.
            byte[] inner = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            string innerPath = Path.Combine(dir, "inner.dat");
            string packed = Path.Combine(dir, "packed.bin");
            File.WriteAllBytes(innerPath, inner);

            ZipHelper.ZipFile(innerPath, packed);
            File.Delete(innerPath);
            // Overwriting the start of the container shows that WriteFileBytesAt patches in place
            // at an offset, and ReadFileBytes confirms that the four bytes landed there.
            FileHelper.WriteFileBytesAt(packed, 0, new byte[] { 0x45, 0x30, 0x30, 0x32 });
            Assert.Equal(new byte[] { 0x45, 0x30, 0x30, 0x32 }, FileHelper.ReadFileBytes(packed, 0, 4));

            // Writing the standard ZIP local-file-header signature back is what lets UnzipFile
            // open the container again. The inner file was deleted above, so extraction has to
            // recreate it under its original name in dir.
            FileHelper.WriteFileBytesAt(packed, 0, new byte[] { 0x50, 0x4B, 0x03, 0x04 });
            var files = ZipHelper.UnzipFile(packed, dir);

            Assert.Equal(innerPath, Assert.Single(files));
            Assert.Equal(inner, File.ReadAllBytes(innerPath));
        }

        [Fact]
        public void LengthPrefixedRecordsReadBackInOrder()
        {
            // The records are base64-looking text, an empty string, text with diacritics and CJK
            // characters, and a 1234-character string, so the prefix has to handle zero length and
            // multi-byte characters.
            string[] records = { "eyJkMCI6MX0=", "", "Příliš žluťoučký kůň – 試験", new string('x', 1234) };
            using (var fs = new FileStream(Path.Combine(dir, "records.bin"), FileMode.Create, FileAccess.ReadWrite))
            {
                foreach (string record in records)
                    FileHelper.WriteLengthPrefixedText(fs, record);
                fs.Seek(0, SeekOrigin.Begin);

                foreach (string record in records)
                    Assert.Equal(record, FileHelper.ReadLengthPrefixedText(fs));
                // Ending exactly at the stream length proves that the reads consumed every written
                // byte and nothing more.
                Assert.Equal(fs.Length, fs.Position);
            }
        }

        /// <summary>
        /// The second case uses a key longer than the text, so the shift must not rely on the two
        /// lengths matching.
        /// </summary>
        [Theory]
        [InlineData("k3y", "eyJkMCI6IjEyMyIsImQxIjoiUXVlc3Rpb24gMSJ9")]
        [InlineData("a-private-key-longer-than-the-text", "abc")]
        public void QuestionShiftedWithTheKeyShiftsBack(string key, string text)
        {
            string shifted = TextUtilities.AddCharCodes(key, text);

            // This guards against a shift that leaves the text unchanged, which would pass the
            // inverse check trivially.
            Assert.NotEqual(text, shifted);
            Assert.Equal(text, TextUtilities.SubtractCharCodes(key, shifted));
        }

        [Fact]
        public void HtmlSurvivesXamlAndBack()
        {
            string html = "<p>Plain <b>bold</b> and <i>italic</i> [@_img_" + Guid.NewGuid() + "_@]</p>"
                + "<p style=\"text-align:center;margin-left:20px;text-indent:10px\"><span style=\"font-family:Courier New\">x</span>"
                + "<span style=\"vertical-align:sub\">1</span><span style=\"vertical-align:super\">2</span></p>";

            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml(html, true);

            Assert.StartsWith("<FlowDocument", xaml);
            // text-align, margin-left, text-indent and font-family must map to XAML attributes,
            // and margin-left fills only the first of the four Margin values while the rest stay
            // Auto.
            Assert.Contains("<Paragraph TextAlignment=\"Center\" Margin=\"20,Auto,Auto,Auto\" TextIndent=\"10\"><Span FontFamily=\"Courier New\">", xaml);
            // Exact equality requires the reverse conversion to rebuild the same markup, including
            // the bracketed image marker and the sub/superscript spans.
            Assert.Equal(html, XamlToHtmlConverter.ConvertXamlToHtml(xaml));
        }
    }
}
