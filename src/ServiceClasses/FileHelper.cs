/*
 * Reads and writes text, PNG images and raw bytes on file streams, and uses a length-prefixed
 * record format for values that are read back one after another. OpenLockedFile prepares a temp
 * file and locks its first 1,048,576 bytes. On that stream, each WriteLengthPrefixed call has a
 * matching read (ReadLengthPrefixedText or ReadImage), and reads must come in the same order as
 * the writes, since each read consumes one prefix and its payload. ImageUtility does the UTF-8 and
 * PNG conversions. The path-based byte helpers open and close their own streams and swallow I/O
 * errors.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses
{
    public class FileHelper
    {
        public static FileStream OpenLockedFile(string filePath)
        {
            // The stale temp file is deleted first so the stream starts empty. If the delete
            // fails, for example because the file is in use, the error is ignored and OpenOrCreate
            // opens the old contents instead.
            var fullPath = AppPaths.GetTempFilePath(filePath);
            try
            {
                File.Delete(fullPath);
            }
            catch (Exception) { }
            var fileStr = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // Locks bytes 0 to 0x100000 (1 MiB) so other processes cannot read or write that range
            // while this stream stays open. The caller owns the returned stream and must dispose
            // it to release the lock.
            fileStr.Lock(0, 0x100000);
            return fileStr;
        }
        public static string ReadText(FileStream fs)
        {
            // Reads from the current position into a buffer sized to the whole stream length, so
            // it only returns the full text when the position is 0.
            var readData = new byte[fs.Length];
            fs.Read(readData, 0, readData.Length);
            return ImageUtility.BytesToUtf8(readData);
        }
        public static string ReadText(FileStream fs, int l)
        {
            // Caps the byte count at the stream length. For example, l = 500 on a 120-byte stream
            // reads 120 bytes.
            l = fs.Length > l ? l : (int)fs.Length;
            var readData = new byte[l];
            fs.Read(readData, 0, l);
            return ImageUtility.BytesToUtf8(readData);
        }
        public static void WriteLengthPrefixedText(FileStream fs, string data)
        {
            var byteData = ImageUtility.GetUtf8Bytes(data);
            // The length prefix is the payload's byte count written as decimal digits. A 1234-byte
            // payload writes the byte 4, then "1234", then the 1234 payload bytes.
            var l = ImageUtility.GetUtf8Bytes(byteData.Length.ToString());
            // A single byte holds the digit count, which stays well below 255 for any int.
            byte lb = (byte)l.Length;
            fs.WriteByte(lb);
            fs.Write(l, 0, l.Length);
            fs.Write(byteData, 0, byteData.Length);
        }
        public static void WriteLengthPrefixedImage(FileStream fs, BitmapImage image)
        {
            // Uses the same prefix layout as WriteLengthPrefixedText, with the image encoded as
            // PNG bytes.
            var byteData = ImageUtility.ToPngBytes(image);
            var l = ImageUtility.GetUtf8Bytes(byteData.Length.ToString());
            byte lb = (byte)l.Length;
            fs.WriteByte(lb);
            fs.Write(l, 0, l.Length);
            fs.Write(byteData, 0, byteData.Length);
        }
        public static BitmapImage ReadImage(FileStream fs)
        {
            var image = new BitmapImage();
            // At the end of the stream ReadByte returns -1, and allocating a -1-length array
            // throws.
            var lb = fs.ReadByte();
            var l = new byte[lb];
            fs.Read(l, 0, lb);
            var lstr = ImageUtility.BytesToUtf8(l);
            int ls = 0;
            // If the digits do not parse, ls stays 0 and an empty payload is read.
            int.TryParse(lstr, out ls);
            var readData = new byte[ls];
            fs.Read(readData, 0, ls);
            var source = (BitmapSource)new ImageSourceConverter().ConvertFrom(readData);
            using (var mem = new MemoryStream(readData))
            {
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the MemoryStream can be
                // disposed right after.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = mem;
                image.EndInit();
            }
            if (image.CanFreeze)
                image.Freeze();
            return image;
        }
        public static string ReadLengthPrefixedText(FileStream fs)
        {
            var text = "";
            var lb = fs.ReadByte();
            var l = new byte[lb];
            fs.Read(l, 0, lb);
            var lstr = ImageUtility.BytesToUtf8(l);
            int ls = 0;
            // If the digits do not parse, ls stays 0 and the method returns an empty string.
            int.TryParse(lstr, out ls);
            var readData = new byte[ls];
            fs.Read(readData, 0, ls);
            text = ImageUtility.BytesToUtf8(readData);
            return text;
        }
        public static void WriteText(FileStream fs, string data)
        {
            var byteData = ImageUtility.GetUtf8Bytes(data);
            // Writes raw UTF-8 with no prefix, so only ReadText can read it back.
            fs.Write(byteData, 0, byteData.Length);
        }
        public static void CopyStream(FileStream input, FileStream output)
        {
            byte[] buffer = new byte[1000]; // read bytes
            int bytesRead = 0; // bytes read per execution
            // Copies from the current position of input to the current position of output in
            // 1000-byte chunks, and stops when Read returns 0.
            while (0 < (bytesRead = input.Read(buffer, 0, buffer.Length)))
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
        public static byte[] ReadFileBytes(string path, int fileStart, int length)
        {
            // Returns null only for a missing file. Otherwise it always returns an array of length
            // bytes, and any bytes that could not be read (past the end of the file or after an
            // error) stay zero.
            if (!File.Exists(path))
                return null;

            var bytes = new byte[length];

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    stream.Seek(fileStart, SeekOrigin.Begin);
                    stream.Read(bytes, 0, length);
                }
            }
            catch { }

            return bytes;
        }
        /// <summary>
        /// Overwrites bytes in place starting at fileStart without truncating the file. It does
        /// nothing for a missing file and ignores I/O errors.
        /// </summary>
        public static void WriteFileBytesAt(string path, int fileStart, byte[] bytes)
        {
            if (!File.Exists(path))
                return;

            try
            {
                // FileShare.None blocks other opens of the file while the bytes are written.
                using (var stream = File.Open(path, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    stream.Seek(fileStart, SeekOrigin.Begin);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch { }
        }
        public static void WriteBytes(FileStream stream, byte[] bytes, int size = -1)
        {
            try
            {
                // A size of -1 means the whole array. The catch only rethrows, so the caller sees
                // the original exception.
                stream.Write(bytes, 0, (size == -1) ? bytes.Length : size);
            }
            catch
            {
                throw;
            }
        }
    }
}
