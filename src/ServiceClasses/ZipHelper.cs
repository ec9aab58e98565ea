/*
 * Compresses one file into a zip archive and extracts archives into a folder, both with
 * SharpZipLib streams. Extraction checks every entry with IsInsideFolder, so entries whose paths
 * resolve outside the output folder are skipped. It returns the paths of the files it wrote. Both
 * public methods rethrow any exception unchanged.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace ExamCreator.ServiceClasses
{
    public class ZipHelper
    {
        public static void ZipFile(string filePath, string publicZipFile)
        {
            try
            {
                using (var zipStream = File.Create(publicZipFile))
                {
                    using (var zipOutputStream = new ZipOutputStream(zipStream))
                    {
                        // Level 9 is SharpZipLib's strongest compression.
                        zipOutputStream.SetLevel(9);
                        var name = Path.GetFileName(filePath);
                        using (var readStream = File.OpenRead(filePath))
                        {
                            var buffer = new byte[4096];
                            // The entry is named by the bare file name, so the archive holds a
                            // single file with no folder.
                            var entry = new ZipEntry(name);
                            entry.DateTime = DateTime.Now;
                            entry.Size = readStream.Length;
                            zipOutputStream.PutNextEntry(entry);
                            int sourceBytes;
                            while ((sourceBytes = readStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                zipOutputStream.Write(buffer, 0, sourceBytes);
                            }
                        }
                        // Finish writes the archive's central directory. Without it the zip cannot
                        // be read.
                        zipOutputStream.Finish();
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        public static List<string> UnzipFile(string publicZipFile, string outFolder)
        {
            try
            {
                var files = new List<string>();
                using (var zipStream = File.OpenRead(publicZipFile))
                {
                    using (var zipInput = new ZipInputStream(zipStream))
                    {

                        ZipEntry entry;
                        while ((entry = zipInput.GetNextEntry()) != null)
                        {
                            var filePath = Path.Combine(outFolder, entry.Name);
                            // Checks the resolved path before anything is created, so a name such
                            // as "../x" that escapes outFolder is skipped.
                            if (!IsInsideFolder(filePath, outFolder))
                                continue;

                            var directory = Path.GetDirectoryName(filePath);
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                            // A directory entry only needs its folder.
                            if (entry.IsDirectory)
                                continue;
                            using (FileStream streamWriter = File.Create(filePath))
                            {
                                var buffer = new byte[4096];
                                int size;
                                // Reads decompressed data for the current entry until Read returns
                                // 0 at the end of that entry.
                                while ((size = zipInput.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    streamWriter.Write(buffer, 0, size);
                                }
                                files.Add(filePath);
                            }
                        }
                    }

                }
                return files;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private static bool IsInsideFolder(string path, string folder)
        {
            // GetFullPath resolves ".." segments. An empty folder stands for the current
            // directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
