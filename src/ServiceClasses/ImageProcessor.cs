/*
 * Makes the pure-white pixels of an image file transparent and saves the result as a new PNG. The
 * source is copied into a Bitmap, edited pixel by pixel, and written to a generated path, which is
 * returned.
 */
using ExamCreator.DataClass;
using Color = System.Drawing.Color;

namespace ExamCreator.ServiceClasses
{
    public class ImageProcessor
    {
        /// <summary>
        ///   it makes the white pixels of an image transparent, saves it as a new png file and returns its path
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public static string WhitenImageToFile(string imagePath)
        {
            var resultPath = "";
            using (var image = System.Drawing.Image.FromFile(imagePath))
            {
                using (var bitmap = new System.Drawing.Bitmap(image))
                {
                    for (var x = 0; x < image.Width; x++)
                        for (var y = 0; y < image.Height; y++)
                        {
                            var pixel = bitmap.GetPixel(x, y);
                            // Only exact white counts, so 254,255,255 stays opaque; the alpha
                            // value is ignored. FromArgb(0) gives alpha 0, which is fully
                            // transparent.
                            if (pixel.R == 255 && pixel.G == 255 && pixel.B == 255)
                                bitmap.SetPixel(x, y, Color.FromArgb(0));
                        }

                    // The path is a looked-up directory plus a prefix, 15 random letters or
                    // digits, and a suffix, so repeated calls write separate files.
                    resultPath = FileSystemHelper.TryGetDirectory(TextUtilities.DecryptText("zJS61PRp+TuI+CbL8cmk3A==")) + TextUtilities.DecryptText("s4GudUHrnSIZYFmQLMW0mg==") + TextUtilities.GenerateRandomString(15, TextUtilities.RandomGeneratorTypes.LettersDigits) + TextUtilities.DecryptText("Rl0Yms3GDz12wzCrnSM6/A==");
                    bitmap.Save(resultPath, System.Drawing.Imaging.ImageFormat.Png);

                }
            }

            return resultPath;
        }
    }
}
