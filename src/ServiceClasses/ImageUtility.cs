/*
 * Static helpers for three jobs. The first is encoding WPF bitmaps to PNG bytes, base64 or an MD5
 * hex digest, and decoding base64 back to a frozen bitmap. The second is turning dates into a
 * digit-packed number or a year-month-day string. The third is lenient parsing, which returns 0,
 * Guid.Empty or the current time instead of throwing on unparsable text. Each method works alone
 * with no shared state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses
{
    public class ImageUtility
    {
        /// <summary>
        /// Encodes the single frame built from imageSource; there is no null check here, unlike
        /// ToBase64Png.
        /// </summary>
        public static byte[] ToPngBytes(BitmapImage imageSource)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imageSource));
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Each field takes its own two decimal digits below the year, so month 3, day 5 and
        /// 14:07:09 become the last ten digits 0305140709. The month term reaches at most
        /// 1,200,000,000 in int arithmetic, which still fits, so only the year term needs the long
        /// literal.
        /// </summary>
        public static long DateToLong(DateTime date)
        {
            // Convert DateTime to a unique numeric ID
            // Format: yyyyMMddHHmmss
            return (long)(date.Year * 10000000000L + date.Month * 100000000 + date.Day * 1000000 + date.Hour * 10000 + date.Minute * 100 + date.Second);
        }

        public static string FormatDate(DateTime date)
        {
            // Month and day are padded to two digits but the year is not, so month 3 and day 5 end
            // the string with -03-05.
            return date.Year +"-"+ SetZeroToDate(date.Month) + "-" + SetZeroToDate(date.Day);
        }

        private static string SetZeroToDate(int date)
        {
            if (date <= 9) return "0" + date.ToString();
            return date.ToString();
        }

        public static string ToBase64Png(BitmapSource imageSource)
        {
            // A null source yields an empty string instead of an exception.
            if (imageSource == null) return "";
            byte[] imageBytes;
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imageSource));
                encoder.Save(stream);
                imageBytes = stream.ToArray();
            }
            return Convert.ToBase64String(imageBytes);
        }

        public static BitmapImage FromBase64Image(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
                return null;

            // Malformed base64 throws FormatException here, before any bitmap work.
            byte[] imageBytes = Convert.FromBase64String(base64String);
            BitmapImage bitmapImage = new BitmapImage();

            using (MemoryStream stream = new MemoryStream(imageBytes))
            {
                bitmapImage.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the bitmap stays usable after the
                // using block disposes that stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
            }

            // A frozen bitmap is read-only and can be used from threads other than the one that
            // decoded it.
            if (bitmapImage.CanFreeze)
                bitmapImage.Freeze(); // Optional for faster performance in WPF

            return bitmapImage;
        }

        /// <summary>
        /// Hashes the PNG re-encoding rather than any original file bytes, so the digest follows
        /// the decoded image; the result is 32 lowercase hex characters.
        /// </summary>
        public static string ComputeImageHash(BitmapImage imageSource)
        {
            string md5Hash = "";
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imageSource));
                encoder.Save(stream);
                byte[] imageBytes = stream.ToArray();

                using (var md5 = new MD5CryptoServiceProvider())
                {
                    byte[] hashBytes = md5.ComputeHash(imageBytes);
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (byte hashByte in hashBytes)
                    {
                        stringBuilder.Append(hashByte.ToString("x2").ToLower());
                    }
                    md5Hash = stringBuilder.ToString();
                }
            }
            return md5Hash;
        }

        public static double ParseLocalizedDouble(string numberString)
        {
            // A null string throws at Replace below; text that still fails to parse yields 0,
            // because TryParse writes 0 on failure.
            double result = 0;
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Only the decimal separator is swapped, so the dot-decimal values of the menus' Tags
            // ("0.5") read the same in a culture whose group separator is a dot.
            numberString = numberString.Replace(decimalSeparator, "."); // set dot as decimal separator
            // In a comma-decimal culture, for example, 1,5 has become 1.5 by this point and parses
            // as 1.5.
            double.TryParse(numberString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
            return result;
        }

        public static Guid ParseGuidOrEmpty(string uploadUserID)
        {
            try
            {
                // TryParse leaves Guid.Empty for null or unparsable text, so that is the value
                // returned.
                Guid.TryParse(uploadUserID, out var uploadUserIDResult);
                 return uploadUserIDResult;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        public static int ParseIntOrZero(string numberString)
        {
            int result = 0;
            // Parses with the current culture; null, non-numeric or out-of-range text such as
            // 99999999999 gives 0.
            int.TryParse(numberString, out result);
            return result;
        }

        public static string EncodeUtf8Base64(string plainText)
        {
            // A null plainText throws ArgumentNullException here.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        public static string DecodeUtf8Base64(string base64EncodedData)
        {
            // Reverses EncodeUtf8Base64; malformed base64 throws FormatException.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string ComputeMd5Hex(string input)
        {
            // Use input string to calculate MD5 hash
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Encoding.Default depends on the runtime and machine, so the digest of non-ASCII
                // text can differ from one built on the UTF-8 helpers in this class.
                byte[] inputBytes = System.Text.Encoding.Default.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string prior to returning
                StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                    sb.Append(hashBytes[i].ToString("x2"));
                return sb.ToString();
            }
        }

        // Convert string to System.DateTime
        public static DateTime ParseDateExact(string format, string inputDateTimeString)
        {
            // The text must match the format exactly under the invariant culture. On a mismatch
            // the current local time comes back, which callers cannot tell apart from a real
            // parse.
            if (DateTime.TryParseExact(inputDateTimeString, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                return result;
            }
            else
            {
                // Handle invalid input
                return DateTime.Now;
            }
        }

        public static string BytesToUtf8(byte[] bytes)
        {
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public static byte[] GetUtf8Bytes(string strInput)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(strInput);
        }
    }
}
