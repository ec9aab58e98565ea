/*
 * These tests cover zip extraction of an archive that contains a folder entry, and number parsing
 * that accepts both decimal separators under a comma-decimal culture.
 */
using System.Globalization;
using System.IO;
using System.Text;
using ExamCreator.ServiceClasses;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ExamCreator.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void UnzipMakesFolderEntriesAsFoldersAndExtractsTheFilesAfterThem()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string zipPath = Path.Combine(folder, "update.zip");
                using (var zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    // The entry "setup/" is a directory because of the trailing slash. It must be
                    // created as a folder, not written as a file, before "setup/readme.txt" is
                    // extracted into it.
                    zip.PutNextEntry(new ZipEntry("setup/"));
                    zip.PutNextEntry(new ZipEntry("setup/readme.txt"));
                    byte[] text = Encoding.UTF8.GetBytes("hello");
                    zip.Write(text, 0, text.Length);
                    // Finish writes the central directory, and disposing then closes the
                    // underlying file, so the archive is complete before it is unzipped.
                    zip.Finish();
                }
                // outFolder does not exist yet, so UnzipFile must create it.
                string outFolder = Path.Combine(folder, "out");

                var files = ZipHelper.UnzipFile(zipPath, outFolder);

                string file = Path.Combine(outFolder, "setup", "readme.txt");
                // Only the file's path is returned, not the folder entry.
                Assert.Equal(new[] { file }, files);
                Assert.Equal("hello", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MenuScaleTagsReadTheSameInACommaDecimalCulture()
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a plain culture-bound parse would
            // misread "0.5".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5, ImageUtility.ParseLocalizedDouble("0.5"));
                // Both "0.5" and "1,25" have to parse to the same values whatever the current
                // culture is.
                Assert.Equal(1.25, ImageUtility.ParseLocalizedDouble("1,25"));
            }
            finally
            {
                // The culture is restored so that other tests on this thread are not affected.
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
